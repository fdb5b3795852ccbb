using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CaldaDor
{
    /// <summary>
    /// Shows one hardware module: its type, its status and an editor per parameter its type
    /// specifies. Each parameter is edited through an SFPModulePropertyView, which reads the
    /// parameter syntax the way it reads an SFP property format. A user edit sets
    /// Item.Parameters[index], which raises Replace, and the device class sends the new Value.
    /// </summary>
    public partial class HardwareTypeInstanceView : UserControl
    {
        private HardwareTypeInstance _Item;
        private HardwareType _Type;
        private readonly List<SFPModules.SFPModule.SFPModuleProperty> Editors = new List<SFPModules.SFPModule.SFPModuleProperty>();

        /// <summary>
        /// Set while the editors are loaded from the item, so that loading is not taken for a
        /// user edit.
        /// </summary>
        private bool IgnoreChanges;

        public HardwareTypeInstanceView()
        {
            InitializeComponent();
        }

        public HardwareTypeInstance Item
        {
            get => _Item;
            set
            {
                if (_Item == value) { return; }
                if (_Item != null) { _Item.PropertyChanged -= Item_PropertyChanged; }
                _Item = value;
                if (_Item != null) { _Item.PropertyChanged += Item_PropertyChanged; }
                Rebuild();
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HardwareType")
            {
                Rebuild();
            }
            else if (e.PropertyName == "Value")
            {
                IgnoreChanges = true;
                foreach (var Editor in Editors)
                {
                    if (_Item.Parameters.ContainsKey(Editor.OptionIndex))
                    {
                        Editor.Value = _Item.Parameters[Editor.OptionIndex];
                    }
                }
                IgnoreChanges = false;
            }
            else if (e.PropertyName == "Status")
            {
                StatusText.Text = _Item.Status;
            }
        }

        /// <summary>
        /// Specifications can arrive from the device after the type is set.
        /// </summary>
        private void Specifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            if (_Type != null) { _Type.ParameterSpecifications.CollectionChanged -= Specifications_CollectionChanged; }
            _Type = _Item?.HardwareType;
            if (_Type != null) { _Type.ParameterSpecifications.CollectionChanged += Specifications_CollectionChanged; }

            foreach (var Editor in Editors)
            {
                Editor.PropertyChanged -= Editor_PropertyChanged;
            }
            Editors.Clear();
            ParameterPanel.Children.Clear();

            if (_Type != null)
            {
                TypeName.SetBinding(TextBlock.TextProperty, new Binding("Name") { Source = _Type, Mode = BindingMode.OneWay });
            }
            else
            {
                BindingOperations.ClearBinding(TypeName, TextBlock.TextProperty);
                TypeName.Text = "";
            }
            StatusText.Text = _Item?.Status ?? "";

            if (_Type == null) { return; }

            IgnoreChanges = true;
            foreach (var Spec in _Type.ParameterSpecifications.Values.OrderBy(s => s.Index))
            {
                var Editor = new SFPModules.SFPModule.SFPModuleProperty(null, Spec.Index, Spec.Name, Spec.Syntax, _Item.Parameters.ContainsKey(Spec.Index) ? _Item.Parameters[Spec.Index] : "");
                Editor.PropertyChanged += Editor_PropertyChanged;
                Editors.Add(Editor);
                ParameterPanel.Children.Add(new TextBlock { Text = Spec.Name + ":", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 2, 0) });
                ParameterPanel.Children.Add(new SFPModulePropertyView { Item = Editor });
            }
            IgnoreChanges = false;
        }

        private void Editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IgnoreChanges || e.PropertyName != "Value") { return; }
            var Editor = (SFPModules.SFPModule.SFPModuleProperty)sender;
            _Item.Parameters[Editor.OptionIndex] = Editor.Value;
        }
    }
}
