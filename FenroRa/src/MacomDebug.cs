/*
 * Builds, for one chip model, a debug table of device registers: each Register call gives a name,
 * an address and an access mode, and each SubRegister call attaches a named bit field to a
 * register, usually with a list of value-to-meaning entries. FillInRegistersMatrix is the only
 * entry point and returns nothing, so its effect comes only through the collection and parent
 * register passed to each constructor. The Model argument selects the model-specific content: the
 * asc_ctrl fields, how many per-lane alarm registers exist, and the hs_aux_chsel code list.
 * Addresses above 0xFF hold a page in the high byte and the in-page address in the low byte; the
 * descriptions place tempmont at page 21h, address 01h, and the register is created at 0x2101.
 */
using static FenroRa.DebugRegistersView;
using System;
using System.Collections.ObjectModel;

namespace FenroRa
{
    internal static partial class MacomDebug
    {
        /// <summary>
        /// Registers is the collection every Register constructor receives. Model is compared only
        /// with 21048, 21036 and 21024. Any other value gets no model-specific asc_ctrl or chsel
        /// fields and the smallest alarm-register loop bound. Registers are created in a fixed
        /// order: page 00h control registers, the per-lane alarm blocks, the CDR block at page 02h,
        /// and then the page 21h and 22h monitor, debug and auxiliary-lane registers. Calling the
        /// method twice on the same collection repeats every constructor call with the same names
        /// and addresses.
        /// </summary>
        public static void FillInRegistersMatrix(ObservableCollection<Register> Registers, int Model)
        {
            // When a register has only one field, the Register is built inline as the
            // SubRegister's first argument and is not kept in a local. The bit pair 7, 0 is given
            // high bit first and covers the whole byte. The same high-then-low order is used by
            // every field below and matches the [2:1] notation in the descriptions. Field
            // protection is passed separately from register protection; here both are RW.
            new SubRegister(new Register(Registers, "master reset", 0x00, eProtection.RW), "reset", 7, 0, eProtection.RW);

            // Register and field are both read-only. The value list turns the code read back into
            // a device description, so a read of 0x3C is shown with the text listed for 0x3C. A
            // code that is not among the three entries has no description.
            new SubRegister(new Register(Registers, "ChipCode", 0x01, eProtection.RO), "chipcode", 7, 0, eProtection.RO, new() {
                    new(0x2D, "M21024(24x24)"),
                new(0x3C, "M21036(36x36)"),
                                new(0x2C, "M21048(48x48)"),
            });
            // No value list is given, so this full-byte field has only its raw value, 0 to 255. It
            // is RW at both levels, unlike the read-only ChipCode before it.
            new SubRegister(new Register(Registers, "rev code", 0x02, eProtection.RW), "rev_code", 7, 0, eProtection.RW);

            // Kept in a local because five fields are attached to it. They sit at bit 0, bit 2,
            // bit 3, bits 5..4 and bits 7..6, so bit 1 of this register has no field.
            var GenConfigReg = new Register(Registers, "gen config", 0x03, eProtection.RW);
            // When the high and low bit are both 0, the field is one bit wide. Only the values 0
            // and 1 are possible, and both have descriptions.
            new SubRegister(GenConfigReg, "standby", 0, 0, eProtection.RW
              , new() { new(0x00, "Power-up the device"), new(0x01, "Power-down and enter the device in standby mode") });
            new SubRegister(GenConfigReg, "fe_smartpwr_en", 2, 2
              , eProtection.RW, new() { new(0x00, "Unused lanes are not powered down"), new(0x01, "Unused lanes are automatically powered down") });
            new SubRegister(GenConfigReg, "smartpwr_en", 3, 3, eProtection.RW, new() { new(0x00, "Disable smart power"), new(0x01, "Enable smart power") });
            // A two-bit field can hold 0 to 3, but only 0, 1 and 2 are described, so a read of 3
            // has no matching entry. Value 2 refers to the strobe register at address 04h, which
            // is built next at 0x04.
            new SubRegister(GenConfigReg, "strobe_sel", 5, 4, eProtection.RW, new() {
                new(0x00, "Direct ASC mode. Update switch configuration on each ASC register write"),
                new(0x01, "Hardware strobe ASC mode. Update switch configuration with pin.xSET and choose ISC with pin.CONFIGSEL"),
                new(0x02, "Software strobe ASC mode. Update switch configuration on write to register.strobe.bit[6:0] address.04h")});
            // Bits 7..6 give four codes, but only three are described. Values 1 and 2 let the
            // register choose group or lane mode, and value 0 leaves the choice to a hardware pin.
            new SubRegister(GenConfigReg, "lane/group", 7, 6, eProtection.RW, new() { new(0x00, "Lane/group mode selected with hardware pin.GRPLNMODE"), new(0x01, "Register selection group mode (4 channels to a group)"), new(0x02, "Register selection lane mode (1 channel to a lane)") });

            // setting spans bits 6..0, so it can hold 0 to 127. Only 0x00 and 0x55 are described.
            // 0x55 is 85, which fits inside the 7-bit maximum of 0x7F. The other 126 codes have no
            // entry.
            var StrobeReg = new Register(Registers, "strobe", 0x04, eProtection.RW);
            new SubRegister(StrobeReg, "setting", 6, 0, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x55, "Register strobe causes ISC1 or ISC2 to become the ASC, changing the switch state") });

            // Bit 7 takes the one bit that setting leaves free, so the two fields fill the byte.
            // Per the descriptions, isc_sel picks which of the two ISC states a strobe write to
            // setting loads.
            new SubRegister(StrobeReg, "isc_sel", 7, 7, eProtection.RW, new() { new(0x00, "Selects ISC1 as the active state to become ASC upon strobe"), new(0x01, "Selects ISC2 as the active state to become ASC upon strobe") });

            // Only bits 2..1 and 7..6 get fields. Bits 0 and 3..5 have no field in this register.
            var SquelchReg = new Register(Registers, "squelch", 0x05, eProtection.RW);
            // Value 0 of this two-bit field is not listed; codes 1 to 3 choose the output level.
            // The same three descriptions reappear for cht_sq_level in hs_aux_squelch at 0x2180.
            new SubRegister(SquelchReg, "squelch level", 2, 1, eProtection.RW, new() { new(0x01, "Output H on squelch (recommended for DC coupled cases)"), new(0x02, "Output L on squelch (recommended for DC coupled cases)"), new(0x03, "Output EI level (common mode) on squelch (recommended for AC coupled cases)") });
            // Codes 2 and 3 refer to "bits [2:1] below", which is the squelch level field just
            // attached to the same register at bits 2..1. Code 0 defers to per-output registers on
            // page 08h.
            new SubRegister(SquelchReg, "squelch mode", 7, 6, eProtection.RW, new() { new(0x00, "Squelch outputs on an individual basis using register.inbufctrl(N) address(N), page.08h"), new(0x01, "Global disable squelch on LOS for all outputs"), new(0x02, "Global enable squelch on LOS for all outputs to levels defined by bits [2:1] below"), new(0x03, "Globally force all outputs to squelch level defined by bits [2:1] below") });

            // ei config mixes one-bit and two-bit fields: bit 1, bits 3..2, bit 4, bit 5 and bits
            // 7..6. Bit 0 has no field.
            var EIReg = new Register(Registers, "ei config", 0x06, eProtection.RW);
            new SubRegister(EIReg, "gbl_EI_degl", 1, 1, eProtection.RW, new() { new(0x00, "Global disable deglitching on EI"), new(0x01, "Global enable deglitching on EI") });
            // Code 1 of this two-bit field has no entry. Codes 0 and 2 pick front-end or back-end
            // detection globally, and code 3 hands the choice to per-lane registers on page 0Ah.
            new SubRegister(EIReg, "gbl_EI_fe", 3, 2, eProtection.RW, new() { new(0x00, "Global EI detection on front end"), new(0x02, "Global EI detection on back end"), new(0x03, "Setting determined on an individual lane/group basis using register.inthresh(N) address.hex(N), page 0Ah.") });
            // Together with en_EI_mon at bit 5, this bit decides what pin.xALARM reports. Both
            // refer to monchansel at address 07h, page 00h, which is the register created at 0x07
            // just below.
            new SubRegister(EIReg, "en_los_mon", 4, 4, eProtection.RW, new() { new(0x00, "Normal operation (pin.xALARM monitors all LOS)"), new(0x01, "Monitor individual LOS on pin.xALARM using register.monchansel, address.07h, page 00h") });
            new SubRegister(EIReg, "en_EI_mon", 5, 5, eProtection.RW, new() { new(0x00, "Normal operation (pin.xALARM monitors all LOS)"), new(0x01, "Monitor individual EI on pin.xALARM using register.monchansel, address.07h, page 00h") });
            // As with gbl_EI_fe, a two-bit field with code 1 left out. Code 0 defers to per-lane
            // inbufctrl registers, and codes 2 and 3 force the pass-through off or on for all
            // lanes.
            new SubRegister(EIReg, "gbl_EI_en", 7, 6, eProtection.RW, new() { new(0x00, "Settings determined on an individual lane/group basis using register.inbufctrl(N) address.hex(N), page 08h"), new(0x02, "Global disable Electrical Bus Idle state pass through"), new(0x03, "Global enable Electrical Bus Idle state pass through") });

            // A bare full-byte field with no value list. The channel it selects is a raw number,
            // and it takes effect only through the en_los_mon or en_EI_mon bits of ei config at
            // 0x06.
            new SubRegister(new Register(Registers, "monchansel", 0x07, eProtection.RW), "mon_chan", 7, 0, eProtection.RW);

