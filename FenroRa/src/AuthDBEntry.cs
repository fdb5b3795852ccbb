using System.ComponentModel;

namespace FenroRa
{
    /// <summary>
    /// One account of a device's access list. The device's reports set the fields; VirtualDelete
    /// hides an entry whose removal is requested but not yet confirmed.
    /// </summary>
    public class AuthDBEntry : INotifyPropertyChanged
    {
        public AuthDBEntry(uint Id)
        {
            this.Id = Id;
        }

        public uint Id { get; private set; }

        string _UserName = "", _RealName = "";
        bool _VirtualDelete;
        public string UserName { get { return _UserName; } internal set { if (_UserName == value) return; _UserName = value; NotifyPropertyChanged("UserName"); } }
        public string RealName { get { return _RealName; } internal set { if (_RealName == value) return; _RealName = value; NotifyPropertyChanged("RealName"); } }
        uint _AccessLevel;
        public uint AccessLevel { get { return _AccessLevel; } internal set { if (_AccessLevel == value) return; _AccessLevel = value; NotifyPropertyChanged("AccessLevel"); } }
        public bool VirtualDelete { get { return _VirtualDelete; } internal set { if (_VirtualDelete == value) return; _VirtualDelete = value; NotifyPropertyChanged("VirtualDelete"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
