/*
 * Builds the register map for a debug register view from one model number. One static method
 * creates Register objects on the collection it is given and attaches SubRegister bit fields to
 * each. It discards every constructor result except the parents it still needs, so each
 * constructor must link itself to the collection or register passed in. Chip ID, Die Revision and
 * GenConfig are created for any model. Later blocks are chosen by separate if-tests on 23145,
 * 23428 and 23554, and some blocks are shared by two models.
 */
namespace FenroRa
{
	static partial class MacomDebug
	{
		/// <summary>
		/// Registers is only added to here, never cleared or replaced, so start with an empty
		/// collection to get exactly one model's map. A model other than the three recognised
		/// numbers gets only registers 0, 1 and 2, and GenConfig has no fields. Register
		/// constructors take the collection, a name, a register number and an access level.
		/// SubRegister constructors take the parent register, a name, then either a high and low
		/// bit (inclusive) or a single bit with a display hint.
		/// </summary>
		public static void FillInRegisters(System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register> Registers, int Model)
		{
			// High bit 7 and low bit 0 make one field covering the whole byte, raw values 0 to
			// 255. These first two registers are built before any model test, so they exist for
			// every model.
			new DebugRegistersView.SubRegister(new DebugRegistersView.Register(Registers, "Chip ID", 0, DebugRegistersView.eProtection.RO), "Chip_ID", 7, 0, DebugRegistersView.eProtection.RO);
			new DebugRegistersView.SubRegister(new DebugRegistersView.Register(Registers, "Die Revision", 1, DebugRegistersView.eProtection.RO), "Chip_Rev", 7, 0, DebugRegistersView.eProtection.RO);
			// GenConfig is kept in regGen because each model branch below attaches a different bit
			// layout to this same register 2.
			var regGen = new DebugRegistersView.Register(Registers, "GenConfig", 2, DebugRegistersView.eProtection.RO);
			// The branches share register 2 but lay it out differently. For example, sleep_mode is
			// bit 1 on 23145 and 23554, while 23428 uses bits 2 to 1 for a two-bit Sleep_Mode.
			if (Model == 23145)
			{
				// In every register that gets fields here, the fields together cover bits 7 to 0
				// exactly once. This branch has 4 + 1 + 1 + 1 + 1 = 8 bits. Keep that total when
				// adding, widening or moving a field.
				new DebugRegistersView.SubRegister(regGen, "Reserved 0", 7, 4, DebugRegistersView.eProtection.RO);
				// The overload with one bit number and the Boolean hint declares a one-bit field.
				// One-bit fields that need text labels instead pass the same bit as both high and
				// low, as launch_ctrl does with 4, 4.
				new DebugRegistersView.SubRegister(regGen, "bypass", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "reck_bypass", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "sleep_mode", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "power_dwn", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			}
			else if (Model == 23428)
			{
				// LOS at bit 7 is read-only, while the other fields in this register are writable,
				// so access is set per field and not only per register.
				new DebugRegistersView.SubRegister(regGen, "LOS", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "LOS_Alarm", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "Reserved 0", 5, 3, DebugRegistersView.eProtection.RO);
				// Bits 2 to 1 are two bits, so the list has 2^2 = 4 labels keyed 0 to 3. A
				// GenConfig byte of 0x04 has bit 2 set and bit 1 clear, giving raw 2 and the
				// 'force power down' label.
				new DebugRegistersView.SubRegister(regGen, "Sleep_Mode", 2, 1, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "never power down"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "power down on LOS"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "force power down"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "reserved, do not use"),
				});
				new DebugRegistersView.SubRegister(regGen, "Reset", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			}
			else if (Model == 23554)
			{
				// The reserved field is only three bits wide here (7 to 5) because launch_ctrl
				// takes bit 4. The other four fields sit at the same bits as in the 23145 branch.
				new DebugRegistersView.SubRegister(regGen, "Reserved 0", 7, 5, DebugRegistersView.eProtection.RO);
				// Wherever a label list is given in this method, it has one entry per possible raw
				// value: a one-bit field has 2, a two-bit field 4 and a three-bit field 8.
				new DebugRegistersView.SubRegister(regGen, "launch_ctrl", 4, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "800mV"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "400mV"),
				});
				new DebugRegistersView.SubRegister(regGen, "bypass", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "rck_bypass", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "sleep_mode", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGen, "power_dwn", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			}
			// Registers 3 to 6 have the same layout for 23145 and 23554. The Output1 pair repeats
			// the Output0 pair with a 1 suffix on every field name, so a label change on one
			// output must be copied to the other.
			if (Model == 23145 || Model == 23554)
			{
				// Output0 is split 1 + 3 + 2 + 2 bits: pol_flip0, de_emphasis0, offset_voltage0
				// and output_swing0.
				var regOut0 = new DebugRegistersView.Register(Registers, "Output0", 3, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regOut0, "pol_flip0", 7, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Bits 6 to 4 are three bits, so eight labels keyed 0 to 7 cover every value. A
				// raw 5 here reads as '6dB de-emphasis'.
				new DebugRegistersView.SubRegister(regOut0, "de_emphasis0", 6, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "De-emphasis disabled"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "2dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "3dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "4dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "5dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "6dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "7dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "7dB de-emphasis"),
				});
				// A raw value of 3 in bits 3 to 2 is 0x0C in the register byte when the other
				// fields are 0. It maps to the 1.2V common-mode label.
				new DebugRegistersView.SubRegister(regOut0, "offset_voltage0", 3, 2, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Auto mode for low common mode DC impedance"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "0.8V output common mode"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "1V output common mode"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "1.2V output common mode"),
				});
				// Raw 0 in bits 1 to 0 is labelled as powering the driver down. An Output0 byte of
				// 0 therefore decodes to the first label of every field in this register.
				new DebugRegistersView.SubRegister(regOut0, "output_swing0", 1, 0, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Power down driver"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "400mV differential peak to peak swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "600mV differential peak to peak swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "800mV differential peak to peak swing"),
				});
				// The upper six bits form one reserved read-only field. clock_out0 is given as 1,
				// 1 so a one-bit field can still carry its two labels.
				var regOutMux0 = new DebugRegistersView.Register(Registers, "Output0 Mux", 4, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regOutMux0, "Reserved 0", 7, 2, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regOutMux0, "clock_out0", 1, 1, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Recovered Data"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Recovered clock"),
				});
				new DebugRegistersView.SubRegister(regOutMux0, "mute0", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Output1 at register 5 mirrors Output0 field for field. Only the names change.
				var regOut1 = new DebugRegistersView.Register(Registers, "Output1", 5, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regOut1, "pol_flip1", 7, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regOut1, "de_emphasis1", 6, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "De-emphasis disabled"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "2dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "3dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "4dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "5dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "6dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "7dB de-emphasis"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "7dB de-emphasis"),
				});
				new DebugRegistersView.SubRegister(regOut1, "offset_voltage1", 3, 2, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Auto mode for low common mode DC impedance"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "0.8V output common mode"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "1V output common mode"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "1.2V output common mode"),
				});
				new DebugRegistersView.SubRegister(regOut1, "output_swing1", 1, 0, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Power down driver"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "400mV differential peak to peak swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "600mV differential peak to peak swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "800mV differential peak to peak swing"),
				});
				// Output1 Mux at register 6 mirrors Output0 Mux: reserved bits 7 to 2, clock_out1
				// at bit 1 and mute1 at bit 0.
				var regOutMux1 = new DebugRegistersView.Register(Registers, "Output1 Mux", 6, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regOutMux1, "Reserved 0", 7, 2, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regOutMux1, "clock_out1", 1, 1, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Recovered Data"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Recovered clock"),
				});
				new DebugRegistersView.SubRegister(regOutMux1, "mute1", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			}
			// Register 7 exists only for model 23554. For 23145 the numbering jumps from 6 to 8,
			// and 23428 gets none of registers 3 to 15.
			if (Model == 23554)
			{
				var regMuteRef = new DebugRegistersView.Register(Registers, "Muteref", 7, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regMuteRef, "Reserved 0", 7, 6, DebugRegistersView.eProtection.RO);
				// digital_muteref spans bits 5 to 1, a five-bit number from 0 to 31. It has no
				// label list and no hint.
				new DebugRegistersView.SubRegister(regMuteRef, "digital_muteref", 5, 1, DebugRegistersView.eProtection.RW);
				// mute_mode at bit 0 chooses between the two MuteRef sources named in its labels.
				new DebugRegistersView.SubRegister(regMuteRef, "mute_mode", 0, 0, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Analog MuteRef with external pin voltage"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Digital MuteRef"),
				});
			}
			// This shared block is tested separately from the one that created registers 3 to 6.
			// As a result, register 7 for 23554 is created between them, and creation order runs 3
			// through 11 without a gap.
			if (Model == 23145 || Model == 23554)
			{
				var regReck = new DebugRegistersView.Register(Registers, "Reclocker", 8, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regReck, "Reserved 0", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// force_rate uses the same eight labels as Rate_stat in the Status register, so
				// edit both tables together to keep them matching.
				new DebugRegistersView.SubRegister(regReck, "force_rate", 6, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "MADI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "SD-SDI/ASI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "HD-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "3G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "6G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "12G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "Reserved"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "Reserved"),
				});
				// ARD_EN takes bit 3 between force_rate (6 to 4) and bandwidth (2 to 0), which
				// completes the byte with reserved bit 7.
				new DebugRegistersView.SubRegister(regReck, "ARD_EN", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Raw 0 is labelled reserved and 1 to 7 map to 1 to 7 MHz, so the label text for a
				// valid raw value n is n MHz.
				new DebugRegistersView.SubRegister(regReck, "bandwidth", 2, 0, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Reserved, do not use"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "1MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "2MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "3MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "4MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "5MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "6MHz for 3G data rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "7MHz for 3G data rate"),
				});
				// Registers 9 to 11 carry wide numeric fields with no labels. Minimum Eye Opening
				// is six bits (0 to 63).
				var regJit = new DebugRegistersView.Register(Registers, "Jit Det", 9, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJit, "Reserved 0", 7, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Bits 6 to 1 are six bits, so raw values run from 0 to 63, and the field value is
				// the register byte shifted right by one and masked to six bits.
				new DebugRegistersView.SubRegister(regJit, "Minimum Eye Opening", 6, 1, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJit, "Det En", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// The refresh time field spans bits 5 to 0, six bits from 0 to 63, above a two-bit
				// reserved field.
				var regJitAcq = new DebugRegistersView.Register(Registers, "Jit Det Acq", 10, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJitAcq, "Reserved 0", 7, 6, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJitAcq, "Jitter Detector Refresh Time", 5, 0, DebugRegistersView.eProtection.RW);
				// The eye opening field spans bits 4 to 0, five bits from 0 to 31, so its reserved
				// field is three bits wide.
				var regJitEye = new DebugRegistersView.Register(Registers, "Jit Det Eye", 11, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJitEye, "Reserved 0", 7, 5, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regJitEye, "Jitter Detector Eye Opening", 4, 0, DebugRegistersView.eProtection.RW);
			}
			// Registers 12 and 13 mean different things per model: equaliser settings on 23145 and
			// a read-only cable-length pair on 23554. Model 23428 has neither.
			if (Model == 23145)
			{
				var regEQ = new DebugRegistersView.Register(Registers, "Broadband EQ", 12, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regEQ, "Reserved 0", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regEQ, "DCD correction loop", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Bit 5 is a flag, and bits 4 to 0 give a five-bit broadband_EQ from 0 to 31. The
				// bracketed text is part of the name string.
				new DebugRegistersView.SubRegister(regEQ, "broad_ad (use broadband_EQ)", 5, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regEQ, "broadband_EQ", 4, 0, DebugRegistersView.eProtection.RW);
				// Boost EQ has a one-bit flag at bit 6 and a six-bit boost_EQ value (0 to 63) in
				// bits 5 to 0.
				var regEQBoost = new DebugRegistersView.Register(Registers, "Boost EQ", 13, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regEQBoost, "Reserved 0", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regEQBoost, "boost_ad (use boost_EQ)", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regEQBoost, "boost_EQ", 5, 0, DebugRegistersView.eProtection.RW);
			}
			else if (Model == 23554)
			{
				// Register 12 holds only one meaningful bit, at bit 0, named as bit 8 of the
				// indication. Register 13 below holds the part named bits 7 to 0. Nothing in this
				// method joins the two into one number.
				var regCable1 = new DebugRegistersView.Register(Registers, "CableLen1", 12, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regCable1, "Reserved 0", 7, 1, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regCable1, "cable_length_ind_bit8", 0, 0, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(new DebugRegistersView.Register(Registers, "CableLen0", 13, DebugRegistersView.eProtection.RO), "cable_length_ind_bit[7:0]", 7, 0, DebugRegistersView.eProtection.RO);
			}
			// Registers 14 to 17 are shared by 23145 and 23554. Only bit 5 of Status and bit 2 of
			// Alarm Mask and Alarm differ, and nested model tests handle that. Model 23145 gets a
			// reserved one-bit field there so every bit stays covered.
			if (Model == 23145 || Model == 23554)
			{
				// Status and all of its fields are read-only.
				var regStatus = new DebugRegistersView.Register(Registers, "Status", 14, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regStatus, "Reserved", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Eye_stat is bit 6, given as 6, 6 to carry labels. Raw 1 reads as 'Eye closed'.
				new DebugRegistersView.SubRegister(regStatus, "Eye_stat", 6, 6, DebugRegistersView.eProtection.RO, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Eye open"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Eye closed"),
				});
				// Only two models reach this point, so the else branch here means model 23554.
				if (Model == 23145)
				{
					new DebugRegistersView.SubRegister(regStatus, "Reserved", 5, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				}
				else
				{
					new DebugRegistersView.SubRegister(regStatus, "Mute_stat", 5, 5, DebugRegistersView.eProtection.RO, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
					{
						new System.Collections.Generic.KeyValuePair<uint, string>(0, "Cable length within limits"),
						new System.Collections.Generic.KeyValuePair<uint, string>(1, "Cable length limit exceeded"),
					});
				}
				// LOL_stat at bit 4 reads 0 as locked and 1 as unlocked.
				new DebugRegistersView.SubRegister(regStatus, "LOL_stat", 4, 4, DebugRegistersView.eProtection.RO, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Reclocked locked"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Reclocker unlocked"),
				});
				// For a Status byte of 0x0A, bits 3 to 1 are binary 101 = 5, which gives the
				// 12G-SDI label. Bit 4 is clear (locked) and bit 0 is clear ('Input signal
				// detected').
				new DebugRegistersView.SubRegister(regStatus, "Rate_stat", 3, 1, DebugRegistersView.eProtection.RO, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "MADI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "SD-SDI/ASI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "HD-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "3G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "6G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "12G-SDI"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "Reserved"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "Reserved"),
				});
				new DebugRegistersView.SubRegister(regStatus, "LOS_stat", 0, 0, DebugRegistersView.eProtection.RO, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Input signal detected"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "No input signal detected"),
				});
				// Alarm Mask and Alarm both put Eye, Mute or reserved, LOL and LOS at bits 3, 2, 1
				// and 0. These bits correspond to the Status flags at bits 6, 5, 4 and 0.
				var regAlarmMask = new DebugRegistersView.Register(Registers, "Alarm Mask", 15, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regAlarmMask, "Reserved", 7, 4, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regAlarmMask, "Eye_mask", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// As in Status, 23145 fills bit 2 with a reserved placeholder and 23554 gets the
				// Mute field, so both layouts still cover eight bits.
				if (Model == 23145)
				{
					new DebugRegistersView.SubRegister(regAlarmMask, "Reserved", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				}
				else
				{
					new DebugRegistersView.SubRegister(regAlarmMask, "Mute_mask", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				}
				new DebugRegistersView.SubRegister(regAlarmMask, "LOL_mask", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regAlarmMask, "LOS_mask", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Alarm is register 16 for these two models. Model 23428 uses number 16 for Input
				// Control instead, and the two never meet because the model tests are exclusive.
				var regAlarm = new DebugRegistersView.Register(Registers, "Alarm", 16, DebugRegistersView.eProtection.RW);
				// xAlarm function takes the top bit, given as 7, 7, with two labels. The three
				// bits below it are reserved.
				new DebugRegistersView.SubRegister(regAlarm, "xAlarm function", 7, 7, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "Interrupt mode"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "Status mode"),
				});
				new DebugRegistersView.SubRegister(regAlarm, "Reserved 0", 6, 4, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regAlarm, "Eye_alarm", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Same model split as in Alarm Mask: a reserved bit 2 for 23145 and Mute_alarm for
				// 23554.
				if (Model == 23145)
				{
					new DebugRegistersView.SubRegister(regAlarm, "Reserved", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				}
				else
				{
					new DebugRegistersView.SubRegister(regAlarm, "Mute_alarm", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				}
				new DebugRegistersView.SubRegister(regAlarm, "LOL_alarm", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regAlarm, "LOS_alarm", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Reset uses only bits 1 and 0, as two separate one-bit fields. Bits 7 to 2 are
				// one six-bit reserved field.
				var regReset = new DebugRegistersView.Register(Registers, "Reset", 17, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regReset, "Reserved 0", 7, 2, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regReset, "Acq Reset", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regReset, "Master Reset", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			}
			// Model 23428 gets a sparse map. After registers 0 to 2 it uses 16, 32, 33, 34 and 49,
			// and no other model creates 32 or above.
			if (Model == 23428)
			{
				// Input Control keeps bits 7 to 4 reserved and read-only, with DC_Off at bit 3 and
				// Input_EQ in bits 2 to 0.
				var regInputControl = new DebugRegistersView.Register(Registers, "Input Control", 16, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regInputControl, "Reserved", 7, 4, DebugRegistersView.eProtection.RO);
				new DebugRegistersView.SubRegister(regInputControl, "DC_Off", 3, 3, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "DC offset correction loop disabled"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "DC offset correction loop enabled"),
				});
				// Three bits give eight labels. A raw 4 reads as the ~4.5dB setting and raw 0 as
				// no EQ.
				new DebugRegistersView.SubRegister(regInputControl, "Input_EQ", 2, 0, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "No input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "~1dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(2, "~2.1dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(3, "~3.3dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(4, "~4.5dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(5, "~5.7dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(6, "~6.9dB if input EQ"),
					new System.Collections.Generic.KeyValuePair<uint, string>(7, "~8dB if input EQ"),
				});
				// Driver1 and Driver2 (registers 32 and 33) share a layout, differing only in
				// their 1 and 2 suffixes. Drv1_Swing_Adj in bits 7 to 4 is a four-bit number from
				// 0 to 15 with no labels. The fields are not declared in descending bit order,
				// because the reserved bit 2 comes before Swing1 at bit 3.
				var regDriver1 = new DebugRegistersView.Register(Registers, "Driver1", 32, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regDriver1, "Drv1_Swing_Adj", 7, 4, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regDriver1, "Reserved", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Swing1 at bit 3 reads raw 0 as 800mVpp and raw 1 as 400mVpp.
				new DebugRegistersView.SubRegister(regDriver1, "Swing1", 3, 3, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "800mVpp output swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "400mVpp output swing"),
				});
				new DebugRegistersView.SubRegister(regDriver1, "Pol_Flip1", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regDriver1, "Mute1", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Driver2 repeats Driver1's fields and bit positions exactly, so keep the two in
				// step when changing either.
				var regDriver2 = new DebugRegistersView.Register(Registers, "Driver2", 33, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regDriver2, "Drv2_Swing_Adj", 7, 4, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regDriver2, "Reserved", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regDriver2, "Swing2", 3, 3, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "800mVpp output swing"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "400mVpp output swing"),
				});
				new DebugRegistersView.SubRegister(regDriver2, "Pol_Flip2", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regDriver2, "Mute2", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Glb_Driver has two separate fields both named 'Reserved 0', at bit 6 and at bits
				// 3 to 0. Field names within a register are not unique, so a name cannot serve as
				// a key.
				var regGlbDriver = new DebugRegistersView.Register(Registers, "Glb_Driver", 34, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regGlbDriver, "En_MADI", 7, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				new DebugRegistersView.SubRegister(regGlbDriver, "Reserved 0", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
				// Slew_Ctrl's labels say that raw 1 makes the Slew_Sel bit below it select the
				// slew rate, while raw 0 defers to a hardware pin.
				new DebugRegistersView.SubRegister(regGlbDriver, "Slew_Ctrl", 5, 5, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "use SD/!HD hardware pin"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "use Slew_Sel"),
				});
				// Slew_Sel at bit 4 reads raw 0 as the HD slew rate and raw 1 as SD.
				new DebugRegistersView.SubRegister(regGlbDriver, "Slew_Sel", 4, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "HD slew rate"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "SD slew rate"),
				});
				new DebugRegistersView.SubRegister(regGlbDriver, "Reserved 0", 3, 0, DebugRegistersView.eProtection.RW);
				// LOS Control is register 49, the highest number created in this method.
				var regLOSControl = new DebugRegistersView.Register(Registers, "LOS Control", 49, DebugRegistersView.eProtection.RW);
				new DebugRegistersView.SubRegister(regLOSControl, "Reserved 0", 7, 5, DebugRegistersView.eProtection.RO);
				// hysteresis is a one-bit choice between two levels given as 4, 4 to carry its
				// labels. The three bits above it are reserved and read-only.
				new DebugRegistersView.SubRegister(regLOSControl, "hysteresis", 4, 4, DebugRegistersView.eProtection.RW, new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, string>>()
				{
					new System.Collections.Generic.KeyValuePair<uint, string>(0, "LOS hysteresis set to 1.5dB"),
					new System.Collections.Generic.KeyValuePair<uint, string>(1, "LOS hysteresis set to 2.5dB"),
				});
				// LOS Threshold spans bits 3 to 0, a four-bit number from 0 to 15 with no labels.
				// It is the last field declared for any model.
				new DebugRegistersView.SubRegister(regLOSControl, "LOS Threshold", 3, 0, DebugRegistersView.eProtection.RW);
			}
		}
	}
}
