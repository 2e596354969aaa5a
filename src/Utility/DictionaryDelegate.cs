/*
 * Wraps a Dictionary so that each Add or indexer write calls every key-update listener with the
 * key. Reads, ContainsKey, Clear and enumeration go straight to the inner dictionary and notify no
 * one. A listener gets only the key and reads the value back through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// A dictionary that tells its key-update listeners which key was added or set
    /// </summary>
    public class DictionaryDelegate<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Kept in the order added; the same delegate added twice is called twice per update.
        /// </summary>
        private readonly List<Action<TKey>> _keyUpdateListeners = new List<Action<TKey>>();

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                _dictionary[key] = value;
                // Listeners run after the store, so this[key] already returns the new value inside
                // them; writing an equal value still notifies.
                KeyUpdated(key);
            }
        }

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws ArgumentException here, before any listener runs.
            _dictionary.Add(key, value);
            KeyUpdated(key);
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Clear()
        {
            // Removed keys are not reported to listeners.
            _dictionary.Clear();
        }

        /// <param name="fireNow">call it at once for every key there is</param>
        public void AddKeyUpdateListener(Action<TKey> listener, bool fireNow)
        {
            _keyUpdateListeners.Add(listener);
            if (!fireNow)
            {
                return;
            }

            // The copy of the keys lets the listener add keys while this loop runs; enumerating
            // Keys directly would throw on such a change.
            foreach (var key in new List<TKey>(_dictionary.Keys))
            {
                Call(listener, key);
            }
        }

        public void RemoveKeyUpdateListener(Action<TKey> listener)
        {
            _keyUpdateListeners.Remove(listener);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void KeyUpdated(TKey key)
        {
            // The ToArray snapshot lets a listener remove itself or add others mid-call; one added
            // now is first called on the next update.
            foreach (var listener in _keyUpdateListeners.ToArray())
            {
                Call(listener, key);
            }
        }

        private static void Call(Action<TKey> listener, TKey key)
        {
            try
            {
                // A throwing listener is logged and the remaining listeners still run.
                listener(key);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
