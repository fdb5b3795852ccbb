/*
 * Shows the entries of an IAuthDB in a DataGrid through a custom collection view. The view hides
 * entries marked VirtualDelete, sorts them by Id, and refreshes whenever any entry raises
 * PropertyChanged. The buttons turn user actions into requests on the IAuthDB: create an entry
 * with a free Id, remove the selected entry, or set a password through a dialog. The list is never
 * edited directly. Swapping the source through Item tears down the old view and its item
 * subscriptions before building the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FenroRa
{
    /// <summary>
    /// Interaction logic for AuthDBList.xaml
    /// </summary>
    public partial class AuthDBList : UserControl
    {
        MyCollectionView AuthDBListSorted = null;
        public Dictionary<uint, string> AccessLevelItemSource { get; internal set; }
        public AuthDBList()
        {
            // Numeric access levels mapped to display labels, filled before InitializeComponent
            // runs.
            this.AccessLevelItemSource = new Dictionary<uint, string>();
            this.AccessLevelItemSource.Add(100, "Guest");
            this.AccessLevelItemSource.Add(200, "Panel user");
            this.AccessLevelItemSource.Add(300, "Administrator");
            InitializeComponent();
        }
        private IAuthDB _RealAuthDBList = null;

        bool CustomerFilter(object item)
        {
            // Hides entries whose VirtualDelete is true; the cast assumes every item is an
            // AuthDBEntry.
            return !(item as AuthDBEntry).VirtualDelete;
        }

        /// <summary>
        /// Setter only. It first detaches and disposes any current view, then builds a new view
        /// when value is not null; a null value leaves the grid empty.
        /// </summary>
        public IAuthDB Item
        {
            set
            {
                if (_RealAuthDBList != null)
                {
                    // A pending edit is committed before the grid is detached and the view
                    // disposed.
                    if (AuthDBListSorted.IsEditingItem)
                        AuthDBListSorted.CommitEdit();
                    DataGridUI.ItemsSource = null;
                    AuthDBListSorted.SortDescriptions.Clear();
                    AuthDBListSorted.Dispose();
                    AuthDBListSorted = null;
                    _RealAuthDBList = null;
                }
                if (value != null)
                {
                    _RealAuthDBList = value;
                    AuthDBListSorted = new MyCollectionView(_RealAuthDBList.AuthDB_List);
                    DataGridUI.ItemsSource = AuthDBListSorted;
                    // The filter and sort are applied to the view after it is bound to the grid.
                    AuthDBListSorted.Filter = CustomerFilter;
                    AuthDBListSorted.SortDescriptions.Add(new System.ComponentModel.SortDescription("Id", System.ComponentModel.ListSortDirection.Ascending));
                }
            }
        }
        /// <summary>
        /// Subscribes to PropertyChanged on every item, so a change to any property re-filters and
        /// re-sorts the view.
        /// </summary>
        public class MyCollectionView : ListCollectionView, IDisposable
        {
            private bool _disposed;
            public MyCollectionView(IList sourceCollection) : base(sourceCollection)
            {
                // Only items present at construction are hooked here; later additions are hooked
                // in ProcessCollectionChanged.
                foreach (var item in sourceCollection)
                {
                    if (item is INotifyPropertyChanged)
                    {
                        ((INotifyPropertyChanged)item).PropertyChanged += MyCollectionView_PropertyChanged;
                    }
                }
            }

            /// <summary>
            /// The finalizer passes false, which only marks the view disposed without unhooking
            /// anything.
            /// </summary>
            ~MyCollectionView()
            {
                this.Dispose(false);
            }

            public void Dispose()
            {
                this.Dispose(true);
            }

            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    if (!_disposed)
                    {
                        if (disposing)
                        {
                            if (this.SourceCollection is INotifyCollectionChanged)
                            {
                                ((INotifyCollectionChanged)this.SourceCollection).CollectionChanged -= this.OnCollectionChanged;
                            }
                            if (this.SourceCollection != null)
                                foreach (var item in this.SourceCollection)
                                {
                                    // For an item that does not implement INotifyPropertyChanged
                                    // the cast throws, and the exception is swallowed so the
                                    // remaining items are still unhooked.
                                    try
                                    {
                                        ((INotifyPropertyChanged)item).PropertyChanged -= MyCollectionView_PropertyChanged;
                                    }
                                    catch
                                    {
                                    }
                                }
                        }
                        _disposed = true;
                    }
                }
                catch
                {
                    // Any other failure is swallowed, breaking into the debugger only when one is
                    // attached.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            private void MyCollectionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // ListCollectionView.Refresh throws while an item edit is open, so the edit is
                // committed first.
                if (this.IsEditingItem)
                    this.CommitEdit();
                this.Refresh();
            }
            /// <summary>
            /// Hook changes follow Add and Remove events only; other actions go straight to the
            /// base handling.
            /// </summary>
            protected override void ProcessCollectionChanged(NotifyCollectionChangedEventArgs args)
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var item in args.NewItems)
                        {
                            if (item is INotifyPropertyChanged)
                            {
                                ((INotifyPropertyChanged)item).PropertyChanged += MyCollectionView_PropertyChanged;
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in args.OldItems)
                        {
                            if (item is INotifyPropertyChanged)
                            {
                                ((INotifyPropertyChanged)item).PropertyChanged -= MyCollectionView_PropertyChanged;
                            }
                        }
                        break;
                    default:
                        break;
                }
                base.ProcessCollectionChanged(args);
            }
        }

        private void ButtonAddRow_Click(object sender, RoutedEventArgs e)
        {
            if (_RealAuthDBList == null)
                return;
            // The search starts at the selected Id plus one, or at 1, and steps up past taken Ids.
            // Each bump rescans the whole list because it is not sorted by Id. For example, with
            // Ids 1, 2, 3 and 1 selected, it tries 2, then 3, and settles on 4.
            uint newId = 1;
            if (DataGridUI.SelectedItem != null)
            {
                AuthDBEntry selected = DataGridUI.SelectedItem as AuthDBEntry;
                if (selected != null)
                {
                    newId = selected.Id + 1;
                }
            }
            bool inList = true;
            while (inList)
            {
                inList = false;
                foreach (AuthDBEntry item in _RealAuthDBList.AuthDB_List)
                {
                    if (item.Id == newId)
                    {
                        newId++;
                        inList = true;
                        break;
                    }
                }
            }
            // If the upward search passes 65535, the search restarts at 65535 and steps down. If
            // every Id down to 1 is taken, no entry is created.
            if (newId >= 65536)
            {
                newId = 65535;
                inList = true;
                while (inList)
                {
                    inList = false;
                    foreach (AuthDBEntry item in _RealAuthDBList.AuthDB_List)
                    {
                        if (item.Id == newId)
                        {
                            newId--;
                            if (newId == 0)
                                return;
                            inList = true;
                            break;
                        }
                    }
                }
            }
            // Creation is only requested; any new entry comes back through the source collection.
            _RealAuthDBList.AuthDB_Request_Create(newId);
            return;
        }
        private void ButtonRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            if (_RealAuthDBList != null && DataGridUI.SelectedItem != null)
            {
                AuthDBEntry selected = (AuthDBEntry)DataGridUI.SelectedItem;
                // Removal is requested by the selected entry's Id.
                _RealAuthDBList.AuthDB_Request_Remove(selected.Id);
            }

        }
        private void ButtonSetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridUI.SelectedItem != null)
            {
                AuthDBEntry selected = (AuthDBEntry)DataGridUI.SelectedItem;
                AuthDBListSetPassword win = new AuthDBListSetPassword();
                win.SetUsername(selected.UserName);
                win.Owner = Window.GetWindow(this);
                bool? result = win.ShowDialog();
                // The password is sent only when the dialog returns true.
                if (result.HasValue && result.Value)
                {
                    _RealAuthDBList.AuthDB_Request_Password(selected.Id, win.Password);
                }
                // The dialog is cleared after it closes, whatever the result.
                win.Clear();
            }
        }

        private void DataGridUI_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Marking Return as handled stops the grid from acting on it.
                e.Handled = true;
            }
        }
    }
}
