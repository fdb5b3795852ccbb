/*
 * Declares a GPIO contract: per-port input and output states and labels in observable dictionaries
 * keyed by port number, with change notification and a way to request an output state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Helpers;

namespace FenroRa
{
    public interface IGPIOs : INotifyPropertyChanged
    {
        bool GPIOPresent { get; }
        bool LabelsPresent { get; }
        ObservableDictionary<uint, eGPIO_State> GPI_State { get; }
        ObservableDictionary<uint, eGPIO_State> GPO_State { get; }
        ObservableDictionary<uint, string> GPI_Label { get; }
        ObservableDictionary<uint, string> GPO_Label { get; }
        string GPIOLED { get; set; }

        void GPO_Request_State(uint port, eGPIO_State state);
    }

    /// <summary>
    /// Only two states exist, and closed comes first, so it is the zero default.
    /// </summary>
    public enum eGPIO_State { closed, open };
}
