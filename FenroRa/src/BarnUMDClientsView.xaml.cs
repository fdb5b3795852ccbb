using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for BarnMini05UMDClientsView.xaml
    /// </summary>
    public partial class BarnMini05UMDClientsView : UserControl
    {
        internal BarnMini05 _Item;

        /// <summary>
        /// Replacing the item removes every child view and unsubscribes from the old collection
        /// before the new one is read.
        /// </summary>
        public BarnMini05 Item
        {
            set
            {
                if (value == this._Item) return;
                if(this._Item!=null)
                {
                    this.ClearClients();
                    this._Item.UMDClients.CollectionChanged -= this.UMDClient_CollectionChanged;
                }
                this._Item = null;
                if(value != null)
                {
                    // Initial views follow ascending Id. Later additions are appended at the end
                    // of the panel whatever their Id.
                    foreach(var entry in value.UMDClients.OrderBy(key => key.Key))
                    {
                        this.AddClient(entry.Key, entry.Value);
                    }
                    this._Item = value;
                    this._Item.UMDClients.CollectionChanged += new NotifyCollectionChangedEventHandler(UMDClient_CollectionChanged);
                }
            }
        }

        private void UMDClient_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Entries are KeyValuePair<uint, UMDClient>. Move changes nothing because panel order
            // is not tied to collection order.
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var entry in e.NewItems) this.AddClient(((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Key, ((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Value);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var entry in e.OldItems) this.RemoveClient(((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Key);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var entry in e.OldItems) this.RemoveClient(((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Key);
                    foreach (var entry in e.NewItems) this.AddClient(((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Key, ((System.Collections.Generic.KeyValuePair<uint, BarnMini05.UMDClient>)entry).Value);
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.ClearClients();
                    break;
            }
        }

        /// <summary>
        /// An unknown Id throws from the dictionary lookup.
        /// </summary>
        private void RemoveClient(uint Id)
        {
            BarnMini05UMDClientView obj = Clients[Id];
            this.Clients.Remove(Id);
            obj.Item = null;
            this.UIMain.Children.Remove(obj);
        }

        private void ClearClients()
        {
            // Removes by first key in a loop rather than a foreach, since RemoveClient changes the
            // dictionary being enumerated.
            while(Clients.Count()!=0)
                this.RemoveClient(Clients.First().Key);
        }

        private void AddClient(uint Id, BarnMini05.UMDClient Client)
        {
            BarnMini05UMDClientView obj = new BarnMini05UMDClientView();
            obj.Item = Client;
            obj.Margin = new Thickness(5.0);
            // A duplicate Id makes Dictionary.Add throw, and the new view is never added to the
            // panel.
            this.Clients.Add(Id, obj);
            this.UIMain.Children.Add(obj);
        }

        private System.Collections.Generic.Dictionary<uint, BarnMini05UMDClientView> Clients = new System.Collections.Generic.Dictionary<uint, BarnMini05UMDClientView>();
        public BarnMini05UMDClientsView()
        {
            InitializeComponent();
        }
    }
}
