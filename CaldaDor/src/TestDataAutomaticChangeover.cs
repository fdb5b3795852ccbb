/*
 * Sample holder that creates one TestDataAutomaticChangeoverChild on the first read of Item and
 * returns that same instance after that.
 */
namespace CaldaDor
{
    using PropertyBag;
    using Helpers;

    public class TestDataAutomaticChangeover
    {
        private TestDataAutomaticChangeoverChild _Item;
        public TestDataAutomaticChangeoverChild Item
        {
            get
            {
                // Lazy creation, so the getter never returns null.
                if (_Item == null)
                {
                    _Item = new TestDataAutomaticChangeoverChild();
                }
                return _Item;
            }
        }
    }
}
