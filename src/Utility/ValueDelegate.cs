using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// A value that calls its listeners when it changes (setting an equal value calls nobody,
    /// unless made with notifyEqual; OnNext always calls them).
    /// A listener belongs to an owner: RemoveAllListeners(owner) drops its listeners,
    /// and a destroyed Unity owner loses them by itself.
    /// </summary>
    public class ValueDelegate<T>
    {
        private readonly ListenerList<T> _listeners = new ListenerList<T>();
        private readonly bool _notifyEqual;
        private T _value;

        public ValueDelegate()
        {
        }

        public ValueDelegate(T value)
        {
            _value = value;
        }

        public ValueDelegate(T value, bool notifyEqual)
        {
            _value = value;
            _notifyEqual = notifyEqual;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (!_notifyEqual && EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                OnNext(value);
            }
        }

        public void OnNext(T value)
        {
            _value = value;
            _listeners.CallAll(_value);
        }

        /// <param name="fireNow">call it at once with the current value</param>
        /// <param name="onlyIfEnabled">skip it while the owner (a Behaviour) is inactive or disabled</param>
        public void AddListener(object owner, Action<T> callback, bool fireNow = true, bool onlyIfEnabled = false)
        {
            _listeners.Add(owner, callback, onlyIfEnabled, fireNow, _value);
        }

        public void RemoveListener(object owner, Action<T> callback)
        {
            _listeners.Remove(owner, callback);
        }

        public void RemoveAllListeners(object owner)
        {
            _listeners.RemoveAll(owner);
        }
    }

    /// <summary>
    /// A signal without a value: Invoke calls its listeners (owners as in ValueDelegate&lt;T&gt;)
    /// </summary>
    public class ValueDelegate
    {
        private readonly ListenerList<bool> _listeners = new ListenerList<bool>();

        public void Invoke()
        {
            _listeners.CallAll(true);
        }

        public void AddListener(object owner, Action callback, bool fireNow)
        {
            _listeners.Add(owner, _ => callback(), false, fireNow, true);
        }

        public void RemoveAllListeners(object owner)
        {
            _listeners.RemoveAll(owner);
        }
    }

    /// <summary>
    /// Listeners with their owners, called in the order they were added
    /// </summary>
    internal class ListenerList<T>
    {
        private class Listener
        {
            public object Owner;
            public Action<T> Callback;
            public bool OnlyIfEnabled;
        }

        private readonly List<Listener> _listeners = new List<Listener>();

        public void Add(object owner, Action<T> callback, bool onlyIfEnabled, bool fireNow, T value)
        {
            var listener = new Listener { Owner = owner, Callback = callback, OnlyIfEnabled = onlyIfEnabled };
            _listeners.Add(listener);
            if (fireNow)
            {
                Call(listener, value);
            }
        }

        public void Remove(object owner, Action<T> callback)
        {
            _listeners.RemoveAll(l => l.Owner == owner && l.Callback == callback);
        }

        public void RemoveAll(object owner)
        {
            _listeners.RemoveAll(l => l.Owner == owner);
        }

        public void CallAll(T value)
        {
            foreach (var listener in _listeners.ToArray())
            {
                if (_listeners.Contains(listener))
                {
                    Call(listener, value);
                }
            }
        }

        private void Call(Listener listener, T value)
        {
            var unityOwner = listener.Owner as UnityEngine.Object;
            if (!ReferenceEquals(unityOwner, null) && unityOwner == null)
            {
                _listeners.Remove(listener);
                return;
            }

            var behaviour = listener.Owner as Behaviour;
            if (listener.OnlyIfEnabled && behaviour != null && !behaviour.isActiveAndEnabled)
            {
                return;
            }

            try
            {
                listener.Callback(value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
