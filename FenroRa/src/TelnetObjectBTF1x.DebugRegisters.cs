/*
 * Builds and maintains two identical debug views of a fan controller's register map, one called
 * main and one called aux, and feeds values into them. FillMAX6620Registers lays out the registers
 * and their bit fields, and the two Spawn methods each create a fresh collection, fill it and
 * announce it. ValueDeserializer_FanDiag and ValueDeserializerDebugRegister take incoming
 * name/value pairs and write each value into the register whose RealIndex matches the number in
 * the name. FanDiag and FanDiagReg go the other way: each starts its own thread that builds a
 * write object and runs it directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FenroRa
{
	public partial class TelnetObjectBTF1x : TelnetObject, IMIBII, INetworkConfig, IMatrixAvailable, IDiagnostics, ISubscription, IFirmwareStatus, System.ComponentModel.INotifyPropertyChanged, FirmwareUpload.IFirmwareUpload, IAuthDB, ILogo, ISFP, IFirmwareVersion, IFactoryReset, AA_MADI.IAPI1_Cards, TelnetObject.ISaveFileData, TallyEditor.IGPIOs, CaldaDor.IInputPorts, CaldaDor.IOutputPorts, ISTM32
	{
		/// <summary>
		/// Describes one register map in the collection it is given. Each Register receives the
		/// collection as its first constructor argument, and each SubRegister receives its parent
		/// Register. The method never adds anything to the collection itself and never keeps the
		/// SubRegister objects, so those constructor arguments are the only links created here. The
		/// method is called once per collection, from SpawnFanMainRegisters and from
		/// SpawnFanAuxRegisters. It therefore sets the layout for both the main and the aux views,
		/// and any change here applies to both.
		/// </summary>
		private void FillMAX6620Registers(System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register> Registers)
		{
			// The first ten registers are numbered 0 through 9, one number each. Their bit fields
			// below all lie within bits 7..0.
			DebugRegistersView.Register ConfigRegister = new DebugRegistersView.Register(Registers, "Global Configuration Register", 0, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register FaultRegister = new DebugRegistersView.Register(Registers, "Fan Fault Register", 1, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan1ConfigRegister = new DebugRegistersView.Register(Registers, "Fan1 Configuration Register", 2, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan2ConfigRegister = new DebugRegistersView.Register(Registers, "Fan2 Configuration Register", 3, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan3ConfigRegister = new DebugRegistersView.Register(Registers, "Fan3 Configuration Register", 4, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan4ConfigRegister = new DebugRegistersView.Register(Registers, "Fan4 Configuration Register", 5, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan1DynamicsRegister = new DebugRegistersView.Register(Registers, "Fan1 Dynamics Register", 6, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan2DynamicsRegister = new DebugRegistersView.Register(Registers, "Fan2 Dynamics Register", 7, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan3DynamicsRegister = new DebugRegistersView.Register(Registers, "Fan3 Dynamics Register", 8, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan4DynamicsRegister = new DebugRegistersView.Register(Registers, "Fan4 Dynamics Register", 9, DebugRegistersView.eProtection.RW);
			// From 16 onward each register takes two numbers and its fields reach bit 15. For
			// example, Fan1 TACH Count is 16 and Fan2 is 18, and the last one, Fan4 Target Drive
			// Voltage, is 46. Numbers 10 through 15 are not used, so an incoming value for them
			// finds no register.
			DebugRegistersView.Register Fan1TACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan1 TACH Count Registers", 16, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan2TACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan2 TACH Count Registers", 18, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan3TACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan3 TACH Count Registers", 20, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan4TACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan4 TACH Count Registers", 22, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan1DriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan1 Drive Voltage Registers", 24, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan2DriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan2 Drive Voltage Registers", 26, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan3DriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan3 Drive Voltage Registers", 28, DebugRegistersView.eProtection.RO);
			DebugRegistersView.Register Fan4DriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan4 Drive Voltage Registers", 30, DebugRegistersView.eProtection.RO);
			// The target registers mirror the TACH count and drive voltage registers above in
			// layout. They are RW where those are RO.
			DebugRegistersView.Register Fan1TargetTACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan1 Target TACH Count Registers", 32, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan2TargetTACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan2 Target TACH Count Registers", 34, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan3TargetTACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan3 Target TACH Count Registers", 36, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan4TargetTACHCountRegisters = new DebugRegistersView.Register(Registers, "Fan4 Target TACH Count Registers", 38, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan1TargetDriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan1 Target Drive Voltage Registers", 40, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan2TargetDriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan2 Target Drive Voltage Registers", 42, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan3TargetDriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan3 Target Drive Voltage Registers", 44, DebugRegistersView.eProtection.RW);
			DebugRegistersView.Register Fan4TargetDriveVoltageRegisters = new DebugRegistersView.Register(Registers, "Fan4 Target Drive Voltage Registers", 46, DebugRegistersView.eProtection.RW);

			// SubRegister is built in three forms in this method. The first takes two bit
			// positions plus a list of value labels, as here. The second takes a single bit plus
			// the Boolean hint. The third takes two bit positions with no labels and shows the raw
			// value. The larger bit position always comes first. Here 7,7 covers one bit, so the
			// list has the two labels 0 and 1.
			new DebugRegistersView.SubRegister(ConfigRegister,
				"Standby/!Run", 7, 7, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "Run"), new KeyValuePair<uint, string>(1, "Standby") } );
			new DebugRegistersView.SubRegister(ConfigRegister, "POR", 6, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(ConfigRegister, "!I2C Bus timeout", 5, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(ConfigRegister, "!Fans to 100% on failure", 4, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(ConfigRegister,
				"Oscillator Selection", 3, 3, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "internal"), new KeyValuePair<uint, string>(1, "XTAL") });
			// Bits 2 down to 1 form a two-bit field, so the codes run 0 to 3 and four labels are
			// listed. Code 2, for instance, shows "6 seconds".
			new DebugRegistersView.SubRegister(ConfigRegister,
				"I2C Watchdog", 2, 1, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "no watchdog"), new KeyValuePair<uint, string>(1, "2 seconds"),
				new KeyValuePair<uint, string>(2, "6 seconds"), new KeyValuePair<uint, string>(3, "10 seconds") });
			new DebugRegistersView.SubRegister(ConfigRegister,
				"I2C Watchdog Status", 0, 0, DebugRegistersView.eProtection.RO,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "ok"), new KeyValuePair<uint, string>(1, "elapsed") });
			
			// In this register the upper four bits are read-only status flags and the lower four
			// are writable masks, each counting down from fan 4 to fan 1. Fan 1's status is bit 4
			// and its mask is bit 0.
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 4 Fault Status", 7, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 3 Fault Status", 6, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 2 Fault Status", 5, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 1 Fault Status", 4, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 4 Fault Mask", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 3 Fault Mask", 2, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 2 Fault Mask", 1, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(FaultRegister, "Fan 1 Fault Mask", 0, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);

			// The same five fields are repeated for each of the four fan configuration registers.
			// To change one of them, edit all four blocks.
			new DebugRegistersView.SubRegister(Fan1ConfigRegister,
				"Mode", 7, 7, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "DAC"), new KeyValuePair<uint, string>(1, "RPM") });
			// Bits 6..5 give a two-bit spin-up code with four labels. Bit 3 is the TACH enable
			// flag, bit 2 the input function and bit 1 the rotor polarity.
			new DebugRegistersView.SubRegister(Fan1ConfigRegister,
				"Spin-Up", 6, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "No spin-up"), new KeyValuePair<uint, string>(1, "two TACH counts or 0.5 seconds"),
				new KeyValuePair<uint, string>(2, "two TACH counts or 1 second"), new KeyValuePair<uint, string>(3, "two TACH counts or 2 seconds") });
			new DebugRegistersView.SubRegister(Fan1ConfigRegister,
				"TACH Input Enable", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(Fan1ConfigRegister,
				"Input function", 2, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "TACH"), new KeyValuePair<uint, string>(1, "Locked rotor") });
			new DebugRegistersView.SubRegister(Fan1ConfigRegister,
				"Locked Rotor Polarity", 1, 1, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "low"), new KeyValuePair<uint, string>(1, "high") });

			new DebugRegistersView.SubRegister(Fan2ConfigRegister,
				"Mode", 7, 7, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "DAC"), new KeyValuePair<uint, string>(1, "RPM") });
			new DebugRegistersView.SubRegister(Fan2ConfigRegister,
				"Spin-Up", 6, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "No spin-up"), new KeyValuePair<uint, string>(1, "two TACH counts or 0.5 seconds"),
				new KeyValuePair<uint, string>(2, "two TACH counts or 1 second"), new KeyValuePair<uint, string>(3, "two TACH counts or 2 seconds") });
			new DebugRegistersView.SubRegister(Fan2ConfigRegister,
				"TACH Input Enable", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(Fan2ConfigRegister,
				"Input function", 2, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "TACH"), new KeyValuePair<uint, string>(1, "Locked rotor") });
			new DebugRegistersView.SubRegister(Fan2ConfigRegister,
				"Locked Rotor Polarity", 1, 1, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "low"), new KeyValuePair<uint, string>(1, "high") });

			new DebugRegistersView.SubRegister(Fan3ConfigRegister,
				"Mode", 7, 7, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "DAC"), new KeyValuePair<uint, string>(1, "RPM") });
			new DebugRegistersView.SubRegister(Fan3ConfigRegister,
				"Spin-Up", 6, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "No spin-up"), new KeyValuePair<uint, string>(1, "two TACH counts or 0.5 seconds"),
				new KeyValuePair<uint, string>(2, "two TACH counts or 1 second"), new KeyValuePair<uint, string>(3, "two TACH counts or 2 seconds") });
			new DebugRegistersView.SubRegister(Fan3ConfigRegister,
				"TACH Input Enable", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(Fan3ConfigRegister,
				"Input function", 2, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "TACH"), new KeyValuePair<uint, string>(1, "Locked rotor") });
			new DebugRegistersView.SubRegister(Fan3ConfigRegister,
				"Locked Rotor Polarity", 1, 1, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "low"), new KeyValuePair<uint, string>(1, "high") });

			new DebugRegistersView.SubRegister(Fan4ConfigRegister,
				"Mode", 7, 7, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "DAC"), new KeyValuePair<uint, string>(1, "RPM") });
			new DebugRegistersView.SubRegister(Fan4ConfigRegister,
				"Spin-Up", 6, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "No spin-up"), new KeyValuePair<uint, string>(1, "two TACH counts or 0.5 seconds"),
				new KeyValuePair<uint, string>(2, "two TACH counts or 1 second"), new KeyValuePair<uint, string>(3, "two TACH counts or 2 seconds") });
			new DebugRegistersView.SubRegister(Fan4ConfigRegister,
				"TACH Input Enable", 3, DebugRegistersView.eProtection.RW, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);
			new DebugRegistersView.SubRegister(Fan4ConfigRegister,
				"Input function", 2, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "TACH"), new KeyValuePair<uint, string>(1, "Locked rotor") });
			new DebugRegistersView.SubRegister(Fan4ConfigRegister,
				"Locked Rotor Polarity", 1, 1, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "low"), new KeyValuePair<uint, string>(1, "high") });

			// Bits 7..5 form a three-bit code with eight labels. Each label is 2 raised to the
			// code, so code 3 shows "8" and code 7 shows "128".
			new DebugRegistersView.SubRegister(Fan1DynamicsRegister,
				"Fan1 Speed Range (TACH periods)", 7, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "1"), new KeyValuePair<uint, string>(1, "2"),
				new KeyValuePair<uint, string>(2, "4"), new KeyValuePair<uint, string>(3, "8"),
				new KeyValuePair<uint, string>(4, "16"), new KeyValuePair<uint, string>(5, "32"),
				new KeyValuePair<uint, string>(6, "64"), new KeyValuePair<uint, string>(7, "128") });
			// Bits 4..2 hold the rate code. Only code 0 has a label that depends on the mode,
			// giving one rate for DAC mode and another for RPM mode.
			new DebugRegistersView.SubRegister(Fan1DynamicsRegister,
				"Fan1 DAC Rate-of-Change", 4, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>>
				{
					new KeyValuePair<uint, string>(0, "1s per LSB (DAC mode)/0.0625 per LSB (RPM mode)"), new KeyValuePair<uint, string>(1, "0.015625s per LSB"),
					new KeyValuePair<uint, string>(2, "0.03125s per LSB"), new KeyValuePair<uint, string>(3, "0.0625s per LSB"),
					new KeyValuePair<uint, string>(4, "0.125 per LSB"), new KeyValuePair<uint, string>(5, "0.25s per LSB"),
					new KeyValuePair<uint, string>(6, "0.5s per LSB"), new KeyValuePair<uint, string>(7, "1s per LSB")
				});

			new DebugRegistersView.SubRegister(Fan2DynamicsRegister,
				"Fan2 Speed Range (TACH periods)", 7, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "1"), new KeyValuePair<uint, string>(1, "2"),
				new KeyValuePair<uint, string>(2, "4"), new KeyValuePair<uint, string>(3, "8"),
				new KeyValuePair<uint, string>(4, "16"), new KeyValuePair<uint, string>(5, "32"),
				new KeyValuePair<uint, string>(6, "64"), new KeyValuePair<uint, string>(7, "128") });
			new DebugRegistersView.SubRegister(Fan2DynamicsRegister,
				"Fan2 DAC Rate-of-Change", 4, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>>
				{
					new KeyValuePair<uint, string>(0, "1s per LSB (DAC mode)/0.0625 per LSB (RPM mode)"), new KeyValuePair<uint, string>(1, "0.015625s per LSB"),
					new KeyValuePair<uint, string>(2, "0.03125s per LSB"), new KeyValuePair<uint, string>(3, "0.0625s per LSB"),
					new KeyValuePair<uint, string>(4, "0.125 per LSB"), new KeyValuePair<uint, string>(5, "0.25s per LSB"),
					new KeyValuePair<uint, string>(6, "0.5s per LSB"), new KeyValuePair<uint, string>(7, "1s per LSB")
				});

			new DebugRegistersView.SubRegister(Fan3DynamicsRegister,
				"Fan3 Speed Range (TACH periods)", 7, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "1"), new KeyValuePair<uint, string>(1, "2"),
				new KeyValuePair<uint, string>(2, "4"), new KeyValuePair<uint, string>(3, "8"),
				new KeyValuePair<uint, string>(4, "16"), new KeyValuePair<uint, string>(5, "32"),
				new KeyValuePair<uint, string>(6, "64"), new KeyValuePair<uint, string>(7, "128") });
			new DebugRegistersView.SubRegister(Fan3DynamicsRegister,
				"Fan3 DAC Rate-of-Change", 4, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>>
				{
					new KeyValuePair<uint, string>(0, "1s per LSB (DAC mode)/0.0625 per LSB (RPM mode)"), new KeyValuePair<uint, string>(1, "0.015625s per LSB"),
					new KeyValuePair<uint, string>(2, "0.03125s per LSB"), new KeyValuePair<uint, string>(3, "0.0625s per LSB"),
					new KeyValuePair<uint, string>(4, "0.125 per LSB"), new KeyValuePair<uint, string>(5, "0.25s per LSB"),
					new KeyValuePair<uint, string>(6, "0.5s per LSB"), new KeyValuePair<uint, string>(7, "1s per LSB")
				});

			new DebugRegistersView.SubRegister(Fan4DynamicsRegister,
				"Fan4 Speed Range (TACH periods)", 7, 5, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>> { new KeyValuePair<uint, string>(0, "1"), new KeyValuePair<uint, string>(1, "2"),
				new KeyValuePair<uint, string>(2, "4"), new KeyValuePair<uint, string>(3, "8"),
				new KeyValuePair<uint, string>(4, "16"), new KeyValuePair<uint, string>(5, "32"),
				new KeyValuePair<uint, string>(6, "64"), new KeyValuePair<uint, string>(7, "128") });
			new DebugRegistersView.SubRegister(Fan4DynamicsRegister,
				"Fan4 DAC Rate-of-Change", 4, 2, DebugRegistersView.eProtection.RW,
				new List<KeyValuePair<uint, string>>
				{
					new KeyValuePair<uint, string>(0, "1s per LSB (DAC mode)/0.0625 per LSB (RPM mode)"), new KeyValuePair<uint, string>(1, "0.015625s per LSB"),
					new KeyValuePair<uint, string>(2, "0.03125s per LSB"), new KeyValuePair<uint, string>(3, "0.0625s per LSB"),
					new KeyValuePair<uint, string>(4, "0.125 per LSB"), new KeyValuePair<uint, string>(5, "0.25s per LSB"),
					new KeyValuePair<uint, string>(6, "0.5s per LSB"), new KeyValuePair<uint, string>(7, "1s per LSB")
				});

			// The count spans bits 15 down to 5 of the two-number register, which is 11 bits. The
			// low five bits get no field.
			new DebugRegistersView.SubRegister(Fan1TACHCountRegisters, "Fan1 TACH Count", 15, 5, DebugRegistersView.eProtection.RO);

			new DebugRegistersView.SubRegister(Fan2TACHCountRegisters, "Fan2 TACH Count", 15, 5, DebugRegistersView.eProtection.RO);

			new DebugRegistersView.SubRegister(Fan3TACHCountRegisters, "Fan3 TACH Count", 15, 5, DebugRegistersView.eProtection.RO);

			new DebugRegistersView.SubRegister(Fan4TACHCountRegisters, "Fan4 TACH Count", 15, 5, DebugRegistersView.eProtection.RO);

			// The drive voltage spans bits 15..7, which is 9 bits. Bit 0 is a separate read-only
			// flag. The target drive voltage registers further down have the same 15..7 field but
			// no bit 0 flag.
			new DebugRegistersView.SubRegister(Fan1DriveVoltageRegisters, "Fan1 Drive Voltage", 15, 7, DebugRegistersView.eProtection.RO);
			new DebugRegistersView.SubRegister(Fan1DriveVoltageRegisters, "Full-Scale Status", 0, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);

			new DebugRegistersView.SubRegister(Fan2DriveVoltageRegisters, "Fan2 Drive Voltage", 15, 7, DebugRegistersView.eProtection.RO);
			new DebugRegistersView.SubRegister(Fan2DriveVoltageRegisters, "Full-Scale Status", 0, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);

			new DebugRegistersView.SubRegister(Fan3DriveVoltageRegisters, "Fan3 Drive Voltage", 15, 7, DebugRegistersView.eProtection.RO);
			new DebugRegistersView.SubRegister(Fan3DriveVoltageRegisters, "Full-Scale Status", 0, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);

			new DebugRegistersView.SubRegister(Fan4DriveVoltageRegisters, "Fan4 Drive Voltage", 15, 7, DebugRegistersView.eProtection.RO);
			new DebugRegistersView.SubRegister(Fan4DriveVoltageRegisters, "Full-Scale Status", 0, DebugRegistersView.eProtection.RO, DebugRegistersView.SubRegister.eVisualizeHint.Boolean);

			// Uses the same 15..5 layout as the measured TACH count, but writable.
			new DebugRegistersView.SubRegister(Fan1TargetTACHCountRegisters, "Fan1 Target TACH Count", 15, 5, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan2TargetTACHCountRegisters, "Fan2 Target TACH Count", 15, 5, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan3TargetTACHCountRegisters, "Fan3 Target TACH Count", 15, 5, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan4TargetTACHCountRegisters, "Fan4 Target TACH Count", 15, 5, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan1TargetDriveVoltageRegisters, "Fan1 Target Drive Voltage", 15, 7, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan2TargetDriveVoltageRegisters, "Fan2 Target Drive Voltage", 15, 7, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan3TargetDriveVoltageRegisters, "Fan3 Target Drive Voltage", 15, 7, DebugRegistersView.eProtection.RW);

			new DebugRegistersView.SubRegister(Fan4TargetDriveVoltageRegisters, "Fan4 Target Drive Voltage", 15, 7, DebugRegistersView.eProtection.RW);
		}

		/// <summary>
		/// Always replaces FanMainRegisters with a new, filled collection instead of clearing the
		/// old one. The property change is raised only after filling, so a listener bound to
		/// FanMainRegisters sees the new object with its registers already in place. Values held in
		/// an old collection are not carried over.
		/// </summary>
		private void SpawnFanMainRegisters()
		{
			FanMainRegisters = new System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register>();
			FillMAX6620Registers(FanMainRegisters);
			NotifyPropertyChanged("FanMainRegisters");
		}

		/// <summary>
		/// Works the same way as SpawnFanMainRegisters, but for the aux map, which is a separate
		/// collection with an identical layout.
		/// </summary>
		private void SpawnFanAuxRegisters()
		{
			FanAuxRegisters = new System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register>();
			FillMAX6620Registers(FanAuxRegisters);
			NotifyPropertyChanged("FanAuxRegisters");
		}

		/// <summary>
		/// Handles incoming values named "main.N" or "aux.N", where N is a decimal register number.
		/// For example, "aux.18" sets the register numbered 18 in the aux map, which is Fan2 TACH
		/// Count. Any other shape is ignored, including a name with more or fewer dots, another
		/// prefix or a non-numeric N. Section is not read. All of the work runs inside the delegate
		/// passed to Invoke.
		/// </summary>
		private void ValueDeserializer_FanDiag(string Section, string Name, object Value)
		{
			string[] names = Name.Split('.');
			Invoke("FanDiag deserialize", () =>
			{
				// Disposed is checked when the delegate runs, not when the value arrives. This
				// stops a value that is handled after disposal from creating or touching the maps.
				if (Disposed) return;
				if (names.Count() == 2)
				{
					if (names[0] == "main")
					{
						int index;
						if (int.TryParse(names[1], out index))
						{
							// The map is created on the first value that targets it. A device that
							// only ever reports main values never gets an aux collection.
							if (FanMainRegisters == null)
								SpawnFanMainRegisters();
							foreach (var Register in FanMainRegisters)
								if (Register.RealIndex == index)
								{
									// Value must box an int here. If it does not, "as int?" yields
									// null and reading .Value throws. The return ends the delegate
									// after the first match.
									Register.RealValue = (Value as int?).Value;
									return;
								}
							// A number that matches no register is dropped. If a debugger is
							// attached, it stops here first so the unexpected number can be
							// inspected.
							if (System.Diagnostics.Debugger.IsAttached)
								System.Diagnostics.Debugger.Break();
						}
					}

					// This branch mirrors the main branch for the aux map. Because names[0] cannot
					// be both prefixes, at most one of the two branches ever acts.
					if (names[0] == "aux")
					{
						int index;
						if (int.TryParse(names[1], out index))
						{
							if (FanAuxRegisters == null)
								SpawnFanAuxRegisters();
							foreach (var Register in FanAuxRegisters)
								if (Register.RealIndex == index)
								{
									Register.RealValue = (Value as int?).Value;
									return;
								}
							if (System.Diagnostics.Debugger.IsAttached)
								System.Diagnostics.Debugger.Break();
						}
					}
				}
			});
		}

		/// <summary>
		/// Sends one register write on a new thread and returns at once, with no result. The main
		/// flag picks the main or aux side, and reg and value are passed unchanged to
		/// WriteQueueObjectFanDiagReg. Each call gets its own thread, so two quick calls can finish
		/// in either order.
		/// </summary>
		public void FanDiagReg(bool main, int reg, int value)
		{
			Thread thread = new Thread(() =>
			{
				var WriteQueueObject = new WriteQueueObjectFanDiagReg(this, main, reg, value);
				// Every exception from ExecuteDirect is caught and discarded, so the caller is
				// never told that a write failed.
				try
				{
					WriteQueueObject.ExecuteDirect();
				}
				catch { }
			});
			thread.Start();
		}

		/// <summary>
		/// Uses the same fire-and-forget pattern as FanDiagReg, passing only the Enable flag to
		/// WriteQueueObjectFanDiag.
		/// </summary>
		public void FanDiag(bool Enable)
		{
			Thread thread = new Thread(() =>
			{
				var WriteQueueObject = new WriteQueueObjectFanDiag(this, Enable);
				try
				{
					WriteQueueObject.ExecuteDirect();
				}
				catch { }
			});
			thread.Start();
		}

		/// <summary>
		/// Writes one value into the given register collection when Name is a hexadecimal register
		/// number. Names without the "0x" prefix, or values that are not boxed ints, are ignored.
		/// Unlike ValueDeserializer_FanDiag, this method does not go through Invoke or check
		/// Disposed. It works on whichever collection the caller passes in.
		/// </summary>
		private void ValueDeserializerDebugRegister(string Section, string Name, object Value, System.Collections.ObjectModel.ObservableCollection<DebugRegistersView.Register> Registers)
		{
			// Requiring at least three characters ensures at least one digit follows "0x" before
			// the name is parsed.
			if (Name.Length >= 3 && Name.Substring(0, 2) == "0x")
			{
				int index;
				// Applied to an object, "is int?" is true only for a boxed int that is not null.
				// That makes the later .Value read succeed.
				if (Value is int?)
				{
					// Int32Converter accepts a "0x" prefix and reads the rest as hexadecimal, so
					// "0x1A" gives 26. Text after the prefix that is not valid hex makes the
					// converter throw.
					index = (int)new System.ComponentModel.Int32Converter().ConvertFromString(Name);
					foreach (var Register in Registers)
					{
						if (Register.RealIndex == index)
						{
							Register.RealValue = (Value as int?).Value;
							return;
						}
					}
					// As in ValueDeserializer_FanDiag, a number with no matching register is
					// dropped after an optional debugger stop.
					if (System.Diagnostics.Debugger.IsAttached)
						System.Diagnostics.Debugger.Break();
				}
			}
		}

	}
}
