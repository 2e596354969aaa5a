// Stand-in for UnityEngine (engine core): Component (a part of a GameObject) and Behaviour (a component that can be enabled).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] private static GameObject _constructingFor;

        [NonSerialized] private GameObject _gameObject;
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool EnabledState;
        [NonSerialized] internal bool Started;
        [NonSerialized] internal bool IsBeingDestroyed;

        public Component()
        {
            _gameObject = _constructingFor;
            _constructingFor = null;
        }

        internal static Component Create(Type type, GameObject gameObject)
        {
            _constructingFor = gameObject;
            try
            {
                var component = (Component)Activator.CreateInstance(type, true);
                component._gameObject = gameObject;
                return component;
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                _constructingFor = null;
            }
        }

        internal void Attach(GameObject gameObject)
        {
            _gameObject = gameObject;
        }

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.TransformCore; }
        }

        internal override string NameCore
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var c in Engine.ComponentsInChildren(_gameObject, typeof(T), includeInactive))
            {
                return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            foreach (var c in Engine.ComponentsInChildren(_gameObject, typeof(T), includeInactive))
            {
                result.Add((T)(object)c);
            }
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; (object)t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                Engine.RefreshComponent(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return EnabledState; }
        }
    }
}
