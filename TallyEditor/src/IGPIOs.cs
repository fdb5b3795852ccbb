/*
 * Describes general-purpose inputs and outputs along with two more port groups: the TSLTallyServer
 * ports and the ports of each TSLTallyClients client. Each group publishes its values as
 * observable dictionaries keyed by port number and raises PropertyChanged. The dictionary
 * properties are get-only, and the Request methods are how a caller asks for a change. The Present
 * flags report which groups exist, and client data puts a client key in front of the port key.
 */
using System.ComponentModel;

namespace TallyEditor
{
    /// <summary>
    /// Close_On_True is 1 and Close_On_False is 0, the same numbers as EGPIO_State.closed and open.
    /// </summary>
    public enum EGPIO_Script_Polarity
    {
        Close_On_False = 0,
        Close_On_True = 1,
    }

    public interface IGPIOs : INotifyPropertyChanged
    {
        /// <summary>
        /// These flags report whether GPIOs, their labels and GPO scripts are available; the other
        /// GPIO members stay declared whatever they return.
        /// </summary>
        bool GPIO_Present { get; }
        bool GPIO_LabelsPresent { get; }
        bool GPIO_GPOSupportsScripts { get; }

        /// <summary>
        /// A plain string, not a list; GPO, TSLTallyServer and TSLTallyClients each have their own
        /// token string.
        /// </summary>
        string GPIO_GPOScriptSupportedTokens { get; }
        /// <summary>
        /// Keyed by port number; values use EGPIO_State, so closed is 1 and open is 0.
        /// </summary>
        Helpers.ObservableDictionary<uint, EGPIO_State> GPIO_GPI_State { get; }
        Helpers.ObservableDictionary<uint, EGPIO_State> GPIO_GPO_State { get; }
        Helpers.ObservableDictionary<uint, bool> GPIO_GPO_ScriptEnabled { get; }
        Helpers.ObservableDictionary<uint, string> GPIO_GPO_Script { get; }
        Helpers.ObservableDictionary<uint, string> GPIO_GPI_Label { get; }
        Helpers.ObservableDictionary<uint, string> GPIO_GPO_Label { get; }
        Helpers.ObservableDictionary<uint, EGPIO_Script_Polarity> GPIO_GPO_ScriptPolarity { get; }

        /// <summary>
        /// GPIOLED is the only property in this interface with a setter; every other member is a
        /// get-only property or a method.
        /// </summary>
        bool GPIOLEDPresent { get; }
        string GPIOLED { get; set; }

