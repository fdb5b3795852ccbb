using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Helpers;
using TallyEditor;

namespace FenroRa
{
    /// <summary>
    /// What TSLTallyClient and TSLTallyServer share: the tallies (ITallies) and the TSL UMD v3.1
    /// message that carries them. Tally n is display address n: a message holds its state in
    /// tally bit 1 and its label as the 16 characters of display text. Outbound tallies are this
    /// program's and go out on every change; inbound ones come from the other end, and the text
    /// that end sends becomes the inbound label (a local rename stays until that text changes).
    /// </summary>
    public abstract class TSLTallyEndPoint : TornetraDeviceBase, ITallies
    {
        protected TSLTallyEndPoint(Dispatcher eventInvoker)
            : base(eventInvoker)
        {
        }

        #region TSL UMD v3.1 message
        internal const int MessageLength = 18;

        /// <summary>
        /// Header 0x80 + address, control byte (tally 1 in bit 0, brightness 3 in bits 4-5), then
        /// the label as 16 printable ASCII characters, space padded.
        /// </summary>
        internal static byte[] Message(uint Address, EGPIO_State State, string Label)
        {
            byte[] m = new byte[MessageLength];
            m[0] = (byte)(0x80 + Address);
            m[1] = (byte)(0x30 | (State == EGPIO_State.Set ? 1 : 0));
            for (int i = 0; i < 16; i++)
            {
                char c = i < Label.Length ? Label[i] : ' ';
                m[2 + i] = (byte)(c >= ' ' && c < 0x7f ? c : '?');
            }
            return m;
        }

        internal struct Tally
        {
            public uint Address;
            public EGPIO_State State;
            public string Label;
        }

        /// <summary>
        /// Cuts a byte stream into messages. Only a header byte has bit 7 set, so a header
        /// always starts a new message and bytes before the first header are skipped.
        /// </summary>
        internal class MessageReader
        {
            readonly byte[] Buffer = new byte[MessageLength];
            int Length = 0;

            public List<Tally> Read(byte[] Data, int Count)
            {
                List<Tally> Result = new List<Tally>();
                for (int i = 0; i < Count; i++)
                {
                    if (Data[i] >= 0x80)
                        Length = 0;
                    else if (Length == 0)
                        continue;
                    Buffer[Length++] = Data[i];
                    if (Length == MessageLength)
                    {
                        Length = 0;
                        Result.Add(new Tally
                        {
                            Address = (uint)(Buffer[0] - 0x80),
                            State = (Buffer[1] & 1) != 0 ? EGPIO_State.Set : EGPIO_State.Cleared,
                            Label = Encoding.ASCII.GetString(Buffer, 2, 16).TrimEnd(' ')
                        });
                    }
                }
                return Result;
            }
        }
        #endregion

        #region Status
        string _TSLTallyStatus = "";
        public string TSLTallyStatus
        {
            get { return _TSLTallyStatus; }
            private set
            {
                if (_TSLTallyStatus == value) return;
                _TSLTallyStatus = value;
                NotifyPropertyChanged("TSLTallyStatus");
            }
        }

        /// <summary>
        /// Network threads hand their results to the dispatcher with this and do not wait, so a
        /// socket closed by a request on the dispatcher never blocks them.
        /// </summary>
        protected void Post(Action Action)
        {
            eventInvoker.BeginInvoke(DispatcherPriority.Normal, Action);
        }

        /// <summary>
        /// Status line, the protocol shown while online (null when not), and the same text as the
        /// last log line.
        /// </summary>
        protected void Report(string Status, string Protocol)
        {
            Post(() =>
            {
                TSLTallyStatus = Status;
                CurrentProtocol = Protocol;
                DetectionThread_DoLog(Status);
            });
        }
        #endregion

        #region ITallies
        public ObservableDictionary<uint, EGPIO_State> Tallies_InBound_State { get; } = new ObservableDictionary<uint, EGPIO_State>();
        public ObservableDictionary<uint, EGPIO_State> Tallies_OutBound_State { get; } = new ObservableDictionary<uint, EGPIO_State>();
        public ObservableDictionary<uint, string> Tallies_InBound_Label { get; } = new ObservableDictionary<uint, string>();
        public ObservableDictionary<uint, string> Tallies_OutBound_Label { get; } = new ObservableDictionary<uint, string>();

        /// <summary>
        /// The text last received per inbound address.
        /// </summary>
        readonly Dictionary<uint, string> InBoundText = new Dictionary<uint, string>();

        public void Tallies_OutBound_Request_State(uint port, EGPIO_State state)
        {
            Tallies_OutBound_State[port] = state;
            NotifyPropertyChanged("Serialize");
            Send(OutBoundMessage(port));
        }

        /// <summary>
        /// The label is taken on the dispatcher after the caller holds the request, which then
        /// reports "Deleted"; until then the views keep their text box as the user typed it.
        /// </summary>
        public IDeleted Tallies_OutBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback)
        {
            BarnColor_4xSFP_Flex.DummyRequest Request = new BarnColor_4xSFP_Flex.DummyRequest(PropertyChangedCallback);
            Post(() =>
            {
                Tallies_OutBound_Label[port] = Label;
                NotifyPropertyChanged("Serialize");
                if (Tallies_OutBound_State.ContainsKey(port))
                    Send(OutBoundMessage(port));
                Request.Delete();
            });
            return Request;
        }

