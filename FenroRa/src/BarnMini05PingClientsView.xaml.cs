/*
 * Keeps one BarnMini05PingClientView for each ping client of the assigned device, stacked in
 * UIMain. Setting Item builds a view for each existing client in key order, then follows the
 * PingClients collection's change events to add and remove views. Clients maps each key to its
 * view, and every add and removal goes through AddClient and RemoveClient, so the map and the
 * panel stay in step.
 */
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace FenroRa
{
    public partial class BarnMini05PingClientsView : UserControl
    {
        internal BarnMini05 __Item = null;

        public BarnMini05PingClientsView()
        {
            InitializeComponent();
        }

        public BarnMini05 Item
        {
            set
            {
                if (value == __Item)
                {
                    return;
                }

                if (__Item != null)
                {
                    // Views are removed before unsubscribing, and each removal sets its view's
                    // Item to null so the view stops listening to its client.
                    ClearClients();

                    __Item.PingClients.CollectionChanged -= PingClients_CollectionChanged;
                }

                __Item = null;

                if (value != null)
                {
                    // Existing clients are shown in ascending key order; later additions are
                    // appended at the end of the panel.
                    foreach (var reader in value.PingClients.OrderBy(key => key.Key))
                    {
                        AddClient(reader.Key, reader.Value);
                    }

                    __Item = value;

                    __Item.PingClients.CollectionChanged += PingClients_CollectionChanged;
                }

            }
        }

        private void PingClients_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Entries arrive as KeyValuePair<uint, PingClient> items; Replace below is
                        // handled as removing the old entries and then adding the new ones.
                        foreach (KeyValuePair<uint, BarnMini05.PingClient> reader in e.NewItems)
                        {
                            AddClient(reader.Key, reader.Value);
                        }
                    }


                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (KeyValuePair<uint, BarnMini05.PingClient> reader in e.OldItems)
                        {
                            RemoveClient(reader.Key);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        foreach (KeyValuePair<uint, BarnMini05.PingClient> reader in e.OldItems)
                        {
                            RemoveClient(reader.Key);
                        }

                        foreach (KeyValuePair<uint, BarnMini05.PingClient> reader in e.NewItems)
                        {
                            AddClient(reader.Key, reader.Value);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    ClearClients();
                    break;



            }

        }

        private void RemoveClient(uint Id)
        {
            // The indexer throws KeyNotFoundException when no view exists for this Id.
            BarnMini05PingClientView uiReader = Clients[Id];

            Clients.Remove(Id);
            uiReader.Item = null;
            UIMain.Children.Remove(uiReader);


        }

        private void ClearClients()
        {
            // Removes the first remaining key until none are left, instead of enumerating the
            // dictionary while it changes.
            while (Clients.Count() != 0)
            {
                RemoveClient(Clients.First().Key);
            }

        }
        private void AddClient(uint Id, BarnMini05.PingClient Client)
        {
            BarnMini05PingClientView ClientView = new BarnMini05PingClientView();

            ClientView.Item = Client;
            ClientView.Margin = new Thickness(5);

            // Dictionary.Add throws ArgumentException when a view for this Id already exists,
            // before the view reaches the panel.
            Clients.Add(Id, ClientView);
            UIMain.Children.Add(ClientView);
        }

        private Dictionary<uint, BarnMini05PingClientView> Clients = new Dictionary<uint, BarnMini05PingClientView>();
    }
}