        /// <summary>
        /// Requests that carry a string or a timeout (labels, scripts, function,
        /// port-host-protocol) return Helpers.IDeleted and take a PropertyChangedEventHandler,
        /// while the state, script-enable, polarity and reset requests return void and take no
        /// callback.
        /// </summary>
        Helpers.IDeleted GPIO_GPI_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);
        void GPIO_GPO_Request_State(uint port, EGPIO_State state);
        void GPIO_GPO_Request_ScriptEnabled(uint port, bool Enabled);
        void GPIO_GPO_Request_ScriptPolarity(uint port, EGPIO_Script_Polarity Polarity);
        Helpers.IDeleted GPIO_GPO_Request_Script(uint port, string Script, PropertyChangedEventHandler PropertyChangedCallback);
        Helpers.IDeleted GPIO_GPO_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);

        bool TSLTallyServer_Present { get; }
        bool GPO_Function_Supports_Normal { get; }
        bool GPO_Function_Supports_OneShot { get; }
        bool GPO_Function_Supports_Toggle { get; }
        /// <summary>
        /// One-shot status is a uint per port, and GPO_Function_OneShot_Reset takes only the port.
        /// </summary>
        Helpers.ObservableDictionary<uint, uint> GPO_OneShot_Status { get; }
        void GPO_Function_OneShot_Reset(uint port);
        /// <summary>
        /// A GPO's function is kept as a string per port, not as EGPO_Function, so
        /// GPO_Request_Function passes the string form.
        /// </summary>
        Helpers.ObservableDictionary<uint, string> GPO_Function { get; }
        Helpers.IDeleted GPO_Request_Function(uint port, string function, PropertyChangedEventHandler PropertyChangedCallback);
        /// <summary>
        /// The toggle timeout is a uint per port, set through GPO_Request_Toggle_TimeOut.
        /// </summary>
        Helpers.ObservableDictionary<uint, uint> GPO_Toggle_TimeOut { get; }
        Helpers.IDeleted GPO_Request_Toggle_TimeOut(uint port, uint Timeout, PropertyChangedEventHandler PropertyChangedCallback);

        string TSLTallyServer_ScriptSupportedTokens { get; }
        Helpers.ObservableDictionary<uint, EGPIO_State> TSLTallyServer_InBound_State { get; }
        Helpers.ObservableDictionary<uint, string> TSLTallyServer_InBound_Label { get; }
        Helpers.ObservableDictionary<uint, EGPIO_State> TSLTallyServer_OutBound_State { get; }
        Helpers.ObservableDictionary<uint, bool> TSLTallyServer_OutBound_ScriptEnabled { get; }
        Helpers.ObservableDictionary<uint, string> TSLTallyServer_OutBound_Script { get; }
        Helpers.ObservableDictionary<uint, string> TSLTallyServer_OutBound_Label { get; }
        Helpers.ObservableDictionary<uint, EGPIO_Script_Polarity> TSLTallyServer_OutBound_ScriptPolarity { get; }

        /// <summary>
        /// Server ports are int while every port key elsewhere is uint; status and client details
        /// come back as plain strings.
        /// </summary>
        int TSLTallyServer_TCPPort { get; }
        int TSLTallyServer_UDPPort { get; }
        string TSLTallyServer_TCPStatus { get; }
        string TSLTallyServer_UDPStatus { get; }
        string TSLTallyServer_Clients { get; }

        Helpers.IDeleted TSLTallyServer_InBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);
        void TSLTallyServer_InBound_Request_State(uint port, EGPIO_State state);
        void TSLTallyServer_OutBound_Request_State(uint port, EGPIO_State state);
        void TSLTallyServer_OutBound_Request_ScriptEnabled(uint port, bool Enabled);
        void TSLTallyServer_OutBound_Request_ScriptPolarity(uint port, EGPIO_Script_Polarity Polarity);
        Helpers.IDeleted TSLTallyServer_OutBound_Request_Script(uint port, string Script, PropertyChangedEventHandler PropertyChangedCallback);
        Helpers.IDeleted TSLTallyServer_OutBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback);

        // TSL Clients
        bool TSLTallyClients_Present { get; }
        string TSLTallyClients_ScriptSupportedTokens { get; }
        /// <summary>
        /// The outer key is the client number, and the nested dictionaries below key each client's
        /// ports, so a value reads as TSLTallyClients_InBound_State[client][port].
        /// </summary>
        Helpers.ObservableDictionary<uint, string> TSLTallyClients_ID { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, EGPIO_State>> TSLTallyClients_InBound_State { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, string>> TSLTallyClients_InBound_Label { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, EGPIO_State>> TSLTallyClients_OutBound_State { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, bool>> TSLTallyClients_OutBound_ScriptEnabled { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, string>> TSLTallyClients_OutBound_Script { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, string>> TSLTallyClients_OutBound_Label { get; }
        Helpers.ObservableDictionary<uint, Helpers.ObservableDictionary<uint, EGPIO_Script_Polarity>> TSLTallyClients_OutBound_ScriptPolarity { get; }
        /// <summary>
        /// One string per client, requested as a whole through
        /// TSLTallyClients_Request_Port_Host_Protocol.
        /// </summary>
        Helpers.ObservableDictionary<uint, string> TSLTallyClients_Port_Host_Protocol { get; }
        Helpers.ObservableDictionary<uint, string> TSLTallyClients_Status { get; }

        /// <summary>
        /// In every client request, Client comes before port, matching the outer and inner keys of
        /// the nested dictionaries.
        /// </summary>
        Helpers.IDeleted TSLTallyClients_InBound_Request_Label(uint Client, uint port, string Label, System.ComponentModel.PropertyChangedEventHandler PropertyChangedCallback);
        void TSLTallyClients_InBound_Request_State(uint Client, uint port, EGPIO_State state);
        void TSLTallyClients_OutBound_Request_State(uint Client, uint port, EGPIO_State state);
        void TSLTallyClients_OutBound_Request_ScriptEnabled(uint Client, uint port, bool Enabled);
        void TSLTallyClients_OutBound_Request_ScriptPolarity(uint Client, uint port, EGPIO_Script_Polarity Polarity);
        Helpers.IDeleted TSLTallyClients_OutBound_Request_Script(uint Client, uint port, string Script, System.ComponentModel.PropertyChangedEventHandler PropertyChangedCallback);
        Helpers.IDeleted TSLTallyClients_OutBound_Request_Label(uint Client, uint port, string Label, System.ComponentModel.PropertyChangedEventHandler PropertyChangedCallback);
        Helpers.IDeleted TSLTallyClients_Request_Port_Host_Protocol(uint Client, string PHP, PropertyChangedEventHandler PropertyChangedCallback);
    }
}
