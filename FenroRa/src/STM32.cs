/*
 * Turns delimited text reported by a device into identification fields on an ISTM32 target, then
 * derives readable device name, revision and storage labels from them. Each public entry point
 * parses one kind of report: a record of chip IDs, unique-ID words and flash size, or a set of
 * JTAG ID bytes. It writes the results into Target, zeroes every field of that group when the text
 * cannot be used, and then calls GuessDevice. GuessDevice reads both groups back from Target, so
 * the labels always combine the latest record of each kind, whichever call came last.
 */
using System;
using System.Windows;

namespace FenroRa
{
    static class STM32
    {
        /// <summary>
        /// Expects six numeric fields in order: revision ID, device ID, three unique-ID words and
        /// flash size. Each is parsed with the default integer style, so text such as "0x410" or a
        /// value too large for its type (ushort for the two IDs) throws and ends in the catch.
        /// </summary>
        public static void stmid_from_device(ISTM32 Target, String value)
        {
            try
            {
                // A null value throws here, and fewer than six parts throw on indexing; the catch
                // below handles both, and extra parts are ignored.
                String[] s = value.Split(CaldaDor.TorneTraProperty.SplitterChars);
                Target.STM32_RevID = ushort.Parse(s[0]);
                Target.STM32_DevID = ushort.Parse(s[1]);
                Target.STM32_UIDw0 = ulong.Parse(s[2]);
                Target.STM32_UIDw1 = ulong.Parse(s[3]);
                Target.STM32_UIDw2 = ulong.Parse(s[4]);
                // Only STM32_UIDw0 gets an explicit change notice; it is raised on both paths,
                // here after all three UID words are set.
                Target.NotifyPropertyChanged("STM32_UIDw0");
                Target.STM32_FlashSize = ulong.Parse(s[5]);
            }
            catch
            {
                // Resets every field, including any assigned before the exception, so Target does
                // not keep a partial record from this input.
                Target.STM32_RevID = 0;
                Target.STM32_DevID = 0;
                Target.STM32_UIDw0 = 0;
                Target.STM32_UIDw1 = 0;
                Target.STM32_UIDw2 = 0;
                Target.NotifyPropertyChanged("STM32_UIDw0");
                Target.STM32_FlashSize = 0;
            }
            // Runs after success or failure, so a failed parse relabels the device from zeroed
            // IDs. For example, MCU_Dev becomes "Unknown 0x000" unless one of the JTAG-based rules
            // applies.
            GuessDevice(Target);
        }
        /// <summary>
        /// Expects twelve values, each 0 to 255, or it throws. The parts go to the locals in listed
        /// order, so s[6], s[7] and s[8] feed we, wf and wd.
        /// </summary>
        public static void jtagid_from_device(ISTM32 Target, String value)
        {
            try
            {
                String[] s = value.Split(CaldaDor.TorneTraProperty.SplitterChars);
                byte w4 = byte.Parse(s[0]);
                byte w5 = byte.Parse(s[1]);
                byte w6 = byte.Parse(s[2]);
                byte w7 = byte.Parse(s[3]);
                byte w8 = byte.Parse(s[4]);
                byte w9 = byte.Parse(s[5]);
                byte we = byte.Parse(s[6]);
                byte wf = byte.Parse(s[7]);
                byte wd = byte.Parse(s[8]);
                byte w10 = byte.Parse(s[9]);
                byte w11 = byte.Parse(s[10]);
                byte w13 = byte.Parse(s[11]);

                // Each field takes a nibble or a few bits. Example: w9 = 0x4B gives JTAG_Revision
                // 4 from the high nibble and JEDEC_Assigned 1 from bit 3, and its bits 0 to 2
                // (value 3) form the top of JEP106.
                Target.JTAG_4KB_count = (byte)((w13 & 0xf0) >> 4);
                Target.JTAG_Revision = (byte)((w9 & 0xf0) >> 4);
                Target.JTAG_RevMinor = (byte)((w8 & 0xf0) >> 4);
                Target.JTAG_CustomerModified = (byte)(w8 & 0x0f);
                Target.JTAG_JEDEC_Assigned = (byte)((w9 & 0x08) >> 3);
                // A seven-bit code: bits 0 to 2 of w9 shifted up four places, joined with the high
                // nibble of we. With w9 = 0x4B and we = 0xB4 this is (3 << 4) | 0xB = 0x3B.
                Target.JTAG_JEP106 = (byte)(((w9 & 0x07) << 4) | ((we & 0xf0) >> 4));
                Target.JTAG_JEP106_cont = (byte)(w13 & 0x0f);
                // Twelve bits: the low nibble of we above all eight bits of wf. For example, we =
                // 0xB4 and wf = 0x10 give 0x410.
                Target.JTAG_PartNumber = (ushort)(((we & 0x0f) << 8) | (wf));
                Target.JTAG_ComponentClass = (byte)((w6 & 0xf0) >> 4);
                // The decoded fields are kept only when one of two patterns holds. The first is
                // JEDEC_Assigned 1 with exact values for w4, w7 and the low nibble of w6, and
                // either of two values for w5. The second, tested inside, is JEDEC_Assigned 0 with
                // JEP106 0x40 and continuation 1. Anything else is zeroed, the same as a parse
                // failure.
                if (!((Target.JTAG_JEDEC_Assigned == 1) && (w7 == 0x0d) && ((w6 & 0x0f) == 0x00) && ((w5 == 0xf) || (w5 == 0x5)) && (w4 == 0xb1)))
                {
                    if (!((Target.JTAG_JEDEC_Assigned == 0) && (Target.JTAG_JEP106 == 0x40) && (Target.JTAG_JEP106_cont == 0x01)))
                    {
                        Target.JTAG_4KB_count = 0;
                        Target.JTAG_Revision = 0;
                        Target.JTAG_RevMinor = 0;
                        Target.JTAG_CustomerModified = 0;
                        Target.JTAG_JEDEC_Assigned = 0;
                        Target.JTAG_JEP106 = 0;
                        Target.JTAG_JEP106_cont = 0;
                        Target.JTAG_PartNumber = 0;
                        Target.JTAG_ComponentClass = 0;
                    }
                }
            }
            catch
            {
                Target.JTAG_4KB_count = 0;
                Target.JTAG_Revision = 0;
                Target.JTAG_RevMinor = 0;
                Target.JTAG_CustomerModified = 0;
                Target.JTAG_JEDEC_Assigned = 0;
                Target.JTAG_JEP106 = 0;
                Target.JTAG_JEP106_cont = 0;
                Target.JTAG_PartNumber = 0;
                Target.JTAG_ComponentClass = 0;
            }
            // As in the other entry point, the labels are rebuilt from the STM32 fields already on
            // Target together with the JTAG fields just written.
            GuessDevice(Target);
        }
        /// <summary>
        /// Starts from "Unknown" labels and overwrites them as rules match, so the last matching
        /// assignment wins. It writes only MCU_Dev, MCU_RevCode and MCU_Storage; the ID fields are
        /// read but not changed.
        /// </summary>
        private static void GuessDevice(ISTM32 Target)
        {
            // The x3 and x4 formats give lowercase hex padded to three and four digits, so DevID
            // 0x413 yields "Unknown 0x413".
            Target.MCU_Dev = "Unknown 0x" + Target.STM32_DevID.ToString("x3");
            Target.MCU_RevCode = "Unknown 0x" + Target.STM32_RevID.ToString("x4");
            if (Target.JTAG_JEDEC_Assigned == 1)
            {
                // && binds tighter than ||, so this matches any of three (continuation, code)
                // pairs: (1, 32), (1, 80) or (7, 81). It is reached only when JEDEC_Assigned is 1.
                if ((Target.JTAG_JEP106_cont == 1) && (Target.JTAG_JEP106 == 32) || (Target.JTAG_JEP106_cont == 1) && (Target.JTAG_JEP106 == 80) || (Target.JTAG_JEP106_cont == 7) && (Target.JTAG_JEP106 == 81))
                {
                    Target.MCU_Dev = "GD32????0x" + Target.STM32_DevID.ToString("x3");
                    // In this branch the upper 16 bits of STM32_FlashSize count as RAM and the
                    // lower 16 bits as flash, both in KB. For example, 0x00140040 gives "64K
                    // FLASH, 20K RAM"; when the upper half is zero, the RAM part is left out.
                    if ((Target.STM32_FlashSize >> 16) != 0)
                        Target.MCU_Storage = (Target.STM32_FlashSize & 0x0ffff) + "K FLASH, " + (Target.STM32_FlashSize >> 16) + "K RAM";
                    else
                        Target.MCU_Storage = (Target.STM32_FlashSize & 0x0ffff) + "K FLASH";
                    // The DevID/RevID pair is tested before the part numbers, and only this case
                    // prefixes the revision text with "OK". An unmatched part number keeps the
                    // generic name set above and the "Unknown" revision.
                    if ((Target.STM32_DevID == 0x410) && (Target.STM32_RevID == 0x1303))
                    {
                        Target.MCU_Dev = "GD32F103 ? CBT6 ?";
                        Target.MCU_RevCode = "OK " + Target.JTAG_PartNumber.ToString("x3") + " " + Target.STM32_DevID.ToString("x3") + " " + Target.STM32_RevID.ToString("x4");
                    }
                    else if (Target.JTAG_PartNumber == 0xd00)
                    {
                        Target.MCU_Dev = "GD32F103/GD32F130";
                        Target.MCU_RevCode = Target.JTAG_PartNumber.ToString("x3") + " " + Target.STM32_DevID.ToString("x3") + " " + Target.STM32_RevID.ToString("x4");
                    }
                    else if (Target.JTAG_PartNumber == 0x84c)
                    {
                        Target.MCU_Dev = "GD32F103 ? CBT6 ?";
                        Target.MCU_RevCode = Target.JTAG_PartNumber.ToString("x3") + " " + Target.STM32_DevID.ToString("x3") + " " + Target.STM32_RevID.ToString("x4");
                    }
                    else if (Target.JTAG_PartNumber == 0x84a)
                    {
                        Target.MCU_Dev = "GD32F103 ? CBT6 ?";
                        Target.MCU_RevCode = Target.JTAG_PartNumber.ToString("x3") + " " + Target.STM32_DevID.ToString("x3") + " " + Target.STM32_RevID.ToString("x4");
                    }
                    // This branch returns early, so it raises its own notifications and skips the
                    // DevID table below. That table is reached only when the JTAG data matches
                    // none of the three pairs.
                    Target.NotifyPropertyChanged("MCU_Dev");
                    Target.NotifyPropertyChanged("MCU_RevCode");
                    Target.NotifyPropertyChanged("MCU_Storage");
                    return;
                }
            }
            // Outside that branch only the low 16 bits count, and no RAM figure is shown.
            Target.MCU_Storage = (Target.STM32_FlashSize & 0x0ffff) + "K FLASH";
            // These two JTAG-only rules need DevID 0, and the table below has no case for 0, so
            // their labels survive it. They name the device when the ID record is zero but the
            // JTAG fields match.
            if ((Target.STM32_DevID == 0x000) && (Target.JTAG_JEDEC_Assigned == 0) && (Target.JTAG_JEP106 == 0x40) && (Target.JTAG_JEP106_cont == 1) && (Target.JTAG_PartNumber == 0xa00))
            {
                Target.MCU_Dev = "STM32F101/STM32F102/STM32F103 medium-density device";
                Target.MCU_RevCode = "(not available)";
            }
            if ((Target.STM32_DevID == 0x000) && (Target.JTAG_JEDEC_Assigned == 1) && (Target.JTAG_JEP106 == 0x20) && (Target.JTAG_JEP106_cont == 0) && (Target.JTAG_PartNumber == 0x410))
            {
                Target.MCU_Dev = "STM32F101/STM32F102/STM32F103 medium-density device";
                Target.MCU_RevCode = "(not available)";
            }
            // DevID picks the family name, then RevID picks the revision text. Unlisted DevIDs
            // keep both "Unknown" labels, and listed ones with an unlisted RevID, or with no RevID
            // table at all, keep the "Unknown" revision.
            switch (Target.STM32_DevID)
            {
                case 0x410:
                    Target.MCU_Dev = "STM32F101/STM32F102/STM32F103 medium-density device";
                    switch (Target.STM32_RevID)
                    {
                        case 0x0000: Target.MCU_RevCode = "A"; break;
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x2000: Target.MCU_RevCode = "B"; break;
                        case 0x2001: Target.MCU_RevCode = "Z"; break;
                        case 0x2003: Target.MCU_RevCode = "Y or 1"; break;
                        // Some RevIDs under this DevID replace the family name completely and set
                        // the revision to an empty string instead of a letter.
                        case 0x1303:
                            Target.MCU_Dev = "GD32F103";
                            Target.MCU_RevCode = "";
                            break;
                        case 0x1704:
                            Target.MCU_Dev = "GD32F3x0";
                            Target.MCU_RevCode = "";
                            break;
                        case 0x1909:
                            Target.MCU_Dev = "GD32E23x";
                            Target.MCU_RevCode = "";
                            break;
                    }
                    break;
                case 0x412:
                    Target.MCU_Dev = "STM32F101/STM32F102/STM32F103 low-density device";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x1001: Target.MCU_RevCode = "A"; break;
                    }
                    break;
                case 0x414:
                    Target.MCU_Dev = "STM32F101/STM32F103 high-density device";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A or 1"; break;
                        case 0x1001: Target.MCU_RevCode = "Z"; break;
                        case 0x1003: Target.MCU_RevCode = "Y or 1"; break;
                        case 0x1309:
                            Target.MCU_Dev = "GD32F103RE";
                            Target.MCU_RevCode = "";
                            break;
                    }
                    break;
                case 0x418:
                    Target.MCU_Dev = "STM32F105/STM32F107 connectivity line device";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x1001: Target.MCU_RevCode = "Z"; break;
                    }
                    break;
                case 0x420:
                    Target.MCU_Dev = "STM32F100xx low- and medium-density value line device";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x1001: Target.MCU_RevCode = "B or 1"; break;
                    }
                    break;
                case 0x422: Target.MCU_Dev = "STM32F302/STM32F3xb/STM32F3xc"; break;
                case 0x428:
                    Target.MCU_Dev = "STM32F100xx high-density value line device";
                    if (Target.STM32_RevID == 0x1000) Target.MCU_RevCode = "A";
                    break;
                case 0x430:
                    Target.MCU_Dev = "STM32F101/STM32F103 XL-density device";
                    if (Target.STM32_RevID == 0x1000) Target.MCU_RevCode = "A or 1";
                    break;
                case 0x432: Target.MCU_Dev = "STM32F37x"; break;
                case 0x438: Target.MCU_Dev = "STM32F33x"; break;
                case 0x439: Target.MCU_Dev = "STM32F302x6/STm32F302x8"; break;
                case 0x440:
                    Target.MCU_Dev = "STM32F030x8/STM32F05x";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x1001: Target.MCU_RevCode = "B or 1"; break;
                        case 0x2000: Target.MCU_RevCode = "2"; break;
                    }
                    break;
                case 0x442:
                    Target.MCU_Dev = "STM32F030xC/STM32F09x";
                    if (Target.STM32_RevID == 0x1000) Target.MCU_RevCode = "A";
                    break;
                case 0x444:
                    Target.MCU_Dev = "STM32F03x";
                    if (Target.STM32_RevID == 0x1000) Target.MCU_RevCode = "A or 1";
                    break;
                case 0x445:
                    Target.MCU_Dev = "STM32F070x6/STM32F04x";
                    if (Target.STM32_RevID == 0x1000) Target.MCU_RevCode = "A";
                    break;
                case 0x446: Target.MCU_Dev = "STM32F303xD/STM32F303xF"; break;
                case 0x448:
                    Target.MCU_Dev = "STM32F07x";
                    switch (Target.STM32_RevID)
                    {
                        case 0x1000: Target.MCU_RevCode = "A"; break;
                        case 0x1001: Target.MCU_RevCode = "Z"; break;
                        case 0x2000: Target.MCU_RevCode = "B"; break;
                        case 0x2001: Target.MCU_RevCode = "Y or 1"; break;
                    }
                    break;
            }
            // Raised on every path that does not return early, once all three labels have their
            // final values.
            Target.NotifyPropertyChanged("MCU_Dev");
            Target.NotifyPropertyChanged("MCU_RevCode");
            Target.NotifyPropertyChanged("MCU_Storage");
        }
    }
}
