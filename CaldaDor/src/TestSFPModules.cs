/*
 * Fills the three inherited collections with three fixed sample modules at construction. Each
 * module goes into ModulesByIndex, ModulesByName and SortedModules, with an index key equal to its
 * PortIndex and a name key equal to its PortName, which keeps the three views in step.
 */
namespace CaldaDor
{
    using System;
    using Helpers;

    public class TestSFPModules : SFPModules
    {
        public TestSFPModules()
        {
            SFPModule TestModule;

            // With these values, Lengths reads "80000/0/0/0/0/0" and NominalBitRatePretty reads
            // "1.25 GHz".
            TestModule = new TestDataSFPModule(1) { PortName = "SFP #1", PartNumber = "BT-CWDM-80-0235", SerialNumber = "123456789", Vendor = "TORNETRA TECH", WaveLength = 1350, Connector = "LC", LengthSingleModeFiber = 80000, NominalBitRate = 1250000000, ProductionDate = new DateTime(2013, 05, 22) };
            ModulesByIndex.Add(1, TestModule);
            ModulesByName.Add("SFP #1", TestModule);
            SortedModules.Add(TestModule);

            // Only LengthCopper is set, so Lengths reads "0/0/0/0/0/100"; 125000000 is shown as
            // "125 MHz".
            TestModule = new TestDataSFPModule(2) { PortName = "SFP #2", PartNumber = "BT-1000BASE-T", SerialNumber = "34987435987", Vendor = "TORNETRA TECH", WaveLength = 0, Connector = "RJ45", LengthCopper = 100, NominalBitRate = 125000000, ProductionDate = new DateTime(2013, 05, 22) };
            ModulesByIndex.Add(2, TestModule);
            ModulesByName.Add("SFP #2", TestModule);
            SortedModules.Add(TestModule);

            // Setting ProductionLot makes ProductionDateAndLot end in " A8"; the bit rate shows as
            // "1.55 MHz".
            TestModule = new TestDataSFPModule(3) { PortName = "SFP #3", PartNumber = "BT-WDM-0120A", SerialNumber = "123456789", Vendor = "TORNETRA TECH", WaveLength = 1310, Connector = "LC", LengthSingleModeFiber = 20000, NominalBitRate = 1550000, ProductionDate = new DateTime(2013, 05, 22), ProductionLot = "A8" };
            ModulesByIndex.Add(3, TestModule);
            ModulesByName.Add("SFP #3", TestModule);
            SortedModules.Add(TestModule);
        }
    }
}
