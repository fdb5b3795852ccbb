namespace Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A Dictionary that reports its changes. Items in the events are KeyValuePair&lt;TKey,
    /// TValue&gt;: Add for a new key, Replace when an existing key is set (even to the same value),
    /// Remove for Remove, and Clear raises one Remove carrying all old pairs. Changes made through a
    /// plain Dictionary reference are not reported.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public new TValue this[TKey key]
        {
            get => base[key];
            set
            {
                if (TryGetValue(key, out TValue Old))
                {
                    base[key] = value;
                    OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, Old)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public new bool Remove(TKey key)
        {
            if (!TryGetValue(key, out TValue Old))
            {
                return false;
            }
            base.Remove(key);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, Old)));
            return true;
        }

        public new void Clear()
        {
            if (Count == 0)
            {
                return;
            }
            var Old = this.ToList();
            base.Clear();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, Old));
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            CollectionChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A collection that inserts each item in sorted place (Comparer&lt;T&gt;.Default), so Add
    /// keeps it in order.
    /// </summary>
    public class ObservableSortedList<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            int i = 0;
            while (i < Count && Comparer<T>.Default.Compare(this[i], item) <= 0)
            {
                i++;
            }
            base.InsertItem(i, item);
        }
    }

    /// <summary>
    /// A string that sorts naturally: "Cam 2" before "Cam 10".
    /// </summary>
    public class AlphaString : IComparable<AlphaString>
    {
        public AlphaString(string String)
        {
            this.String = String;
        }

        public string String { get; set; }

        /// <summary>
        /// The string with every run of digits padded to 10 places.
        /// </summary>
        public string SortString => Regex.Replace(String ?? "", @"\d+", m => m.Value.PadLeft(10, '0'));

        public int CompareTo(AlphaString other)
        {
            return SortString.CompareTo(other?.SortString);
        }

        public static explicit operator string(AlphaString a)
        {
            return a?.String;
        }

        public override string ToString()
        {
            return String;
        }
    }

    /// <summary>
    /// A request or entry that tells when it is gone: PropertyChanged "Deleted".
    /// </summary>
    public interface IDeleted : INotifyPropertyChanged
    {
        bool Deleted { get; }
    }

    public static class Extensions
    {
        /// <summary>
        /// The pair for key, as a ComboBox bound to the dictionary holds it; default when the key
        /// is missing or null (e.g. a GPIO LED mode the unit has not reported).
        /// </summary>
        public static KeyValuePair<TKey, TValue> GetEntry<TKey, TValue>(this IDictionary<TKey, TValue> Dictionary, TKey Key)
        {
            return Key != null && Dictionary.TryGetValue(Key, out TValue Value) ? new KeyValuePair<TKey, TValue>(Key, Value) : default;
        }

        public static TValue GetValueByKeyOrNull<TKey, TValue>(this IDictionary<TKey, TValue> Dictionary, TKey Key) where TValue : class
        {
            return Dictionary.TryGetValue(Key, out TValue Value) ? Value : null;
        }

        public static string ToHexString(this string s) => BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(s)).Replace("-", "");
        /// <summary>
        /// The value of one hex digit ('0'-'9', 'a'-'f', 'A'-'F'); 0 for any other character.
        /// </summary>
        public static int Unhex(this byte c)
        {
            if (c >= '0' && c <= '9') { return c - '0'; }
            if (c >= 'a' && c <= 'f') { return c - 'a' + 10; }
            if (c >= 'A' && c <= 'F') { return c - 'A' + 10; }
            return 0;
        }
    }
}

namespace PropertyBag
{
}
