/*
 * Shows one BarnMini05UMDv50ClientView per entry of a BarnMini05's UMDv50Clients collection,
 * indexed by the entry's uint key. The Item setter builds views for the existing entries in key
 * order and then follows the collection's CollectionChanged events, adding and removing views as
 * entries change. Assigning a different Item first removes every view and unsubscribes from the
 * old collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Lógica de interacción para BarnMini05UMDv50ClientsView.xaml
    /// </summary>
    public partial class BarnMini05UMDv50ClientsView : UserControl
    {
        internal BarnMini05 _Item;
        /// <summary>
        /// Indexed by client key so removals can find their view; it stays in step with
        /// UIMain.Children.
        /// </summary>
        private Dictionary<uint, BarnMini05UMDv50ClientView> Clients = new Dictionary<uint, BarnMini05UMDv50ClientView>();

        public BarnMini05 Item { set
            {
                if (value == _Item) return;
                if (_Item!=null)
                {
                    ClearClients();
                    _Item.UMDv50Clients.CollectionChanged -= UMDv50Client_CollectionChanged;
                }
                _Item = null;

                if (value!=null)
                {
                    // Existing clients are added in ascending key order; later additions are
                    // appended at the end of UIMain whatever their key.
                    foreach (KeyValuePair<uint, BarnMini05.UMDv50Client> kv in value.UMDv50Clients.OrderBy(key => key.Key))
                    {
                        AddClient(kv.Key, kv.Value);
                    }
                    _Item = value;
                    _Item.UMDv50Clients.CollectionChanged += UMDv50Client_CollectionChanged;
                }
            } }

        private void UMDv50Client_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The event items are cast to KeyValuePair<uint, UMDv50Client>, so the
                        // collection must report its entries in that form.
                        foreach (KeyValuePair<uint, BarnMini05.UMDv50Client> kv in e.NewItems) AddClient(kv.Key, kv.Value);
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (KeyValuePair<uint, BarnMini05.UMDv50Client> kv in (System.Collections.IList) e.OldItems) RemoveClient(kv.Key);
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        foreach (KeyValuePair<uint, BarnMini05.UMDv50Client> kv in (System.Collections.IList)e.OldItems) RemoveClient(kv.Key);
                        foreach (KeyValuePair<uint, BarnMini05.UMDv50Client> kv in (System.Collections.IList)e.NewItems) AddClient(kv.Key, kv.Value);
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Reset removes every view and adds none back from the collection.
                        ClearClients();
                        break;
                    }
            }
        }

        private void RemoveClient(uint Id)
        {
            // Throws if Id has no view; setting Item to null unsubscribes the child view from its
            // client before it leaves the panel.
            BarnMini05UMDv50ClientView v = Clients[Id];
            Clients.Remove(Id);
            v.Item = null;
            UIMain.Children.Remove(v);
        }
        private void ClearClients()
        {
            while (Clients.Count() != 0) RemoveClient(Clients.First().Key);
        }
        private void AddClient(uint Id, BarnMini05.UMDv50Client Client)
        {
            var v = new BarnMini05UMDv50ClientView();
            v.Item = Client;
            v.Margin = new Thickness(5);
            // Dictionary.Add throws on a duplicate key, so a second add for the same Id fails
            // before the view reaches UIMain.
            Clients.Add(Id, v);
            UIMain.Children.Add(v);
        }


        public BarnMini05UMDv50ClientsView()
        {
            InitializeComponent();
        }
    }
}