        public IDeleted Tallies_InBound_Request_Label(uint port, string Label, PropertyChangedEventHandler PropertyChangedCallback)
        {
            BarnColor_4xSFP_Flex.DummyRequest Request = new BarnColor_4xSFP_Flex.DummyRequest(PropertyChangedCallback);
            Post(() =>
            {
                Tallies_InBound_Label[port] = Label;
                NotifyPropertyChanged("Serialize");
                Request.Delete();
            });
            return Request;
        }

        protected byte[] OutBoundMessage(uint port)
        {
            return Message(port, Tallies_OutBound_State[port], Tallies_OutBound_Label.TryGetValue(port, out string Label) ? Label : "");
        }

        protected IEnumerable<byte[]> AllOutBoundMessages()
        {
            return Tallies_OutBound_State.Keys.OrderBy(k => k).Select(OutBoundMessage).ToList();
        }

        /// <summary>
        /// Sends one message to the other end(s); a failure shows on the reading side.
        /// </summary>
        protected abstract void Send(byte[] Message);

        /// <summary>
        /// Whether an inbound address is one of this end's tallies.
        /// </summary>
        protected abstract bool InBoundAccepts(uint Address);

        /// <summary>
        /// Runs on the dispatcher with what a network thread read.
        /// </summary>
        private protected void InBound(List<Tally> Tallies)
        {
            foreach (Tally t in Tallies)
            {
                if (!InBoundAccepts(t.Address))
                    continue;
                if (!Tallies_InBound_State.TryGetValue(t.Address, out EGPIO_State Old) || Old != t.State)
                    Tallies_InBound_State[t.Address] = t.State;
                if (!InBoundText.TryGetValue(t.Address, out string Text) || Text != t.Label || !Tallies_InBound_Label.ContainsKey(t.Address))
                {
                    InBoundText[t.Address] = t.Label;
                    Tallies_InBound_Label[t.Address] = t.Label;
                    NotifyPropertyChanged("Serialize");
                }
            }
        }

        /// <summary>
        /// Makes the keys of a tally group 0..Count-1, new ones cleared.
        /// </summary>
        protected void SetTallyCount(ObservableDictionary<uint, EGPIO_State> States, ObservableDictionary<uint, string> Labels, uint Count)
        {
            foreach (uint k in States.Keys.Where(k => k >= Count).ToList())
                States.Remove(k);
            foreach (uint k in Labels.Keys.Where(k => k >= Count).ToList())
                Labels.Remove(k);
            for (uint k = 0; k < Count; k++)
                if (!States.ContainsKey(k))
                    States[k] = EGPIO_State.Cleared;
        }
        #endregion

        #region Persistence
        /// <summary>
        /// Outbound states and both label groups, as "OutBound.n", "OutBoundLabel.n" and
        /// "InBoundLabel.n" lines.
        /// </summary>
        protected string SerializeTallies()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<uint, EGPIO_State> kv in Tallies_OutBound_State)
                sb.Append("OutBound." + kv.Key + "=" + (kv.Value == EGPIO_State.Set ? "1" : "0") + "\n");
            foreach (KeyValuePair<uint, string> kv in Tallies_OutBound_Label)
                sb.Append("OutBoundLabel." + kv.Key + "=" + serialize_escape(kv.Value) + "\n");
            foreach (KeyValuePair<uint, string> kv in Tallies_InBound_Label)
                sb.Append("InBoundLabel." + kv.Key + "=" + serialize_escape(kv.Value) + "\n");
            return sb.ToString();
        }

        /// <summary>
        /// "name=value" lines into a map, values unescaped; a non-empty line without '=' rejects
        /// the whole input.
        /// </summary>
        protected static Dictionary<string, string> ReadSerialized(string Input)
        {
            Dictionary<string, string> Values = new Dictionary<string, string>();
            foreach (string line in Input.Split('\n'))
            {
                if (line == "")
                    continue;
                int offset = line.IndexOf('=');
                if (offset < 0)
                    throw new ArgumentException("Serialized input is not valid");
                Values[line.Substring(0, offset)] = serialize_unescape(line.Substring(offset + 1));
            }
            return Values;
        }

        /// <summary>
        /// Takes the stored states and labels of the tallies this end has.
        /// </summary>
        protected void DeserializeTallies(Dictionary<string, string> Values)
        {
            foreach (KeyValuePair<string, string> kv in Values)
            {
                int dot = kv.Key.IndexOf('.');
                if (dot < 0 || !uint.TryParse(kv.Key.Substring(dot + 1), out uint port))
                    continue;
                switch (kv.Key.Substring(0, dot))
                {
                    case "OutBound":
                        if (Tallies_OutBound_State.ContainsKey(port))
                            Tallies_OutBound_State[port] = kv.Value == "1" ? EGPIO_State.Set : EGPIO_State.Cleared;
                        break;
                    case "OutBoundLabel":
                        if (Tallies_OutBound_State.ContainsKey(port))
                            Tallies_OutBound_Label[port] = kv.Value;
                        break;
                    case "InBoundLabel":
                        if (InBoundAccepts(port))
                            Tallies_InBound_Label[port] = kv.Value;
                        break;
                }
            }
        }
        #endregion
    }
}
