using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Threading;

namespace FenroRa
{
    /// <summary>
    /// What BarnMini05 and BarnMini22 share besides the telnet link (TelnetDeviceSectionObject:
    /// probe, keep-alive, identity, protected writes): the .bin firmware upload (section "upload",
    /// TelnetObject.FirmwareUploadFile, as TelnetObjectBTF1x uploads) and the persistence of the connection parameters. Each
    /// BarnMini has one device section, named like its EmNeMa model ("BarnMini-05"), that carries
    /// model, pcb_serialnumber, pcb_version, firmwareversion and sysUptime as the BarnColor devices
    /// do, and hwaddr, the hardware address that pairs the unit with its discovery.
    /// The section and key names of the BarnMini telnet protocol are inferred: nothing in the tree
    /// documents them, so they follow the member names the views use and the conventions of the
    /// BarnColor devices ("[section]", dotted lower-case keys, "prefix.N" for numbered entries).
    /// </summary>
    public abstract class BarnMiniTelnetObject : TelnetDeviceSectionObject, FirmwareUpload.IFirmwareUpload
    {
        internal const ushort DEFAULT_PORT = 23;

        protected BarnMiniTelnetObject(Dispatcher eventInvoker, bool ForceConnect, IPAddress ConnectToHost, ushort TelnetPort, IPAddress LastHost, ushort LastPort, string SerialNumber)
            : base(eventInvoker, ForceConnect, ConnectToHost, TelnetPort, LastHost, LastPort)
        {
            firmwareModel = DeviceSection.ToUpper();
            firmwareSerialNumber = SerialNumber;
        }

        #region identity
        private int _PCBVersion;
        /// <summary>
        /// The board revision code the device reports as pcb_version; 0 while unknown.
        /// </summary>
        public int PCBVersion => _PCBVersion;

        protected override void ValueDeserializer_Identity(string Name, object Value)
        {
            if (Name == "model" && Value is string)
                firmwareModel = (Value as string).ToUpper();
            else if (Name == "pcb_serialnumber" && Value is string)
                firmwareSerialNumber = Value as string;
            else if (Name == "pcb_version" && Value is int)
            {
                if (_PCBVersion == (int)Value) return;
                _PCBVersion = (int)Value;
                NotifyPropertyChanged("PCBVersion");
            }
        }
        #endregion

        #region ValueDeserializer
        protected override void ValueDeserializer_Values(string Section, string Name, object Value)
        {
            if (Section == "upload")
                ValueDeserializer_Upload(Name, Value);
            else if (Section == DeviceSection && Name == "hwaddr" && Value is string)
                HardwareAddressFromDevice((string)Value);
            else
                ValueDeserializer_BarnMini(Section, Name, Value);
        }

        /// <summary>
        /// Runs on the dispatcher; Value is an int, a string, or null when the device cleared it.
        /// </summary>
        internal abstract void ValueDeserializer_BarnMini(string Section, string Name, object Value);

        /// <summary>
        /// The number after the last dot of a name such as "gpo.3" or "umdclient.12".
        /// </summary>
        internal static uint IndexOf(string Name)
        {
            return uint.Parse(Name.Substring(Name.LastIndexOf('.') + 1));
        }

        internal static IPAddress HostFromDevice(object Value)
        {
            IPAddress Host;
            return (Value is string && IPAddress.TryParse((string)Value, out Host)) ? Host : IPAddress.Any;
        }

        /// <summary>
        /// A remote peer as the device lists it: "address:port", an IPv6 address in brackets,
        /// e.g. "[fe80::1]:4000".
        /// </summary>
        internal static IPEndPoint EndPointFromDevice(string Value)
        {
            int i = Value.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(Value.Substring(0, i).Trim('[', ']')), ushort.Parse(Value.Substring(i + 1)));
        }

        /// <summary>
        /// Keeps a list of remote peers in step with "prefix.N" values; a cleared value drops the
        /// entry. Returns whether the list changed.
        /// </summary>
        internal static bool PeerFromDevice(Dictionary<int, IPEndPoint> Peers, string Name, object Value)
        {
            int Index = (int)IndexOf(Name);
            if (Value is string)
            {
                IPEndPoint Peer = EndPointFromDevice((string)Value);
                if (Peers.ContainsKey(Index) && Peers[Index].Equals(Peer)) return false;
                Peers[Index] = Peer;
                return true;
            }
            return Peers.Remove(Index);
        }
        #endregion

        /// <summary>
        /// The serial number the device accepts only with its password, which is part of the key
        /// as with the BarnColor devices: "set_serial_number_&lt;password&gt;".
        /// </summary>
        public void SerialNumber_Request(string Password, string SerialNumber)
        {
            RequestProtected("set_serial_number_", Password, SerialNumber, "Set " + DeviceSection + " Serial Number");
        }

        #region Deserialize
        /// <summary>
        /// Reads "name=value" lines as TelnetObject.Serialize writes them; unknown names are
        /// skipped, a line without '=' throws, "null" is no host.
        /// </summary>
        internal static void DeserializeTelnet(string Input, out bool ForceConnect, out IPAddress Host, out ushort Port, out IPAddress LastHost, out ushort LastPort, out string SerialNumber)
        {
            ForceConnect = false;
            Host = null;
            Port = DEFAULT_PORT;
            LastHost = null;
            LastPort = DEFAULT_PORT;
            SerialNumber = "";
            foreach (string line in Input.Split('\n'))
            {
                if (line == "") continue;
                int i = line.IndexOf('=');
                if (i < 0) throw new ArgumentException("Serialized input is not valid");
                string Name = line.Substring(0, i);
                string Value = line.Substring(i + 1);
                if (Name == "TelnetForceConnect") ForceConnect = bool.Parse(Value);
                else if (Name == "TelnetHost") Host = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetPort") Port = ushort.Parse(Value);
                else if (Name == "TelnetLastHost") LastHost = Value == "null" ? null : IPAddress.Parse(Value);
                else if (Name == "TelnetLastPort") LastPort = ushort.Parse(Value);
                else if (Name == "SerialNumber") SerialNumber = Value;
            }
        }
        #endregion

        internal override void DetectionThread_PreInstallProbe(DetectionThread_Probe Probe)
        {
            DeviceSectionConnectionTCP Client = Probe.Client as DeviceSectionConnectionTCP;
            firmwareModel = Client.ModelDetected;
            firmwareSerialNumber = Client.PCBSerialNumberDetected;
        }
    }
}
