/*
 * Data a tree row binds to: name, depth, child flag and a settable expanded state, with change
 * notification.
 */
namespace FenroRa.DeviceTree
{
  public interface IDeviceTreeNameNode: System.ComponentModel.INotifyPropertyChanged
  {
    string Name
    {
      get;
    }
    bool isExpanded
    {
      get;
      set;
    }
    bool hasChildren
    {
      get;
    }
    int Level
    {
      get;
    }
  }
}
