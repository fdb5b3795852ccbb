/*
 * Shows the connection protocol of a device tree item as a status text, or a red "(disconnected)"
 * when the protocol is null. Assigning Item moves the PropertyChanged subscription to the new
 * item, shows the text and applies its protocol; clearing it hides the text. SetProtocol caches
 * the last value and redraws only on change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenroRa.DeviceTree
{
  public interface IDeviceTreeStatusNode : INotifyPropertyChanged
  {
    string Protocol
    {
      get;
    }
  }
  /// <summary>
  /// Interaction logic for DeviceTreeStatusNode.xaml
  /// </summary>
  public partial class DeviceTreeStatusNode : System.Windows.Controls.UserControl
  {
    public IDeviceTreeStatusNode Item
    {
      get
      {
        return _Item;
      }
      set
      {
        if (_Item == value) return;
        if (_Item != null)
        {
          _Item.PropertyChanged -= _Item_PropertyChanged;
        }
        _Item = value;
        if (_Item != null)
        {
          _Item.PropertyChanged += _Item_PropertyChanged;
          SetProtocol(_Item.Protocol);
          displayStatus.Visibility = System.Windows.Visibility.Visible;
        }
        else
        {
          displayStatus.Visibility = System.Windows.Visibility.Hidden;
        }
      }
    }

    void _Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Protocol")
      {
        SetProtocol(_Item.Protocol);
      }
    }
    void SetProtocol(string Protocol)
    {
      if (_Protocol == Protocol) return;
      _Protocol = Protocol;
      if (_Protocol == null)
      {
        // A null protocol marks the disconnected state and is drawn in red; any other value is
        // shown as given in white.
        displayStatus.Text = "(disconnected)";
        displayStatus.Foreground = System.Windows.Media.Brushes.Red;
      }
      else
      {
        displayStatus.Text = _Protocol;
        displayStatus.Foreground = System.Windows.Media.Brushes.White;
      }
    }
    private IDeviceTreeStatusNode _Item;
    private string _Protocol = "";
    public DeviceTreeStatusNode()
    {
      InitializeComponent();
      // The text stays hidden until an item is assigned.
      displayStatus.Visibility = System.Windows.Visibility.Hidden;
    }
  }
}