            // losconfig uses bit 1, bits 5..3 and bits 7..6. Bits 0 and 2 have no field.
            var LOSReg = new Register(Registers, "losconfig", 0x08, eProtection.RW);
            new SubRegister(LOSReg, "LOS delay", 1, 1, eProtection.RW, new() { new(0x00, "Declare LOS after approx 5 μs of no data"), new(0x01, "Declare LOS after approx 1 μs of no data") });
            // This three-bit field holds 0 to 7. Codes 0 to 3 run from minimum to maximum
            // threshold, and code 7 powers LOS down. Codes 4 to 6 have no entry.
            new SubRegister(LOSReg, "LOS threshold", 5, 3, eProtection.RW, new() { new(0x00, "0 - Minimum threshold"), new(0x01, "1"),new(0x02, "2"),new(0x03, "3 - Maximum threshold"),new(0x07, "7 - LOS complete power down") });
            // Code 1 is not listed. Code 0 defers to two per-lane registers, on pages 08h and 0Ah,
            // and codes 2 and 3 override them for every input.
            new SubRegister(LOSReg, "LOS enable", 7, 6, eProtection.RW, new() { new(0x00, "Settings determined on an individual lane/group basis using register.inbufctrl(N), address.hex(N), page 08h and register.inthresh(N), address.hex(N), page 0Ah"), new(0x02, "Globally disables LOS detection on all inputs"), new(0x03, "Globally enables LOS detection on all inputs") });

            // gbinbuf pairs selector bits with settings. Bit 7 (gbl_inbuf_sel) decides whether
            // bits 5..4 (gbl_inbuf) apply globally. Bit 6 (gbl_eqlvl_sel) decides whether the
            // level in inputeq at 0x0A applies instead of the per-input page 0Ch registers.
            var InputBufCtrlReg = new Register(Registers, "gbinbuf", 0x09, eProtection.RW);
            // Per the descriptions, value 0 is the enable and value 1 the disable, so this bit
            // uses an active-low sense.
            new SubRegister(InputBufCtrlReg, "sw_xinen", 3, 3, eProtection.RW, new() { new(0x00, "Software enable for all 48 input buffers"), new(0x01, "Software disable for all 48 input buffers") });
            new SubRegister(InputBufCtrlReg, "gbl_inbuf", 5, 4, eProtection.RW, new() { new(0x00, "Power down and high-Z termination"), new(0x01, "Power down with 100 Ω source termination"), new(0x02, "Enable inputs with High-Z input source termination"), new(0x03, "Enable inputs with 100 Ω source termination") });
            new SubRegister(InputBufCtrlReg, "gbl_eqlvl_sel", 6, 6, eProtection.RW, new() { new(0x00, "Individual input equalizer level set with register.ineq(N), address.hex(N) page 0Ch"), new(0x01, "Global input equalizer level set with register.inputeq, address.0A, page 00h") });
            new SubRegister(InputBufCtrlReg, "gbl_inbuf_sel", 7, 7, eProtection.RW, new() { new(0x00, "Individual input buffer configuration using register.inbufctrl(N), address.hex(N), page 08h"), new(0x01, "Global input buffer configuration set with bits[5:4] below") });

            // The codes rise from about 3 dB at 0x00 to about 27 dB at 0x1F in uneven steps, for
            // example 13 dB at 0x0A, then 15 dB at 0x0B and 17 dB at 0x0C. The same 32-entry list
            // is repeated for cht_eq_level at 0x2184, so an edit to one level description needs
            // the same edit there.
            new SubRegister(new Register(Registers, "inputeq", 0x0A, eProtection.RW), "eq level", 3, 0, eProtection.RW, new() {
                new(0x00, "Minimum equalization level (~3 dB)"),
                new(0x01, "Equalization level ~4 dB"),
                new(0x02, "Equalization level ~5 dB"),
                new(0x03, "Equalization level ~6 dB"),
                new(0x04, "Equalization level ~7 dB"),
                new(0x05, "Equalization level ~8 dB"),
                new(0x06, "Equalization level ~9 dB"),
                new(0x07, "Equalization level ~10 dB"),
                new(0x08, "Equalization level ~11 dB"),
                new(0x09, "Equalization level ~12 dB"),
                new(0x0A, "Equalization level ~13 dB"),
                new(0x0B, "Equalization level ~15 dB"),
                new(0x0C, "Equalization level ~17 dB"),
                new(0x0D, "Equalization level ~17.5 dB"),
                new(0x0E, "Equalization level ~18 dB"),
                new(0x0F, "Equalization level ~18.5 dB"),
                new(0x10, "Equalization level ~19 dB"),
                new(0x11, "Equalization level ~19.5 dB"),
                new(0x12, "Equalization level ~20 dB"),
                new(0x13, "Equalization level ~21 dB"),
                new(0x14, "Equalization level ~22 dB"),
                new(0x15, "Equalization level ~22.3 dB"),
                new(0x16, "Equalization level ~22.7 dB"),
                new(0x17, "Equalization level ~23 dB"),
                new(0x18, "Equalization level ~23.3 dB"),
                new(0x19, "Equalization level ~23.5 dB"),
                new(0x1A, "Equalization level ~23.7 dB"),
                new(0x1B, "Equalization level ~24 dB"),
                new(0x1C, "Equalization level ~24.7 dB"),
                new(0x1D, "Equalization level ~25.5 dB"),
                new(0x1E, "Equalization level ~26.3 dB"),
                new(0x1F, "Maximum equalization level (~27 dB)")
            });

            // outputbuf uses bit 0, bits 2..1, bits 6..4 and bit 7, leaving bit 3 without a field.
            // hs_aux_driver at 0x2191 repeats the first three fields at the same bit positions.
            var OutputBufCtrlReg = new Register(Registers, "outputbuf", 0x0B, eProtection.RW);
            new SubRegister(OutputBufCtrlReg, "out_de_freq", 0, 0, eProtection.RW, new() { new(0x00, "Nominal boosting time constant"), new(0x01, "2x higher nominal time constant") });
            new SubRegister(OutputBufCtrlReg, "gbl_out_lvl", 2, 1, eProtection.RW, new() { new(0x00, "Power down"), new(0x01, "600 mVPPD Swing"), new(0x02, "800 mVPPD Swing"), new(0x03, "1200 mVPPD Swing") });
            // A three-bit field with all eight codes described. Each step adds about 1.5 dB, for
            // example code 4 gives about 6 dB (4 × 1.5). The top code stops at about 10.5 dB.
            new SubRegister(OutputBufCtrlReg, "gbl_outde_lvl", 6, 4, eProtection.RW, new() { new(0x00, "Output de-emphasis disabled"), new(0x01, "Lowest de-emphasis setting (~1.5 dB)"), new(0x02, "De-emphasis setting ~3 dB"), new(0x03, "De-emphasis setting ~4.5 dB"), new(0x04, "De-emphasis setting ~6 dB"), new(0x05, "De-emphasis setting ~7.5 dB"), new(0x06, "De-emphasis setting ~9 dB"), new(0x07, "Highest de-emphasis setting ~10.5 dB") });
            // When this bit is 1, the global swing and de-emphasis fields above apply to every
            // output. When it is 0, the per-output registers on page 0Eh are used.
            new SubRegister(OutputBufCtrlReg, "gbl_out_bufsel", 7, 7, eProtection.RW, new() { new(0x00, "Individual input configuration using register.outbuf(N), address.hex(N), page.0Eh"), new(0x01, "Global output configuration set with bits [6:4], [2:0] below") });

            // Only bits 7..6 of grpchas get a field. Code 1 of that field is not described.
            var GroupsChanReg = new Register(Registers, "grpchas", 0x0C, eProtection.RW);
            // Codes 2 and 3 set a fixed group order for all channels: reversed (0→3 … 3→0) or
            // straight through. Code 0 defers to the mapping registers on page 07h.
            new SubRegister(GroupsChanReg, "gblch", 7, 6, eProtection.RW, new() { new(0x00, "Individual group channel input order assigned with register.grpmapln0 and register.grpmaln1, page.07h"), new(0x02, "Set input.gouping{0,1,2,3} --> output.grouping{3,2,1,0} globally"), new(0x03, "Set input.gouping{0,1,2,3} --> output.grouping{0,1,2,3} globally") });

