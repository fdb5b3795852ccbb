/*
 * Defines the shape of a trap-target list: an abstract observable entry with host, port and four
 * mask flags, and a list contract with add and remove requests by index plus a log event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CaldaDor
{
    public abstract class TrapsTargetEntryBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Only a getter is declared for Index, so an entry's index is read-only through this type.
        /// </summary>
        public abstract uint Index     { get; }
        public abstract string TargetHost    { get; set; }
        public abstract int TargetPort    { get; set; }
        public abstract bool MaskStatus   { get; set; }
        public abstract bool MaskConfig        { get; set; }
        public abstract bool MaskSFPDiag { get; set; }
        public abstract bool MaskEmnema { get; set; }

        public abstract event PropertyChangedEventHandler PropertyChanged;
    }

    public interface ITrapsTargetList
    {
        ObservableCollection<TrapsTargetEntryBase> TrapsTargetEntries { get; }
        /// <summary>
        /// Adding and removing are phrased as requests carrying only an index.
        /// </summary>
        void RequestAddTrapsTargetEntry(uint Index);
        void RequestRemoveTrapsTargetEntry(uint Index);
        event System.Action<string> TrapsTargetOnLog;
    }
}
