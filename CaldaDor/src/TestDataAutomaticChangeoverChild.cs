/*
 * Fixed sample whose Status always reads Degraded; it has no setter and no other state.
 */
namespace CaldaDor
{
    using PropertyBag;
    using Helpers;

    public class TestDataAutomaticChangeoverChild
    {
        public enum EStatus
        {
            Normal,
            Degraded,
            Failed
        }

        public EStatus Status
        {
            get
            {
                return EStatus.Degraded;
            }
        }
    }
}