            // asc_ctrl is created for every model, but what goes into bits 0..3 depends on Model.
            // Model 21048 gets four xor fields at bits 0 to 3, and 21024 gets two at bits 0 and 1.
            // For 21036 or any other value, only the fallback field at bit 4 is attached.
            var ASC = new Register(Registers, "asc_ctrl", 0x0F, eProtection.RW);
            if (Model == 21048)
            {
                // Each xor bit swaps which of two input groups drives one output group, depending
                // on an M pin. For xor_with_m0 with pin M0 low, value 0 routes input group 6 to
                // output group 0 and value 1 routes input group 4.
                new SubRegister(ASC, "xor_with_m0", 0, 0, eProtection.RW, new() { new(0x00, "If pin.M0=0 input.group.6 --> output.group.0; if pin.M0=1 input.group.4 --> output.group.0"), new(0x01, "If pin.M0=0 input.group.4 --> output.group.0; if pin.M0=1 input.group.6 --> output.group.0") });
                new SubRegister(ASC, "xor_with_m1", 1, 1, eProtection.RW, new() { new(0x00, "If pin.M1=0 input.group.1 --> output.group.1; if pin.M1=1 input.group.11 --> output.group.1"), new(0x01, "If pin.M1=0 input.group.11 --> output.group.1; if pin.M1=1 input.group.1 --> output.group.1") });
                new SubRegister(ASC, "xor_with_m2", 2
                  , 2, eProtection.RW, new() { new(0x00, "If pin.M2=0 input.group.7 --> output.group.6; if pin.M2=1 input.group.5 --> output.group.6"), new(0x01, "If pin.M2=0 input.group.5 --> output.group.6; if pin.M2=1 input.group.7 --> output.group.6") });
                new SubRegister(ASC, "xor_with_m2", 3
                  , 3
                  , eProtection.RW, new() { new(0x00, "If pin.M3=0 input.group.3 --> output.group.7; if pin.M3=1 input.group.9 --> output.group.7"), new(0x01, "If pin.M3=0 input.group.9 --> output.group.7; if pin.M3=1 input.group.3 --> output.group.7") });
            }
            else if (Model == 21024)
            {
                // Model 21024 has only two xor fields, and they use different group pairs than the
                // 21048 branch. Bits 2 and 3 of asc_ctrl get no field for this model.
                new SubRegister(ASC, "xor_with_m0", 0, 0, eProtection.RW, new() { new(0x00, "If pin.M0=0 input.group.1 --> output.group.0; if pin.M0=1 input.group.5 --> output.group.0"), new(0x01, "If pin.M0=0 input.group.5 --> output.group.0; if pin.M0=1 input.group.1 --> output.group.0") });
                new SubRegister(ASC, "xor_with_m1", 1, 1, eProtection.RW, new() { new(0x00, "If pin.M1=0 input.group.3 --> output.group.1; if pin.M1=1 input.group.4 --> output.group.1"), new(0x01, "If pin.M1=0 input.group.4 --> output.group.1; if pin.M1=1 input.group.3 --> output.group.1") });
            }
            // Attached after the model branch, so fallback at bit 4 exists for every Model value.
            // Value 0 keeps the hard-wired redundancy switch, and value 1 turns it off.
            new SubRegister(ASC, "fallback", 4, 4, eProtection.RW, new() { new(0x00, "Enable the hard wired redundancy switch"), new(0x01, "Disable the redundancy switch and enable the ASC page if pin.M4=0 (device not in group mode)") });

            // tempmon fills bits 0 to 7 completely: bit 0, bit 1, bits 4..2, bit 5, bit 6 and bit
            // 7.
            var TempMon = new Register(Registers, "tempmon", 0x10, eProtection.RW);
            // The two registers named in the descriptions, page 21h addresses 01h and 02h, are
            // built further down as tempmont at 0x2101 and tempmonb at 0x2102. A rising edge on
            // this bit refreshes them, and value 0 keeps their last contents.
            new SubRegister(TempMon, "strobe_temp", 0, 0, eProtection.RW, new() { new(0x00, "Hold last read temperature values into register.tempmont, address.01h, page.21h and register.tempmonb, address.02h, page.21h."), new(0x01, "On rising edge of this bit, strobe and load the temperature sensor values into register.tempmont, address.01h, page.21h and register.tempmonb, address.02h, page.21h") });
            new SubRegister(TempMon, "en_temp_mon", 1, 1, eProtection.RW, new() { new(0x00, "Disable temperature monitor"), new(0x01, "Enable temperature monitor") });
            // A three-bit field with all eight codes listed as junction-temperature thresholds
            // from 50 °C to 130 °C. The steps are not uniform: 15 °C up to 110 °C, then 5, 10 and
            // 5 °C.
            new SubRegister(TempMon, "jtemp_alarm_th", 4, 2, eProtection.RW, new() { new(0x00, "50 °C"), new(0x01, "65 °C"), new(0x02, "80 °C"), new(0x03, "95 °C"), new(0x04, "110 °C"), new(0x05, "115 °C"), new(0x06, "125 °C"), new(0x07, "130 °C") });
            // Sets only the polarity of the overtemperature pin. The threshold comes from
            // jtemp_alarm_th at bits 4..2 of the same register.
            new SubRegister(TempMon, "xovertemp_pol", 5, 5, eProtection.RW, new() { new(0x00, "Pin.xOVERTEMP alarm is set to LOW whenever TJUNC exceed temp threshold defined with bits[4:2] below"), new(0x01, "Pin.xOVERTEMP alarm is set to HIGH whenever TJUNC exceed temp threshold defined with bits[4:2] below") });
            new SubRegister(TempMon, "xovertemp_out_dis", 6, 6, eProtection.RW, new() { new(0x00, "Do not disable output drivers on over temperature alarm."), new(0x01, "Disable all output drivers automatically on over temperature alarm.") });
            new SubRegister(TempMon, "dis_xovertemp", 7, 7, eProtection.RW, new() { new(0x00, "Pin.xOVERTEMP alarm active"), new(0x01, "Pin.xOVERTEMP alarm disabled") });

