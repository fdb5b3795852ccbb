namespace FenroRa
{
    /// <summary>
    /// The BTF1-x main board as its debug view names it.
    /// </summary>
    internal static class TelnetTitanSwitch
    {
        /// <summary>
        /// The ids of the main board's diagnostics, as the unit reports them in "diag.N". Fans and
        /// temperatures sit below 0x20 (the U69 temperature is 0x1D, as on the daughter boards);
        /// each chip has an init entry and, one above it, its communication-error count, from
        /// 0x0100 on, like the daughter boards' chips from 0x0800 on.
        /// </summary>
        internal static class TelnetSwitchOptionIndex
        {
            public const uint Fan1 = 0x01, Fan2 = 0x02, Fan3 = 0x03, Fan4 = 0x04, Fan5 = 0x05;
            public const uint SystemEventLog = 0x10;
            public const uint T_U37Topleft = 0x18, T_U37TopRight = 0x19, T_U37BottomLeft = 0x1A, T_U37BottomRight = 0x1B, T_U98LM92 = 0x1C, T_U69 = 0x1D;

            public const uint U98LM92 = 0x0100, U98LM92_ER = 0x0101;
            public const uint U37Matrix = 0x0102, U37Matrix_ER = 0x0103;
            public const uint U74PCAL6416I = 0x0104, U74PCAL6416I_ER = 0x0105;
            public const uint U41TCA6424A = 0x0106, U41TCA6424A_ER = 0x0107;
            public const uint U45TCA6424A = 0x0108, U45TCA6424A_ER = 0x0109;
            public const uint U47TCA6424A = 0x010A, U47TCA6424A_ER = 0x010B;
            public const uint U56TCA6424A = 0x010C, U56TCA6424A_ER = 0x010D;
            public const uint U61TCA6424A = 0x010E, U61TCA6424A_ER = 0x010F;
            public const uint U73TCA6424A = 0x0110, U73TCA6424A_ER = 0x0111;
            public const uint U83TCA6424A = 0x0112, U83TCA6424A_ER = 0x0113;
            public const uint U101TCA6424A = 0x0114, U101TCA6424A_ER = 0x0115;
            public const uint U5GS12150 = 0x0120, U5GS12150_ER = 0x0121;
            public const uint U6GS12150 = 0x0122, U6GS12150_ER = 0x0123;
            public const uint U9GS12150 = 0x0124, U9GS12150_ER = 0x0125;
            public const uint U10GS12150 = 0x0126, U10GS12150_ER = 0x0127;
            public const uint U13GS12150 = 0x0128, U13GS12150_ER = 0x0129;
            public const uint U14GS12150 = 0x012A, U14GS12150_ER = 0x012B;
            public const uint U17GS12150 = 0x012C, U17GS12150_ER = 0x012D;
            public const uint U18GS12150 = 0x012E, U18GS12150_ER = 0x012F;
            public const uint U21GS12150 = 0x0130, U21GS12150_ER = 0x0131;
            public const uint U22GS12150 = 0x0132, U22GS12150_ER = 0x0133;
            public const uint U25GS12150 = 0x0134, U25GS12150_ER = 0x0135;
            public const uint U26GS12150 = 0x0136, U26GS12150_ER = 0x0137;
            public const uint U29GS12150 = 0x0138, U29GS12150_ER = 0x0139;
            public const uint U30GS12150 = 0x013A, U30GS12150_ER = 0x013B;
            public const uint U33GS12150 = 0x013C, U33GS12150_ER = 0x013D;
            public const uint U34GS12150 = 0x013E, U34GS12150_ER = 0x013F;
            public const uint SPI1_ER = 0x0140, SPI2_ER = 0x0141;
        }
    }
}
