using System.Collections.Generic;
using System.Linq;
using System.Net;
using libemnema;

namespace FenroRa
{
    /// <summary>
    /// The addresses known to belong to devices, offered by every address entry field. Each owner
    /// (a discovery unit or a device) registers its current list, which replaces its last one.
    /// </summary>
    public partial class IPAddressEntry
    {
        static readonly Dictionary<object, List<IPAddress>> RegisteredIPAddresses = new Dictionary<object, List<IPAddress>>();

        public static void RegisterAndUpdateIPAddresses(object Owner, List<EmNeMaDeviceIPNetwork> Networks)
        {
            RegisterAndUpdateIPAddresses(Owner, (Networks ?? new List<EmNeMaDeviceIPNetwork>()).Select(n => n.IPAddress));
        }

        public static void RegisterAndUpdateIPAddresses(object Owner, IEnumerable<IPAddress> Addresses)
        {
            lock (RegisteredIPAddresses)
                RegisteredIPAddresses[Owner] = Addresses.Where(a => a != null).ToList();
        }

        public static void UnregisterIPAddresses(object Owner)
        {
            lock (RegisteredIPAddresses)
                RegisteredIPAddresses.Remove(Owner);
        }

        /// <summary>
        /// Every registered address once, in text order.
        /// </summary>
        public static List<IPAddress> KnownIPAddresses
        {
            get
            {
                lock (RegisteredIPAddresses)
                    return RegisteredIPAddresses.Values.SelectMany(l => l).GroupBy(a => a.ToString()).Select(g => g.First()).OrderBy(a => a.ToString()).ToList();
            }
        }
    }
}
