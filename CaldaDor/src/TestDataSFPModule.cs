namespace CaldaDor
{
    /// <summary>
    /// A plain module for the design-time samples in TestSFPModules.
    /// </summary>
    public class TestDataSFPModule : SFPModules.SFPModule
    {
        public TestDataSFPModule(uint PortIndex)
            : base(PortIndex)
        {
        }
    }
}
