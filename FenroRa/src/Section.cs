using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FenroRa.Tests")]

namespace FenroRa
{
    /// <summary>
    /// The values of one "[section]" of a telnet device: what the device last reported, and the
    /// writes still pending for it. The deserializer hears a name only when what it should show
    /// changes: a pending write shows its value until it leaves, then the device's value shows
    /// again. Callers hold the device's SectionCacheLock; queue add and remove, and the deletion of
    /// a replaced write, run on the dispatcher. A section left with no values and no pending writes
    /// reports itself empty.
    /// </summary>
    internal class Section<T> : IDisposable where T : WriteQueueObject
    {
        public string SectionName { get; private set; }

        readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        readonly Dictionary<string, T> Pending = new Dictionary<string, T>();
        Dispatcher eventInvoker;
        Action<string, string, object> ValueDeserializer;
        Action<WriteQueueObject> RaiseAdd, RaiseRemove;
        Action<Section<T>> SectionEmpty;

        public Section(string SectionName, Dispatcher eventInvoker, Action<string, string, object> ValueDeserializer,
            Action<WriteQueueObject> RaiseAdd, Action<WriteQueueObject> RaiseRemove, Action<Section<T>> SectionEmpty)
        {
            this.SectionName = SectionName;
            this.eventInvoker = eventInvoker;
            this.ValueDeserializer = ValueDeserializer;
            this.RaiseAdd = RaiseAdd;
            this.RaiseRemove = RaiseRemove;
            this.SectionEmpty = SectionEmpty;
        }

        public void ValueFromDevice(string Name, int Value)
        {
            ValueFromDevice(Name, (object)Value);
        }

        public void ValueFromDevice(string Name, string Value)
        {
            ValueFromDevice(Name, (object)Value);
        }

        void ValueFromDevice(string Name, object Value)
        {
            if (Values.TryGetValue(Name, out object Old) && Equals(Old, Value))
                return;
            Values[Name] = Value;
            if (!Pending.ContainsKey(Name))
                ValueDeserializer(SectionName, Name, Value);
        }

        public void ValueClearFromDevice(string Name)
        {
            if (!Values.Remove(Name))
                return;
            if (!Pending.ContainsKey(Name))
                ValueDeserializer(SectionName, Name, null);
            CheckEmpty();
        }

        public void ClearAllValueFromDevice()
        {
            foreach (string Name in Values.Keys.ToList())
            {
                Values.Remove(Name);
                if (!Pending.ContainsKey(Name))
                    ValueDeserializer(SectionName, Name, null);
            }
            CheckEmpty();
        }

        /// <summary>
        /// With Add: Add becomes the pending write for Name, replacing (and deleting) an older one,
        /// and Value shows until it leaves. With Remove only: Remove leaves the queue, and if it
        /// was the pending write the device's value (or null) shows again.
        /// </summary>
        public void RequestVirtualChange(string Name, object Value, T Add, T Remove)
        {
            if (Add != null)
            {
                Pending.TryGetValue(Name, out T Old);
                Pending[Name] = Add;
                Raise(RaiseAdd, Add);
                ValueDeserializer(SectionName, Name, Value);
                if (Old != null && Old != Add)
                {
                    Raise(Item => Item.Delete(), Old);
                    Raise(RaiseRemove, Old);
                }
            }
            else if (Remove != null)
            {
                if (Pending.TryGetValue(Name, out T Current) && Current == Remove)
                {
                    Pending.Remove(Name);
                    Values.TryGetValue(Name, out object DeviceValue);
                    ValueDeserializer(SectionName, Name, DeviceValue);
                }
                Raise(RaiseRemove, Remove);
                CheckEmpty();
            }
        }

        /// <summary>
        /// What the device last reported, e.g. for a save file.
        /// </summary>
        public List<KeyValuePair<string, object>> DeviceValues() { return Values.ToList(); }

        /// <summary>
        /// Forgets the device's value without telling anyone, so the next report of it counts as
        /// a change.
        /// </summary>
        public void RemoveKey(string Name)
        {
            Values.Remove(Name);
        }

        public void RemoveKeys(Func<string, bool> Match)
        {
            foreach (string Name in Values.Keys.Where(Match).ToList())
                Values.Remove(Name);
        }

        void Raise(Action<WriteQueueObject> Raise, WriteQueueObject Item)
        {
            if (eventInvoker.CheckAccess())
                Raise(Item);
            else
                eventInvoker.Invoke(Raise, Item);
        }

        void CheckEmpty()
        {
            if (Values.Count == 0 && Pending.Count == 0 && SectionEmpty != null)
                SectionEmpty(this);
        }

        public void Dispose()
        {
            Values.Clear();
            Pending.Clear();
            ValueDeserializer = (s, n, v) => { };
            SectionEmpty = null;
        }
    }
}
