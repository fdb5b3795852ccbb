/*
 * Defines a request contract that implementers must give a PropertyChanged event and a read-only
 * deleted flag.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace TallyEditor
{
    public interface GPIORequest : INotifyPropertyChanged
    {
        /// <summary>
        /// Only a getter is required, so implementers decide how this flag gets set.
        /// </summary>
        Boolean Deleted
        { get; }

    }



}
