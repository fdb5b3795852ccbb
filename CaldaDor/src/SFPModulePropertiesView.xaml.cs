/*
 * Fills a two-column grid with one row per property of the current module, and rebuilds it from
 * scratch on three events: the module is replaced, its Properties collection changes, or
 * PropertiesNameIndexChanged fires. The SFPModule setter moves both subscriptions to the new
 * module before calling Rebuild, so the old module no longer triggers rebuilds of this view.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CaldaDor
{
    /// <summary>
    /// One row per property of the module: its name and an SFPModulePropertyView to show or edit
    /// it. Rows are ordered by name and rebuilt when properties come, go or are renamed.
    /// </summary>
    public partial class SFPModulePropertiesView : UserControl
    {
        public SFPModulePropertiesView()
        {
            InitializeComponent();
        }

        private SFPModules.SFPModule _SFPModule;
        public SFPModules.SFPModule SFPModule
        {
            get => _SFPModule;
            set
            {
                if (_SFPModule == value) { return; }
                if (_SFPModule != null)
                {
                    ((INotifyCollectionChanged)_SFPModule.Properties).CollectionChanged -= Properties_CollectionChanged;
                    _SFPModule.PropertiesNameIndexChanged -= SFPModule_PropertiesNameIndexChanged;
                }
                _SFPModule = value;
                if (_SFPModule != null)
                {
                    ((INotifyCollectionChanged)_SFPModule.Properties).CollectionChanged += Properties_CollectionChanged;
                    _SFPModule.PropertiesNameIndexChanged += SFPModule_PropertiesNameIndexChanged;
                }
                Rebuild();
            }
        }

        private void Properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void SFPModule_PropertiesNameIndexChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // Item is set to null on each old row view before the grid is cleared; clearing first
            // would leave no views to reach.
            foreach (var View in mainGrid.Children.OfType<SFPModulePropertyView>())
            {
                View.Item = null;
            }
            mainGrid.Children.Clear();
            // Row definitions are cleared along with the children, so the row count always matches
            // the current number of properties.
            mainGrid.RowDefinitions.Clear();
            // With no module the grid stays empty.
            if (_SFPModule == null) { return; }

            int Row = 0;
            // OrderBy sorts by Name, so properties named "Tx" and "Rx" land in rows 0 and 1 as Rx,
            // then Tx; Row counts up so each pair of label and view gets its own row.
            foreach (var Property in _SFPModule.Properties.OrderBy(p => p.Name))
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var Name = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 1, 6, 1) };
                // The label binds OneWay to the property's own Name, so it follows Name changes on
                // that object without waiting for a rebuild.
                Name.SetBinding(TextBlock.TextProperty, new Binding("Name") { Source = Property, Mode = BindingMode.OneWay });
                mainGrid.Children.Add(Name);
                Grid.SetRow(Name, Row);

                var View = new SFPModulePropertyView { Item = Property, Margin = new Thickness(0, 1, 0, 1) };
                mainGrid.Children.Add(View);
                Grid.SetRow(View, Row);
                // The view goes in column 1, and the label stays in the default column 0.
                Grid.SetColumn(View, 1);
                Row++;
            }
        }
    }
}