            // The loop bound is a nested conditional: 5 for 21048 and 21036, 2 for 21024, and 0
            // for any other Model. Because the test is j <= bound, the loop runs 6, 3 or 1 times,
            // giving registers 0x40 to 0x45, 0x40 to 0x42, or only 0x40. Each register carries
            // eight one-bit lane fields.
            for (int j = 0; j <= (Model == 21048 ? 5 : (Model == 21036 ? 5 : (Model == 21024 ? 2 : 0))); j++)
            {
                // The address is 0x40 plus j. Since j is at most 5, it stays between 0x40 and 0x45
                // and the cast to UInt16 cannot overflow. The register name carries the block
                // index j, not a lane number.
                var LOSAlarmReg1 = new Register(Registers, $"LOS alarm({j.ToString()})", (UInt16)(0x40 + j), eProtection.RW);
                // Bit b of block j stands for lane j*8+b. For example, j = 2 and bit 5 give lane
                // 21, and the six blocks for 21048 cover lanes 0 to 47. Per the descriptions, a 1
                // is a LOS flag that is cleared by writing 1, which is why the field is RW.
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8).ToString()})", 0, 0, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 1).ToString()})", 1, 1, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 1).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 1).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });

                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 2).ToString()})", 2, 2, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 2).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 2).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 3).ToString()})", 3, 3, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 3).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 3).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });

                // The eight calls in this loop differ only in the offset added to j*8 and in the
                // bit position, and these two numbers are equal in every call. A change to the
                // lane text has to be made in all eight.
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 4).ToString()})", 4, 4, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 4).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 4).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 5).ToString()})", 5, 5, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 5).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 5).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });

                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 6).ToString()})", 6, 6, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 6).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 6).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });
                new SubRegister(LOSAlarmReg1, $"lane({(j * 8 + 7).ToString()})", 7, 7, eProtection.RW, new() { new(0x00, $"Input lane ({(j * 8 + 7).ToString()}) LOS, read 0b = no LOS"), new(0x01, $"Input lane ({(j * 8 + 7).ToString()}) LOS, read 1b LOS flag, write 1b = clear") });
            }
            // This loop uses the same bound expression as the LOS alarm loop, so it creates the
            // same number of registers, now at 0x50 plus j. Register and fields are read-only
            // here.
            for (int j = 0; j <= (Model == 21048 ? 5 : (Model == 21036 ? 5 : (Model == 21024 ? 2 : 0))); j++)
            {
                var RAIntStatusAlarm = new Register(Registers, $"stat alarm({j.ToString()})", (UInt16)(0x50 + j), eProtection.RO);
                // Lane numbering matches the LOS alarm block, so lane 13 is bit 5 of 0x41, of 0x51
                // and of 0x61. Unlike the alarm block, these descriptions do not name the lane.
                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8).ToString()})", 0, 0, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });
                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 1).ToString()})", 1, 1, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });

                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 2).ToString()})", 2, 2, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });
                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 3).ToString()})", 3, 3, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });

                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 4).ToString()})", 4, 4, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });
                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 5).ToString()})", 5, 5, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });

                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 6).ToString()})", 6, 6, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });
                new SubRegister(RAIntStatusAlarm, $"lane({(j * 8 + 7).ToString()})", 7, 7, eProtection.RO, new() { new(0x00, "no LOS"), new(0x01, "LOS flag") });
            }
            // This is the third loop with the same bound, producing mask registers at 0x60 plus j
            // that line up bit for bit with the 0x40 and 0x50 blocks. Changing the model bound
            // requires changing it in all three loops.
            for (int j = 0; j <= (Model == 21048 ? 5 : (Model == 21036 ? 5 : (Model == 21024 ? 2 : 0))); j++)
            {
                var RAIntStatusMask = new Register(Registers, $"mask alarm({j.ToString()})", (UInt16)(0x60 + j), eProtection.RW);
                // Writing 1 to a lane bit masks that lane out, and 0 includes it, as the value
                // list states.
                new SubRegister(RAIntStatusMask, $"lane({(j * 8).ToString()})", 0, 0, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });
                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 1).ToString()})", 1, 1, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });

                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 2).ToString()})", 2, 2, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });
                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 3).ToString()})", 3, 3, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });

                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 4).ToString()})", 4, 4, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });
                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 5).ToString()})", 5, 5, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });

                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 6).ToString()})", 6, 6, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });
                new SubRegister(RAIntStatusMask, $"lane({(j * 8 + 7).ToString()})", 7, 7, eProtection.RW, new() { new(0x00, "include this lane"), new(0x01, "mask out this lane") });
            }
            // 0x200 is page 02h, address 00h, the first of the CDR registers. The full-byte Preset
            // field lists codes in protocol groups that start at 0x00, 0x08, 0x10, 0x18, 0x20,
            // 0x28, 0x30 and 0x40. Codes between groups, such as 0x07 or 0x0C to 0x0F, and every
            // code above 0x43 have no entry.
            var PresetReg = new Register(Registers, "CDR Preset", 0x200, eProtection.RW);
            new SubRegister(PresetReg, "Preset", 7, 0, eProtection.RW, new() { new(0x00, "10G KR / XAUI / GbE with 156.25 MHz Reference Clock"),
                new(0x01, "10G KR Only with 156.25 MHz Reference Clock"),
                new(0x02, "GbE Only with 125 MHz Reference Clock"),
                new(0x03, "GbE Only with 156.25 MHz Reference Clock"),
                new(0x04, "XAUI Only with 125 MHz Reference Clock"),
                new(0x05, "XAUI Only with 156.25 MHz Reference Clock"),
                new(0x06, "XAUI Only with 62.5 MHz Reference Clock"),
                 new(0x08, "FibreChannel with 125 MHz Reference Clock"),
                new(0x09, "FibreChannel with 106.25 MHz Reference Clock"),
                new(0x0A, "FibreChannel with 62.5 MHz Reference Clock"),
                new(0x0B, "FibreChannel with 212.5 MHz Reference Clock"),
                 new(0x10, "SATA/SAS with 125 MHz Reference Clock (SSC off)"),
                new(0x11, "SATA/SAS with 125 MHz Reference Clock (SSC on)"),
                new(0x12, "SATA/SAS with 150 MHz Reference Clock (SSC off)"),
                new(0x13, "SATA/SAS with 150 MHz Reference Clock (SSC on)"),
                new(0x14, "SATA/SAS with 62.5 MHz Reference Clock (SSC off)"),
                new(0x15, "SATA/SAS with 62.5 MHz Reference Clock (SSC on)"),
                 new(0x18, "InfiniBand with 125 MHz Reference Clock"),
                new(0x19, "InfiniBand with 100.5 MHz Reference Clock"),
                new(0x1A, "InfiniBand with 62.5 MHz Reference Clock"),
                 new(0x20, "PCI-Express with 125 MHz Reference Clock (SSC off)"),
                new(0x21, "PCI-Express with 125 MHz Reference Clock (SSC on)"),
                new(0x22, "PCI-Express with 100 MHz Reference Clock (SSC off)"),
                new(0x23, "PCI-Express with 100 MHz Reference Clock (SSC on)"),
                new(0x24, "PCI-Express with 62.5 MHz Reference Clock (SSC off)"),
                new(0x25, "PCI-Express with 62.5 MHz Reference Clock (SSC on)"),
                 new(0x28, "SONET with 155.52 MHz Reference Clock"),
                new(0x29, "SONET with 77.76 MHz Reference Clock"),
                new(0x2A, "SONET with 311.04 MHz Reference Clock"),
                 new(0x30, "10G FEC with 32x Clock Multiplier"),
                new(0x31, "10G FEC with 64x Clock Multiplier"),
                new(0x32, "10G FEC with 16x Clock Multiplier"),
                new(0x33, "10G FEC with 40x Clock Multiplier"),
                new(0x34, "10G FEC with 50x Clock Multiplier"),
                new(0x35, "10G FEC with 60x Clock Multiplier"),
                new(0x36, "10G FEC with 80x Clock Multiplier"),
                 new(0x40, "7.5 GHz with 125 MHz Reference Clock"),
                new(0x41, "7.5 GHz with 156.25 MHz Reference Clock"),
                new(0x42, "7.5 GHz with 62.5 MHz Reference Clock"),
                new(0x43, "7.5 GHz with 312.5 MHz Reference Clock") });
            // The register at 0x201 is split into a 7-bit raw ratio (bits 6..0, values 0 to 127,
            // no value list) and a one-bit div2 flag at bit 7.
            var PLLDivideRatioReg = new Register(Registers, "CDR: PLL Divide Ratio", 0x201, eProtection.RW);
            new SubRegister(PLLDivideRatioReg, "div ratio", 6, 0, eProtection.RW);
            // Per the value list, 0 means enabled and 1 disabled, which is the reverse of the
            // usual sense for a flag.
            new SubRegister(PLLDivideRatioReg, "div2 enable", 7, 7, eProtection.RW, new() { new(0x00, "Enabled"), new(0x01, "Disabled") });
            // PLL Control leaves bits 0 and 1 without a field. Its two-bit loop-bandwidth field at
            // bits 3..2 lists all four codes, from 0 (lowest) to 3 (highest).
            var PLLControlReg = new Register(Registers, "CDR: PLL Control", 0x202, eProtection.RW);
            new SubRegister(PLLControlReg, "PLL LBW", 3, 2, eProtection.RW, new() { new(0x00, "0 - Lowest"), new(0x01, "1"), new(0x02, "2"), new(0x03, "3 - Highest") });
            new SubRegister(PLLControlReg, "lbw over-ride", 4, 4, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x01, "Disabled") });
            new SubRegister(PLLControlReg, "vco select", 5, 5, eProtection.RW, new() { new(0x00, "Vco low"), new(0x01, "Vco high") });
            new SubRegister(PLLControlReg, "lbw over-ride", 6, 6, eProtection.RW, new() { new(0x00, "Use default value"), new(0x01, "Over-ride") });
            new SubRegister(PLLControlReg, "quad pd", 7, 7, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x01, "Power down") });
            // In every mask bit here, 1 stops the change from raising an interrupt. The LOL, LOR
            // and PLL LOL masks sit at bits 0, 6 and 7, the same bit positions as LOL, LOR and
            // PLL_LOL in CDR Status at 0x248.
            var CDRISR = new Register(Registers, "CDR: Interrupt Mask", 0x203, eProtection.RW);
            new SubRegister(CDRISR, "LOL Mask", 0, 0, eProtection.RW, new() { new(0x00, "LOL change generates interrupt"), new(0x01, "LOL change does not generate interrupt") });
            new SubRegister(CDRISR, "PRBS Mask", 3, 3, eProtection.RW, new() { new(0x00, "PRBS Detector change generates interrupt"), new(0x01, "PRBS Detector change does not generate interrupt") });
            new SubRegister(CDRISR, "LOR Mask", 6, 6, eProtection.RW, new() { new(0x00, "NOREF change generates interrupt"), new(0x01, "NOREF change does not generate interrupt") });
            new SubRegister(CDRISR, "PLL LOL Mask", 7, 7, eProtection.RW, new() { new(0x00, "PLL LOL change generates interrupt"), new(0x01, "PLL LOL change does not generate interrupt") });
            var CRUReg = new Register(Registers, "CDR: CRU Control A", 0x204, eProtection.RW);
            // Leakage roughly doubles with each code: 0.95, 1.91, 3.81 and so on up to 30.5 ppm at
            // code 5. Code 6 is not listed, and code 7 turns leakage off.
            new SubRegister(CRUReg, "leak gain", 2, 0, eProtection.RW, new() { new(0x00, "0.95 ppm Leakage"), new(0x01, "1.91 ppm Leakage"), new(0x02, "3.81 ppm Leakage"), new(0x03, "7.63 ppm Leakage"), new(0x04, "15.3 ppm Leakage"), new(0x05, "30.5 ppm Leakage"), new(0x07, "Disable Leakage") });
            // Each code's de-assert limit equals the previous code's assert limit. For example,
            // code 0x02 asserts at 183 ppm and de-asserts at 122 ppm, which is where code 0x01
            // asserts. Codes 0x0E and 0x0F disable LOL and differ only in the leakage sign.
            new SubRegister(CRUReg, "LOL Limits", 6, 3, eProtection.RW, new() {
                new(0x00, "91 ppm Assert Limit, 61 ppm De-Assert Limit"),
                new(0x01, "122 ppm Assert Limit, 91 ppm De-Assert Limit"),
                new(0x02, "183 ppm Assert Limit, 122 ppm De-Assert Limit"),
                new(0x03, "244 ppm Assert Limit, 183 ppm De-Assert Limit"),
                new(0x04, "366 ppm Assert Limit, 244 ppm De-Assert Limit"),
                new(0x05, "488 ppm Assert Limit, 366 ppm De-Assert Limit"),
                new(0x06, "732 ppm Assert Limit, 488 ppm De-Assert Limit"),
                new(0x07, "1k ppm Assert Limit, 732 ppm De-Assert Limit"),
                new(0x08, "1.5k ppm Assert Limit, 1k ppm De-Assert Limit"),
                new(0x09, "2k ppm Assert Limit, 1.5k ppm De-Assert Limit"),
                new(0x0A, "3k ppm Assert Limit, 2k ppm De-Assert Limit"),
                new(0x0B, "4k ppm Assert Limit, 3k ppm De-Assert Limit"),
                new(0x0C, "6k ppm Assert Limit, 4k ppm De-Assert Limit"),
                new(0x0D, "8k ppm Assert Limit, 6k ppm De-Assert Limit"),
                new(0x0E, "LOL Disabled; Leakage sign set to 1"),
                new(0x0F, "LOL Disabled; Leakage sign set to 0")
            });
            // Bit 7 decides whether the leak gain field at bits 2..0 replaces the default leakage.
            new SubRegister(CRUReg, "leak override", 7, 7, eProtection.RW, new() { new(0x00, "Use default value"), new(0x01, "Override leakage control") });
            var CRUControlBReg = new Register(Registers, "CDR: CRU Control B", 0x205, eProtection.RW);
            // Code 0 uses the default value. Codes 1 to 8 widen the bandwidth from normal up to
            // 12×, codes 9 to 14 narrow it from 0.75× down to 0.125×, and code 15 stops tracking.
            // The codes therefore are not in size order.
            new SubRegister(CRUControlBReg, "lbw", 3, 0, eProtection.RW, new() {
                new(0x00, "0 - Use default value"),
                new(0x01, "1 - Normal"),
                new(0x02, "2 - 1.5X Normal"),
                new(0x03, "3 - 2X Normal"),
                new(0x04, "4 - 3X Normal"),
                new(0x05, "5 - 4X Normal"),
                new(0x06, "6 - 6X Normal"),
                new(0x07, "7 - 8X Normal"),
                new(0x08, "8 - 12X Normal"),
                new(0x09, "9 - 0.75X Normal"),
                new(0x0A, "10 - 0.5X Normal"),
                new(0x0B, "11 - 0.375X Normal"),
                new(0x0C, "12 - 0.25X Normal"),
                new(0x0D, "13 - 0.1875X Normal"),
                new(0x0E, "14 - 0.125X Normal"),
                new(0x0F, "15 - CDR Tracking disabled")
            });
            // Shares the byte with lbw: lbw takes the low nibble and peaking the high nibble. Code
            // 0 uses the default, 1 to 14 go from minimum to maximum peaking, and 15 turns off the
            // second-order loop.
            new SubRegister(CRUControlBReg, "peaking", 7, 4, eProtection.RW, new() {
                new(0x00, "0 - Use default value"),
                new(0x01, "1 - Minimum Peaking"),
                new(0x02, "2"),
                new(0x03, "3"),
                new(0x04, "4"),
                new(0x05, "5"),
                new(0x06, "6"),
                new(0x07, "7"),
                new(0x08, "8"),
                new(0x09, "9"),
                new(0x0A, "10"),
                new(0x0B, "11"),
                new(0x0C, "12"),
                new(0x0D, "13"),
                new(0x0E, "14 - Maximum Peaking"),
                new(0x0F, "15 - Disable second order loop")
            });

            // Bits 0 to 3 each mark one divider as invalid when set to 1, so 0 keeps it available
            // for the ARD search. Bit 4 decides whether those four bits override the default
            // ranges.
            var ARDControlReg = new Register(Registers, "CDR: ARD Control", 0x206, eProtection.RW);
            new SubRegister(ARDControlReg, "Div1_valid", 0, 0, eProtection.RW, new() { new(0x00, "Divide-by-1 is valid for ARD searching"), new(0x01, "Divide-by-1 is invalid for ARD searching") });
            new SubRegister(ARDControlReg, "Div2_valid", 1, 1, eProtection.RW, new() { new(0x00, "Divide-by-2 is valid for ARD searching"), new(0x01, "Divide-by-2 is invalid for ARD searching") });
            new SubRegister(ARDControlReg, "Div4_Valid", 2, 2, eProtection.RW, new() { new(0x00, "Divide-by-4 is valid for ARD searching"), new(0x01, "Divide-by-4 is invalid for ARD searching") });
            new SubRegister(ARDControlReg, "Div8_Valid", 3, 3, eProtection.RW, new() { new(0x00, "Divide-by-8 is valid for ARD searching"), new(0x01, "Divide-by-8 is invalid for ARD searching") });
            new SubRegister(ARDControlReg, "Range over-ride", 4, 4, eProtection.RW, new() { new(0x00, "Use default valid ranges"), new(0x01, "Over-ride valid ranges") });
            new SubRegister(ARDControlReg, "ARD_Disable", 5, 5, eProtection.RW, new() { new(0x00, "ARD Enabled"), new(0x01, "ARD Disabled") });
            // Each code halves the rate range of the one before. For example, code 2 is
            // divide-by-4 with a range of 1.5625 to 3.00 Gbps, half of code 1's 3.125 to 6.00
            // Gbps.
            new SubRegister(ARDControlReg, "Divide Value", 7, 6, eProtection.RW, new() { new(0x00, "Divide-by-1 (6.25 Gbps-11.88 Gbps operation)"), new(0x01, "Divide-by-2 (3.125 Gbps-6.00 Gbps operation)"), new(0x02, "Divide-by-4 (1.5625 Gbps - 3.00 Gbps operation)"), new(0x03, "Divide-by-8 (78.125 Mbps - 1.50 Gbps operation)") });

            // Only bits 4 to 7 of EQ Control get fields. Setting bit 4 resets the CDR registers,
            // per its description.
            var CDREQ = new Register(Registers, "CDR: EQ Control", 0x207, eProtection.RW);
            new SubRegister(CDREQ, "soft reset", 4, 4, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x01, "Reset CDR registers") });
            new SubRegister(CDREQ, "peak_scaling", 5, 5, eProtection.RW, new() { new(0x00, "Constant peaking with prescale"), new(0x01, "Peaking increases with prescale") });
            new SubRegister(CDREQ, "scaling_override", 6, 6, eProtection.RW, new() { new(0x00, "Use default prescale scaling value"), new(0x01, "Override prescale scaling value") });
            new SubRegister(CDREQ, "CH pd", 7, 7, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x01, "Power down") });

            // The register at 0x0218 is named ARD Control 2, and its fields are kept as named
            // here. Codes 0 to 3 of Single Threshold map to 96, 64, 48 and 128, so code 3 is the
            // largest count, not code 0.
            var CDRSquelchCtrlReg = new Register(Registers, "CDR: ARD Control 2", 0x0218, eProtection.RW);
            new SubRegister(CDRSquelchCtrlReg, "pattern", 1, 0, eProtection.RW, new() { new(0x00, "LOLLO asserted if missed_bit_count >= 4"), new(0x01, "LOLLO asserted if missed_bit_count >= 8"), new(0x02, "LOLLO asserted if missed_bit_count >= 16"), new(0x03, "LOLLO asserted if missed_bit_count >= 32") });
            new SubRegister(CDRSquelchCtrlReg, "Single Threshold", 3, 2, eProtection.RW, new() { new(0x00, "LOLHI asserted if single_bit_count <= 96"), new(0x01, "LOLHI asserted if single_bit_count <= 64"), new(0x02, "LOLHI asserted if single_bit_count <= 48"), new(0x03, "LOLHI asserted if single_bit_count <= 128") });
            new SubRegister(CDRSquelchCtrlReg, "ARD_LEN", 5, 4, eProtection.RW, new() { new(0x00, "ARD works over 8192 bit chunks"), new(0x01, "ARD works over 16384 bit chunks"), new(0x02, "ARD works over 32768 bit chunks"), new(0x03, "ARD works over 65536 bit chunks") });
            new SubRegister(CDRSquelchCtrlReg, "LOL_ARD", 6, 6, eProtection.RW, new() { new(0x00, "LOL_ARD is not asserted (single and missed bit counters are satisfied)"), new(0x01, "LOL_ARD is asserted (single or missed bit counter is not satisfied)") });
            // This bit is read-only while the register is RW, so a field can carry stricter
            // protection than its register.
            new SubRegister(CDRSquelchCtrlReg, "LOL_CRU", 7, 7, eProtection.RO, new() { new(0x00, "LOL_CRU is not asserted (CRU frequency is within ppm limits)"), new(0x01, "LOL_CRU is asserted (CRU frequency is beyond ppm limits)") });

            // Holds a 7-bit raw gain value (0 to 127) with no value list. Bit 7 has no field.
            new SubRegister(new Register(Registers, "CDR: Gain Value", 0x0219, eProtection.RW), "gain value", 6, 0, eProtection.RW);

            var CDRPRBSGen = new Register(Registers, "CDR: PRBS Gen", 0x0221, eProtection.RW);
            // All eight codes of the three-bit field are listed: four fixed clock patterns (0 to
            // 3) and four PRBS lengths (4 to 7).
            new SubRegister(CDRPRBSGen, "pattern", 2, 0, eProtection.RW, new() { new(0x00, "1010 clock pattern"), new(0x01, "1100 clock pattern"), new(0x02, "11110000 clock pattern"), new(0x03, "1111111100000000 clock pattern"), new(0x04, "PRBS7"), new(0x05, "PRBS15"), new(0x06, "PRBS23"), new(0x07, "PRBS31") });
            new SubRegister(CDRPRBSGen, "pattern invert", 3, 3, eProtection.RW, new() { new(0x00, "Use normal polarity for output pattern"), new(0x01, "Invert polarity of output pattern") });
            new SubRegister(CDRPRBSGen, "enable", 4, 4, eProtection.RW, new() { new(0x00, "Disable PRBS Generation"), new(0x01, "Enable PRBS Generation") });
            new SubRegister(CDRPRBSGen, "PRBS Mode", 5, 5, eProtection.RW, new() { new(0x00, "PRBS generator runs off extracted clock of Rx"), new(0x01, "PRBS Generator runs off PLL clock") });

            var CDRPRBSDetector = new Register(Registers, "CDR: PRBS Detector Control", 0x222, eProtection.RW);
            // The pattern list at 0x222 repeats the generator's list at 0x221 code for code.
            new SubRegister(CDRPRBSDetector, "pattern", 2, 0, eProtection.RW, new() { new(0x00, "1010 clock pattern"), new(0x01, "1100 clock pattern"), new(0x02, "11110000 clock pattern"), new(0x03, "1111111100000000 clock pattern"), new(0x04, "PRBS7"), new(0x05, "PRBS15"), new(0x06, "PRBS23"), new(0x07, "PRBS31") });
            new SubRegister(CDRPRBSDetector, "pattern invert", 3, 3, eProtection.RW, new() { new(0x00, "Use normal polarity for output pattern"), new(0x01, "Invert polarity of output pattern") });
            new SubRegister(CDRPRBSDetector, "enable", 4, 4, eProtection.RW, new() { new(0x00, "Disable PRBS Generation"), new(0x01, "Enable PRBS Generation") });
            // Each code sets a counting window as a power of two, from 2^8 bits at code 0 to 2^32
            // at code 7. The exponents are 8, 10, 12, 16, 20, 24, 28 and 32.
            new SubRegister(CDRPRBSDetector, "len", 7, 5, eProtection.RW, new() { new(0x00, "Count errors in 2^8 bits"), new(0x01, "Count errors in 2^10 bits"), new(0x02, "Count errors in 2^12 bits"), new(0x03, "Count errors in 2^16 bits"), new(0x04, "Count errors in 2^20 bits"), new(0x05, "Count errors in 2^24 bits"), new(0x06, "Count errors in 2^28 bits"), new(0x07, "Count errors in 2^32 bits") });

            var CDRPRBSStatus = new Register(Registers, "CDR: PRBS Detector Status", 0x223, eProtection.RW);
            new SubRegister(CDRPRBSStatus, "full/start", 0, 0, eProtection.RW, new() { new(0x00, "PRBS Error Counter has not reached limit"), new(0x01, "PRBS Error counter is at limit") });
            new SubRegister(CDRPRBSStatus, "Latch Error", 1, 1, eProtection.RW, new() { new(0x00, "Error free when PRBS detection latched"), new(0x01, "Not Error free when PRBS detection latched") });
            // Codes 0 to 6 add 4 bits per step to the counter length, so code n adds 4n bits; for
            // example, code 3 adds 12. Code 7 switches to an untimed count.
            new SubRegister(CDRPRBSStatus, "Extended Length", 6, 4, eProtection.RW, new() { new(0x00, "No extension to counter length"), new(0x01, "4 bit extension to counter length"), new(0x02, "8 bit extension to counter length"), new(0x03, "12 bit extension to counter length"), new(0x04, "16 bit extension to counter length"), new(0x05, "20 bit extension to counter length"), new(0x06, "24 bit extension to counter length"), new(0x07, "Untimed error count") });
            // Per the descriptions, bit 7 chooses latched detection when an error rate has to be
            // read from the four count registers that follow. Unlatched detection gives only pass
            // or fail.
            new SubRegister(CDRPRBSStatus, "Latch Enable", 7, 7, eProtection.RW, new() { new(0x00, "Use unlatched PRBS detection (gross pass/fail indication only)"), new(0x01, "Use Latched PRBS detection (able to read error rate)") });

            // The four read-only registers at 0x224 to 0x227 each hold one byte of a 32-bit error
            // count, lowest byte first. For example, 0x10 at 0x224 and 0x02 at 0x225, with zeros
            // above, give 0x0210, which is 528.
            new SubRegister(new Register(Registers, "CDR: PRBS Error Count 0", 0x0224, eProtection.RO), "count[7..0]", 7, 0, eProtection.RO);
            new SubRegister(new Register(Registers, "CDR: PRBS Error Count 1", 0x0225, eProtection.RO), "count[15..8]", 7, 0, eProtection.RO);
            new SubRegister(new Register(Registers, "CDR: PRBS Error Count 2", 0x0226, eProtection.RO), "count[23..16]", 7, 0, eProtection.RO);
            new SubRegister(new Register(Registers, "CDR: PRBS Error Count 3", 0x0227, eProtection.RO), "count[31..24]", 7, 0, eProtection.RO);

            // Only bits 0, 6 and 7 are defined. In each, 1 signals the fault condition: not
            // locked, no reference clock, or PLL out of lock.
            var CDRStatusReg = new Register(Registers, "CDR: CDR Status", 0x248, eProtection.RO);
            new SubRegister(CDRStatusReg, "LOL", 0, 0, eProtection.RO, new() { new(0x00, "Channel is locked"), new(0x01, "Channel is not locked") });
            new SubRegister(CDRStatusReg, "LOR", 6, 6, eProtection.RO, new() { new(0x00, "PLL is receiving a reference clock"), new(0x01, "PLL is not receiving a reference clock") });
            new SubRegister(CDRStatusReg, "PLL_LOL", 7, 7, eProtection.RO, new() { new(0x00, "PLL is in lock"), new(0x01, "PLL is out of lock") });

            // Per its descriptions, each bit records whether a condition has changed since the
            // last write to this register, rather than its current state. Fields are at bits 1, 4,
            // 6 and 7.
            var CDRDeltaStatus = new Register(Registers, "CDR: CDR Delta", 0x249, eProtection.RO);
            new SubRegister(CDRDeltaStatus, "LOL Delta", 1, 1, eProtection.RO, new() { new(0x00, "No change in LOL since last write to this register"), new(0x01, "LOL has changed since last write to this register") });
            new SubRegister(CDRDeltaStatus, "PRBS Delta", 4, 4, eProtection.RO, new() { new(0x00, "No change in PRBS since last write to this register"), new(0x01, "PRBS has changed since last write to this register") });
            new SubRegister(CDRDeltaStatus, "LOR Delta", 6, 6, eProtection.RO, new() { new(0x00, "No Change in LOR since last write to this register"), new(0x01, "LOR has changed since last write to this register") });
            new SubRegister(CDRDeltaStatus, "PLL_LOL Delta", 7, 7, eProtection.RO, new() { new(0x00, "No change in PLL_LOL since last write to this register"), new(0x01, "PLL_LOL has changed since last write to this register") });

            // 0x2101 is page 21h, address 01h, the register the strobe_temp bit in tempmon at 0x10
            // loads. The byte is split into two 4-bit fields. All 16 codes of each are listed, so
            // every value read has a description.
            var TempRange = new Register(Registers, "tempmont", 0x2101, eProtection.RO);
            new SubRegister(TempRange, "temp_tr", 3, 0, eProtection.RO, new() {
                new(0x00, "TCASE < -45 °C"),
                new(0x01, "Range TCASE [-45 : -40] °C"),
                new(0x02, "Range TCASE [-40 : -30] °C"),
                new(0x03, "Range TCASE [-30 : -25] °C"),
                new(0x04, "Range TCASE [-25 : -10] °C"),
                new(0x05, "Range TCASE [-10 : 20] °C"),
                new(0x06, "Range TCASE [20 : 35] °C"),
                new(0x07, "Range TCASE [35 : 50] °C"),
                new(0x08, "Range TCASE [50 : 65] °C"),
                new(0x09, "Range TCASE [65 : 80] °C"),
                new(0x0A, "Range TCASE [80 : 95] °C"),
                new(0x0B, "Range TCASE [95 : 110] °C"),
                new(0x0C, "Range TCASE [110 : 115] °C"),
                new(0x0D, "Range TCASE [115 : 125] °C"),
                new(0x0E, "Range TCASE [125 : 130] °C"),
            new(0x0F, "Range TCASE > 130 °C") });
            // The upper nibble is decoded with the same 16-range table as the lower nibble. For
            // example, a byte of 0x97 reads as temp_tl = 9 (65 to 80 °C) and temp_tr = 7 (35 to 50
            // °C).
            new SubRegister(TempRange, "temp_tl", 7, 4, eProtection.RO, new() {
                new(0x00, "TCASE < -45 °C"),
                new(0x01, "Range TCASE [-45 : -40] °C"),
                new(0x02, "Range TCASE [-40 : -30] °C"),
                new(0x03, "Range TCASE [-30 : -25] °C"),
                new(0x04, "Range TCASE [-25 : -10] °C"),
                new(0x05, "Range TCASE [-10 : 20] °C"),
                new(0x06, "Range TCASE [20 : 35] °C"),
                new(0x07, "Range TCASE [35 : 50] °C"),
                new(0x08, "Range TCASE [50 : 65] °C"),
                new(0x09, "Range TCASE [65 : 80] °C"),
                new(0x0A, "Range TCASE [80 : 95] °C"),
                new(0x0B, "Range TCASE [95 : 110] °C"),
                new(0x0C, "Range TCASE [110 : 115] °C"),
                new(0x0D, "Range TCASE [115 : 125] °C"),
                new(0x0E, "Range TCASE [125 : 130] °C"),
                new(0x0F, "Range TCASE > 130 °C") });

            // 0x2102 is the second register loaded by strobe_temp. It has the same nibble layout
            // and tables as tempmont, so the range list appears four times in this method.
            var TempRange2 = new Register(Registers, "tempmonb", 0x2102, eProtection.RO);
            new SubRegister(TempRange2, "temp_br", 3, 0, eProtection.RO, new() {
                new(0x00, "TCASE < -45 °C"),
                new(0x01, "Range TCASE [-45 : -40] °C"),
                new(0x02, "Range TCASE [-40 : -30] °C"),
                new(0x03, "Range TCASE [-30 : -25] °C"),
                new(0x04, "Range TCASE [-25 : -10] °C"),
                new(0x05, "Range TCASE [-10 : 20] °C"),
                new(0x06, "Range TCASE [20 : 35] °C"),
                new(0x07, "Range TCASE [35 : 50] °C"),
                new(0x08, "Range TCASE [50 : 65] °C"),
                new(0x09, "Range TCASE [65 : 80] °C"),
                new(0x0A, "Range TCASE [80 : 95] °C"),
                new(0x0B, "Range TCASE [95 : 110] °C"),
                new(0x0C, "Range TCASE [110 : 115] °C"),
                new(0x0D, "Range TCASE [115 : 125] °C"),
                new(0x0E, "Range TCASE [125 : 130] °C"),
                new(0x0F, "Range TCASE > 130 °C") });
            new SubRegister(TempRange2, "temp_bl", 7, 4, eProtection.RO, new() {
                new(0x00, "TCASE < -45 °C"),
                new(0x01, "Range TCASE [-45 : -40] °C"),
                new(0x02, "Range TCASE [-40 : -30] °C"),
                new(0x03, "Range TCASE [-30 : -25] °C"),
                new(0x04, "Range TCASE [-25 : -10] °C"),
                new(0x05, "Range TCASE [-10 : 20] °C"),
                new(0x06, "Range TCASE [20 : 35] °C"),
                new(0x07, "Range TCASE [35 : 50] °C"),
                new(0x08, "Range TCASE [50 : 65] °C"),
                new(0x09, "Range TCASE [65 : 80] °C"),
                new(0x0A, "Range TCASE [80 : 95] °C"),
                new(0x0B, "Range TCASE [95 : 110] °C"),
                new(0x0C, "Range TCASE [110 : 115] °C"),
                new(0x0D, "Range TCASE [115 : 125] °C"),
                new(0x0E, "Range TCASE [125 : 130] °C"),
                new(0x0F, "Range TCASE > 130 °C") });

            // Seven one-bit fields without value lists, at bits 0 to 6. Bit 7 of fe_debug0 has no
            // field.
            var PadControlReg = new Register(Registers, "fe_debug0", 0x2108, eProtection.RW);
            new SubRegister(PadControlReg, "eq_dcd_gain", 0, 0, eProtection.RW);
            new SubRegister(PadControlReg, "la_dcd_gain", 1, 1, eProtection.RW);
            new SubRegister(PadControlReg, "en_dcd_ana_la", 2, 2, eProtection.RW);
            new SubRegister(PadControlReg, "pd_dcd_dig_la", 3, 3, eProtection.RW);
            new SubRegister(PadControlReg, "en_dcd_ana_eq", 4, 4, eProtection.RW);
            new SubRegister(PadControlReg, "pd_dcd_dig_eq", 5, 5, eProtection.RW);
            new SubRegister(PadControlReg, "los_hysteresis_dis", 6, 6, eProtection.RW);

            // fe_debug1 has a single one-bit field at bit 6 and nothing at the other bits.
            new SubRegister(new Register(Registers, "fe_debug1", 0x2109, eProtection.RW), "pd_hys_oob0", 6, 6, eProtection.RW);

            var AFEDebug = new Register(Registers, "out_debug0", 0x210A, eProtection.RW);
            // By its descriptions, 0 enables the test path and 1 disables it, so this bit works as
            // a power-down control.
            new SubRegister(AFEDebug, "pd_afe_test", 2, 2, eProtection.RW, new() { new(0x00, "enable afe_cdr testability"), new(0x01, "disable afe_cdr testability") });
            new SubRegister(AFEDebug, "test_insel", 3, 3, eProtection.RW, new() { new(0x00, "Select auxiliary high speed test input (testinp/m)"), new(0x01, "Select on-chip prbs generator") });

            // fe_debug2 holds a raw 3-bit value (0 to 7) in bits 2..0 with no value list.
            new SubRegister(new Register(Registers, "fe_debug2", 0x210B, eProtection.RW), "oob_vcm_dac", 2, 0, eProtection.RW);

            // The chsel field is added only inside the three model branches, so any other Model
            // gets no chsel field on this register, only hs_aux_en. The codes do not follow output
            // order: they come in blocks of four. For example, 0x04 to 0x07 select outputs 28 to
            // 31, and 0x0C to 0x0F select outputs 4 to 7.
            var AuxChannelSel = new Register(Registers, "hs_aux_chsel", 0x211F, eProtection.RW);
            if (Model == 21048)
            {
                // Lists every code from 0x00 to 0x2F, one per switch output (48 entries), plus
                // 0x3F to power the auxiliary lane down. Codes 0x30 to 0x3E have no entry. Each
                // description repeats its own code in binary.
                new SubRegister(AuxChannelSel, "chsel", 5, 0, eProtection.RW, new() {
            new(0x00,"000000b: Select switch core output 0"),
            new(0x01,"000001b: Select switch core output 1"),
            new(0x02,"000010b: Select switch core output 2"),
            new(0x03,"000011b: Select switch core output 3"),
            new(0x04,"000100b: Select switch core output 28"),
            new(0x05,"000101b: Select switch core output 29"),
            new(0x06,"000110b: Select switch core output 30"),
            new(0x07,"000111b: Select switch core output 31"),
            new(0x08,"001000b: Select switch core output 24"),
            new(0x09,"001001b: Select switch core output 25"),
            new(0x0A,"001010b: Select switch core output 26"),
            new(0x0B,"001011b: Select switch core output 27"),
            new(0x0C,"001100b: Select switch core output 4"),
            new(0x0D,"001101b: Select switch core output 5"),
            new(0x0E,"001110b: Select switch core output 6"),
            new(0x0F,"001111b: Select switch core output 7"),
            new(0x10,"010000b: Select switch core output 8"),
            new(0x11,"010001b: Select switch core output 9"),
            new(0x12,"010010b: Select switch core output 10"),
            new(0x13,"010011b: Select switch core output 11"),
            new(0x14,"010100b: Select switch core output 36"),
            new(0x15,"010101b: Select switch core output 37"),
            new(0x16,"010110b: Select switch core output 38"),
            new(0x17,"010111b: Select switch core output 39"),
            new(0x18,"011000b: Select switch core output 32"),
            new(0x19,"011001b: Select switch core output 33"),
            new(0x1A,"011010b: Select switch core output 34"),
            new(0x1B,"011011b: Select switch core output 35"),
            new(0x1C,"011100b: Select switch core output 12"),
            new(0x1D,"011101b: Select switch core output 13"),
            new(0x1E,"011110b: Select switch core output 14"),
            new(0x1F,"011111b: Select switch core output 15"),
            new(0x20,"100000b: Select switch core output 16"),
            new(0x21,"100001b: Select switch core output 17"),
            new(0x22,"100010b: Select switch core output 18"),
            new(0x23,"100011b: Select switch core output 19"),
            new(0x24,"100100b: Select switch core output 44"),
            new(0x25,"100101b: Select switch core output 45"),
            new(0x26,"100110b: Select switch core output 46"),
            new(0x27,"100111b: Select switch core output 47"),
            new(0x28,"101000b: Select switch core output 40"),
            new(0x29,"101001b: Select switch core output 41"),
            new(0x2A,"101010b: Select switch core output 42"),
            new(0x2B,"101011b: Select switch core output 43"),
            new(0x2C,"101100b: Select switch core output 20"),
            new(0x2D,"101101b: Select switch core output 21"),
            new(0x2E,"101110b: Select switch core output 22"),
            new(0x2F,"101111b: Select switch core output 23"),
            new(0x3F,"111111b: Power down auxiliary lane") 
      });
            }
            else if (Model == 21036)
            {
                // This list contains only a subset of the 21048 codes, with the same
                // code-to-output mapping for those that remain.
                new SubRegister(AuxChannelSel, "chsel", 5, 0, eProtection.RW, new() {
            new(0x00,"000000b: Select switch core output 0"),
            new(0x01,"000001b: Select switch core output 1"),
            new(0x02,"000010b: Select switch core output 2"),
            new(0x03,"000011b: Select switch core output 3"),
            new(0x04,"000100b: Select switch core output 28"),
            new(0x07,"000111b: Select switch core output 31"),
            new(0x08,"001000b: Select switch core output 24"),
            new(0x0B,"001011b: Select switch core output 27"),
            new(0x0C,"001100b: Select switch core output 4"),
            new(0x0D,"001101b: Select switch core output 5"),
            new(0x0E,"001110b: Select switch core output 6"),
            new(0x0F,"001111b: Select switch core output 7"),
            new(0x10,"010000b: Select switch core output 8"),
            new(0x11,"010001b: Select switch core output 9"),
            new(0x12,"010010b: Select switch core output 10"),
            new(0x13,"010011b: Select switch core output 11"),
            new(0x14,"010100b: Select switch core output 36"),
            new(0x17,"010111b: Select switch core output 39"),
            new(0x18,"011000b: Select switch core output 32"),
            new(0x1B,"011011b: Select switch core output 35"),
            new(0x1C,"011100b: Select switch core output 12"),
            new(0x1D,"011101b: Select switch core output 13"),
            new(0x1E,"011110b: Select switch core output 14"),
            new(0x1F,"011111b: Select switch core output 15"),
            new(0x20,"100000b: Select switch core output 16"),
            new(0x21,"100001b: Select switch core output 17"),
            new(0x22,"100010b: Select switch core output 18"),
            new(0x23,"100011b: Select switch core output 19"),
            new(0x24,"100100b: Select switch core output 44"),
            new(0x27,"100111b: Select switch core output 47"),
            new(0x28,"101000b: Select switch core output 40"),
            new(0x2B,"101011b: Select switch core output 43"),
            new(0x2C,"101100b: Select switch core output 20"),
            new(0x2D,"101101b: Select switch core output 21"),
            new(0x2E,"101110b: Select switch core output 22"),
            new(0x2F,"101111b: Select switch core output 23"),
            new(0x3F,"111111b: Power down auxiliary lane") });
            }
            else if (Model == 21024)
            {
                // Keeps only the code blocks that select outputs 0 to 23. For example, 0x04 to
                // 0x0B are left out because in the 21048 list they select outputs 24 to 31. The
                // result is 24 codes plus 0x3F.
                new SubRegister(AuxChannelSel, "chsel", 5, 0, eProtection.RW, new() {
            new(0x00,"000000b: Select switch core output 0"),
            new(0x01,"000001b: Select switch core output 1"),
            new(0x02,"000010b: Select switch core output 2"),
            new(0x03,"000011b: Select switch core output 3"),
            new(0x0C,"001100b: Select switch core output 4"),
            new(0x0D,"001101b: Select switch core output 5"),
            new(0x0E,"001110b: Select switch core output 6"),
            new(0x0F,"001111b: Select switch core output 7"),
            new(0x10,"010000b: Select switch core output 8"),
            new(0x11,"010001b: Select switch core output 9"),
            new(0x12,"010010b: Select switch core output 10"),
            new(0x13,"010011b: Select switch core output 11"),
            new(0x1C,"011100b: Select switch core output 12"),
            new(0x1D,"011101b: Select switch core output 13"),
            new(0x1E,"011110b: Select switch core output 14"),
            new(0x1F,"011111b: Select switch core output 15"),
            new(0x20,"100000b: Select switch core output 16"),
            new(0x21,"100001b: Select switch core output 17"),
            new(0x22,"100010b: Select switch core output 18"),
            new(0x23,"100011b: Select switch core output 19"),
            new(0x2C,"101100b: Select switch core output 20"),
            new(0x2D,"101101b: Select switch core output 21"),
            new(0x2E,"101110b: Select switch core output 22"),
            new(0x2F,"101111b: Select switch core output 23"),
            new(0x3F,"111111b: Power down auxiliary lane") 
      });
            }
            // Added after the model branches, so every Model gets this two-bit raw field at bits
            // 7..6. It has no value list.
            new SubRegister(AuxChannelSel, "hs_aux_en", 7, 6, eProtection.RW);

            // Fields sit at bit 0, bits 2..1 and bits 5..3. Bits 2..1 reuse the three
            // squelch-level descriptions from the squelch register at 0x05 and also leave code 0
            // undescribed.
            var SquelchReg3 = new Register(Registers, "hs_aux_squelch", 0x2180, eProtection.RW);
            new SubRegister(SquelchReg3, "cht_dis", 0, 0, eProtection.RW, new() { new(0x00, "Enable the high speed auxiliary lane equalizer"), new(0x01, "Disable the high speed auxiliary lane equalizer") });
            new SubRegister(SquelchReg3, "cht_sq_level", 2, 1, eProtection.RW, new() { new(0x01, "Output H on squelch (recommended for DC coupled cases)"), new(0x02, "Output L on squelch (recommended for DC coupled cases)"), new(0x03, "Output EI level (common mode) on squelch (recommended for AC coupled cases)") });
            // A three-bit field with all eight codes listed. Code 3 is marked as normal operation,
            // and 0 and 7 are the minimum and maximum detection thresholds.
            new SubRegister(SquelchReg3, "cht_oob_vcm_dac", 5, 3, eProtection.RW, new() {
                new(0x00, "0 - Minimum OOB threshold detection"),
                new(0x01, "1"),
                new(0x02, "2"),
                new(0x03, "3 - Normal operation"),
                new(0x04, "4"),
                new(0x05, "5"),
                new(0x06, "6"),
                new(0x07, "7 - Maximum OOB threshold detection") });

            // Only bits 3 and 6 get fields. Unlike the two-bit global fields in ei config at 0x06,
            // each here is a single on/off bit.
            var AuxEI = new Register(Registers, "hs_aux_ei", 0x2181, eProtection.RW);
            new SubRegister(AuxEI, "ebi_fe", 3, 3, eProtection.RW, new() { new(0x00, "EI detection on front end"), new(0x01, "EI detection on back end") });
            new SubRegister(AuxEI, "ebi_en", 6, 6, eProtection.RW, new() { new(0x00, "Disable electrical bus idle state pass through"), new(0x01, "Enable electrical bus idle state pass through") });

            var AuxLOS = new Register(Registers, "hs_aux_los", 0x2182, eProtection.RW);
            // Same bit position and value list as LOS delay in losconfig at 0x08, applied to the
            // auxiliary lane.
            new SubRegister(AuxLOS, "LOS delay", 1, 1, eProtection.RW, new() { new(0x00, "Declare LOS after approx 5 μs of no data"), new(0x01, "Declare LOS after approx 1 μs of no data") });
            new SubRegister(AuxLOS, "LOS threshold", 5, 3, eProtection.RW, new() {
                new(0x00, "0 - Minimum threshold detection level"),
                new(0x01, "1"),
                new(0x02, "2"),
                new(0x03, "3"),
                new(0x04, "4"),
                new(0x05, "5"),
                new(0x06, "6"),
                new(0x07, "7"),
                new(0x08, "8"),
                new(0x09, "9"),
                new(0x0A, "10"),
                new(0x0B, "11"),
                new(0x0C, "12"),
                new(0x0D, "13"),
                new(0x0E, "14 - Maximum threshold detection level"),
                new(0x0F, "15 Power down the LOS detection circuit") });
            // A single enable bit at bit 6, where losconfig uses a two-bit global field at bits
            // 7..6.
            new SubRegister(AuxLOS, "LOS enable", 6, 6, eProtection.RW, new() { new(0x00, "Disables LOS detection"), new(0x01, "Enables LOS detection") });

            var AuxSetRxOut = new Register(Registers, "hs_aux_term", 0x2183, eProtection.RW);
            // Same bits 5..4 and code order as gbl_inbuf in gbinbuf at 0x09, but the descriptions
            // omit the 100 Ω figure.
            new SubRegister(AuxSetRxOut, "cht_gbl_inbuf", 5, 4, eProtection.RW, new() { new(0x00, "Power down and high-Z termination"), new(0x01, "Power down with source termination"), new(0x02, "Enable input with High-Z input source termination"), new(0x03, "Enable input with source termination") });
            var AuxEQReg = new Register(Registers, "hs_aux_eq", 0x2184, eProtection.RW);
            // A five-bit field (bits 4..0, values 0 to 31) with all 32 codes listed. The list is
            // identical to the one for inputeq at 0x0A.
            new SubRegister(AuxEQReg, "cht_eq_level", 4, 0, eProtection.RW, new() {
                new(0x00, "Minimum equalization level (~3 dB)"),
                new(0x01, "Equalization level ~4 dB"),
                new(0x02, "Equalization level ~5 dB"),
                new(0x03, "Equalization level ~6 dB"),
                new(0x04, "Equalization level ~7 dB"),
                new(0x05, "Equalization level ~8 dB"),
                new(0x06, "Equalization level ~9 dB"),
                new(0x07, "Equalization level ~10 dB"),
                new(0x08, "Equalization level ~11 dB"),
                new(0x09, "Equalization level ~12 dB"),
                new(0x0A, "Equalization level ~13 dB"),
                new(0x0B, "Equalization level ~15 dB"),
                new(0x0C, "Equalization level ~17 dB"),
                new(0x0D, "Equalization level ~17.5 dB"),
                new(0x0E, "Equalization level ~18 dB"),
                new(0x0F, "Equalization level ~18.5 dB"),
                new(0x10, "Equalization level ~19 dB"),
                new(0x11, "Equalization level ~19.5 dB"),
                new(0x12, "Equalization level ~20 dB"),
                new(0x13, "Equalization level ~21 dB"),
                new(0x14, "Equalization level ~22 dB"),
                new(0x15, "Equalization level ~22.3 dB"),
                new(0x16, "Equalization level ~22.7 dB"),
                new(0x17, "Equalization level ~23 dB"),
                new(0x18, "Equalization level ~23.3 dB"),
                new(0x19, "Equalization level ~23.5 dB"),
                new(0x1A, "Equalization level ~23.7 dB"),
                new(0x1B, "Equalization level ~24 dB"),
                new(0x1C, "Equalization level ~24.7 dB"),
                new(0x1D, "Equalization level ~25.5 dB"),
                new(0x1E, "Equalization level ~26.3 dB"),
                new(0x1F, "Maximum equalization level (~27 dB)") });

            // Uses the same bit positions and value lists as outputbuf at 0x0B for bit 0, bits
            // 2..1 and bits 6..4. Bit 7 here enables the auxiliary output instead of choosing a
            // global setting. In the de-emphasis list, code 6 reads about 9.5 dB, while outputbuf
            // lists about 9 dB.
            var AuxOutputReg = new Register(Registers, "hs_aux_driver", 0x2191, eProtection.RW);
            new SubRegister(AuxOutputReg, "OutDE_freq", 0, 0, eProtection.RW, new() { new(0x00, "Nominal boosting time constant"), new(0x01, "2x higher boosting time constant") });
            new SubRegister(AuxOutputReg, "out_lvl", 2, 1, eProtection.RW, new() { new(0x00, "Power down"), new(0x01, "600 mVPPD Swing"), new(0x02, "800 mVPPD Swing"), new(0x03, "1200 mVPPD Swing") });
            new SubRegister(AuxOutputReg, "outde_lvl", 6, 4, eProtection.RW, new() { new(0x00, "Output de-emphasis disabled"), new(0x01, "Lowest de-emphasis setting (~1.5 dB)"), new(0x02, "De-emphasis setting ~3 dB"), new(0x03, "De-emphasis setting ~4.5 dB"), new(0x04, "De-emphasis setting ~6 dB"), new(0x05, "De-emphasis setting ~7.5 dB"), new(0x06, "De-emphasis setting ~9.5 dB"), new(0x07, "Highest de-emphasis setting ~10.5 dB") });
            new SubRegister(AuxOutputReg, "testout_en", 7, 7, eProtection.RW, new() { new(0x00, "Auxiliary Output Disabled"), new(0x01, "Auxiliary Output Enabled") });

            var Test1 = new Register(Registers, "dvddo_drv", 0x21A0, eProtection.RW);
            // Code 0 selects automatic detection, 1 forces standard drive and 2 forces high drive.
            // Code 3 has no entry. The entries are given as 0, 2, 1, not in numeric order.
            new SubRegister(Test1, "force_high_low", 1, 0, eProtection.RW, new() { new(0x00, "Automatic DVDDO detection enabled"), new(0x02, "Force high output drive"), new(0x01, "Force standard output drive") });
            new SubRegister(Test1, "drv_mon", 3, 3, eProtection.RW, new() { new(0x00, "Normal operation"), new(0x01, "Monitor output drive select at pin.xALARM") });

            // 0x2200 is page 22h, address 00h. Only bit 7 of this register gets a field, which
            // powers the PRBS generator and checker up or down.
            var AuxInputSettingReg = new Register(Registers, "Aux Input channel config_reg1", 0x2200, eProtection.RW);
            new SubRegister(AuxInputSettingReg, "en_gen_check", 7, 7, eProtection.RW, new() { new(0x00, "Power down the prbs generator and checker"), new(0x01, "Enable the prbs generator and checker") });
        }
    }
}
