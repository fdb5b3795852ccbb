using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// One BarnMini05TSLClientView per TSL client of a BarnMini05, kept in step with its
    /// TSLClients.
    /// </summary>
    public partial class BarnMini05TSLClientsView : UserControl
    {
        internal BarnMini05 __Item = null;
        private readonly Dictionary<uint, BarnMini05TSLClientView> Clients = new Dictionary<uint, BarnMini05TSLClientView>();

        public BarnMini05TSLClientsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The present clients get their views, in key order, before the collection is followed,
        /// so none is shown twice.
        /// </summary>
        public BarnMini05 Item
        {
            set
            {
                if (value == __Item) return;
                if (__Item != null)
                {
                    while (Clients.Count != 0)
                        RemoveClient(Clients.First().Key);
                    __Item.TSLClients.CollectionChanged -= TSLClients_CollectionChanged;
                }
                __Item = null;
                if (value != null)
                {
                    foreach (var Client in value.TSLClients.OrderBy(c => c.Key))
                        AddClient(Client.Key, Client.Value);
                    __Item = value;
                    __Item.TSLClients.CollectionChanged += TSLClients_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Old views go before new ones, so a replaced key is never added twice.
        /// </summary>
        private void TSLClients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (KeyValuePair<uint, BarnMini05.TallyClient> Client in e.OldItems)
                    RemoveClient(Client.Key);
            if (e.NewItems != null)
                foreach (KeyValuePair<uint, BarnMini05.TallyClient> Client in e.NewItems)
                    AddClient(Client.Key, Client.Value);
        }

        private void RemoveClient(uint Id)
        {
            BarnMini05TSLClientView View = Clients[Id];
            Clients.Remove(Id);
            // Clearing Item detaches the view from its client.
            View.Item = null;
            UIMain.Children.Remove(View);
        }

        private void AddClient(uint Id, BarnMini05.TallyClient Client)
        {
            BarnMini05TSLClientView View = new BarnMini05TSLClientView { Item = Client, Margin = new Thickness(5) };
            Clients.Add(Id, View);
            UIMain.Children.Add(View);
        }
    }
}
