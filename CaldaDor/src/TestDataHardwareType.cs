/*
 * Builds one sample HardwareTypeInstance from a hardware type with three parameter specifications
 * and a fixed status text, for use as test data.
 */
namespace CaldaDor
{
    using PropertyBag;

    public class TestDataHardwareType
    {
        public HardwareTypeInstance Item { get; set; }

        public TestDataHardwareType()
        {
            HardwareType TestHardwareType = new HardwareType(2, "BF-Eq");

            // Each dictionary key equals the first argument of its specification; the format
            // strings are passed as given.
            TestHardwareType.ParameterSpecifications.Add(0, new HardwareType.ParameterSpecification(0, "Some B", "wB"));
            TestHardwareType.ParameterSpecifications.Add(1, new HardwareType.ParameterSpecification(1, "Some I", "wI;min=10;max=20"));
            TestHardwareType.ParameterSpecifications.Add(2, new HardwareType.ParameterSpecification(2, "Some E", "wE;0=test 0;1=some 1;2=XX"));

            Item = new HardwareTypeInstance(TestHardwareType);
            Item.Status = "3000 Mhz locked";
        }
    }
}
