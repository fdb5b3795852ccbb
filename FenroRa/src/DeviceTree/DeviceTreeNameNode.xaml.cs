/*
 * Draws one row of a device tree: the item's name plus an expander glyph that is indented by
 * depth, rotated when open and hidden when the item has no children. Assigning Item subscribes to
 * the item's PropertyChanged and pushes its current state through the Set methods, which cache the
 * last value and touch the glyph only on change. Clicking the glyph flips the item's isExpanded,
 * and the row redraws when the item reports that change back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenroRa;
using System.ComponentModel;

namespace FenroRa.DeviceTree
{
  /// <summary>
  /// Interaction logic for DeviceTreeNameNode.xaml
  /// </summary>
  public partial class DeviceTreeNameNode : System.Windows.Controls.UserControl
  {
    public IDeviceTreeNameNode Item
    {
      get
      {
        return _Item;
      }
      set
      {
        // Reassigning the same item returns early so the handler is not subscribed twice.
        if (_Item == value) return;
        if (_Item != null)
        {
          _Item.PropertyChanged -= _Item_PropertyChanged;
        }
        _Item = value;
        if (_Item != null)
        {
          _Item.PropertyChanged += _Item_PropertyChanged;
          SetIsExpanded(_Item.isExpanded);
          SetHasChildren(_Item.hasChildren);
          SetLevel(_Item.Level);
          this.DisplayName.Text = _Item.Name;
        }
      }
    }
    void SetLevel(int Level)
    {
      if (_Level == Level) return;
      _Level = Level;
      // Indent is seven units per level, keeping the other margins; Level 3 gives a left margin of
      // 21.
      Expander.Margin = new Thickness(Level * 7, Expander.Margin.Top, Expander.Margin.Right, Expander.Margin.Bottom);
    }
    void SetIsExpanded(bool isExpanded)
    {
      if (_isExpanded == isExpanded) return;
      _isExpanded = isExpanded;
      if (isExpanded)
      {
        // Turns the glyph 90 degrees about the point (4,4) to show the open state.
        Expander.RenderTransform = new System.Windows.Media.RotateTransform(90, 4, 4);
      }
      else
      {
        Expander.RenderTransform = null;
      }
    }
    void SetHasChildren(bool hasChildren)
    {
      if (_hasChildren == hasChildren) return;
      _hasChildren = hasChildren;
      Expander.Visibility = _hasChildren ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
    }
    private IDeviceTreeNameNode _Item;
    private int _Level;
    private bool _isExpanded;
    private bool _hasChildren = true;
    public DeviceTreeNameNode()
    {
      InitializeComponent();
    }

    void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Name")
      {
        DisplayName.Text = _Item.Name;
      }
      else if (e.PropertyName == "isExpanded")
      {
        SetIsExpanded(_Item.isExpanded);
      }
      else if (e.PropertyName == "hasChildren")
      {
        SetHasChildren(_Item.hasChildren);
      }
      else if (e.PropertyName == "Level")
      {
        SetLevel(_Item.Level);
      }
    }

    private void Expander_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (_Item != null)
      {
        _Item.isExpanded = !_Item.isExpanded;
        e.Handled = true;
      }
    }
  }
}
