// Replacement for UniRx handing on to System.Reactive: ReactiveDictionary, a dictionary that tells its observers what is added and replaced.
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx.Operators;

namespace UniRx
{
    /// <summary>
    /// Carries only the value; UniRx's add event also carries the key.
    /// </summary>
    public struct DictionaryAddEvent<TKey, TValue>
    {
        public DictionaryAddEvent(TValue value)
        {
            Value = value;
        }

        public TValue Value { get; private set; }
    }

    /// <summary>
    /// Carries only the new value; UniRx's replace event also carries the key and the old value.
    /// </summary>
    public struct DictionaryReplaceEvent<TKey, TValue>
    {
        public DictionaryReplaceEvent(TValue newValue)
        {
            NewValue = newValue;
        }

        public TValue NewValue { get; private set; }
    }

    public class ReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _inner = new Dictionary<TKey, TValue>();
        private readonly System.Reactive.Subjects.Subject<DictionaryAddEvent<TKey, TValue>> _add =
            new System.Reactive.Subjects.Subject<DictionaryAddEvent<TKey, TValue>>();
        private readonly System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>> _replace =
            new System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>>();

        public TValue this[TKey key]
        {
            get { return _inner[key]; }
            set
            {
                if (_inner.ContainsKey(key))
                {
                    _inner[key] = value;
                    Dispatch.Push(_replace, new DictionaryReplaceEvent<TKey, TValue>(value));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public int Count
        {
            get { return _inner.Count; }
        }

        public Dictionary<TKey, TValue>.ValueCollection Values
        {
            get { return _inner.Values; }
        }

        public void Add(TKey key, TValue value)
        {
            _inner.Add(key, value);
            Dispatch.Push(_add, new DictionaryAddEvent<TKey, TValue>(value));
        }

        public void Clear()
        {
            // Clearing tells no observer here; UniRx's ReactiveDictionary raises a reset event on
            // Clear.
            _inner.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return _inner.ContainsKey(key);
        }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd()
        {
            return _add;
        }

        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace()
        {
            return _replace;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get { return _inner.Keys; }
        }

        ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get { return _inner.Values; }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        bool IDictionary<TKey, TValue>.Remove(TKey key)
        {
            // Removing tells no observer here; UniRx raises a remove event.
            return _inner.Remove(key);
        }

        bool IDictionary<TKey, TValue>.TryGetValue(TKey key, out TValue value)
        {
            return _inner.TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_inner).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_inner).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_inner).Remove(item);
        }
    }
}
