/*
 * Tally ports by number, inbound and outbound, each with observable state and label dictionaries;
 * changes to outbound state and to both labels are asked for through Request methods.
 */
using System.ComponentModel;

namespace TallyEditor
{
    public interface ITallies : INotifyPropertyChanged
    {
        Helpers.ObservableDictionary<uint, EGPIO_State> Tallies_InBound_State { get; }
        Helpers.ObservableDictionary<uint, EGPIO_State> Tallies_OutBound_State { get; }
        /// <summary>
        /// Only outbound state has a state request; there is no request method for inbound state.
        /// </summary>
        void Tallies_OutBound_Request_State(uint port, EGPIO_State state);
        Helpers.ObservableDictionary<uint, string> Tallies_InBound_Label { get; }
        Helpers.IDeleted Tallies_InBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);
        Helpers.ObservableDictionary<uint, string> Tallies_OutBound_Label { get; }
        Helpers.IDeleted Tallies_OutBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);
    }
}
