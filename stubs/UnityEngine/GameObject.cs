// Stand-in for UnityEngine (engine core): GameObject, a named holder of components in the transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal Transform TransformCore;
        internal bool ActiveSelfCore = true;
        internal bool IsPrefabRoot;
        internal bool IsDontDestroyRoot;
        internal bool IsBeingDestroyed;
        private string _tag = "Untagged";

        public GameObject(string name, params Type[] components)
            : this(name, false, Array.Exists(components ?? Type.EmptyTypes, t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            if (components != null)
            {
                foreach (var type in components)
                {
                    if (!typeof(Transform).IsAssignableFrom(type))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        internal GameObject(string name, bool prefabRoot, bool rectTransform)
        {
            this.name = name;
            IsPrefabRoot = prefabRoot;
            TransformCore = rectTransform ? new RectTransform() : new Transform();
            TransformCore.Attach(this);
            Components.Add(TransformCore);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return TransformCore; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return ActiveSelfCore; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = TransformCore; (object)t != null; t = t.parent)
                {
                    if (!t.gameObject.ActiveSelfCore)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any int is stored here. Unity's layer setter rejects values outside 0 to 31 with an
        /// error and keeps the old layer.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return _tag; }
            // Any string is stored, so a tag that is not defined still works in this stub, unlike
            // Unity, which throws for a tag missing from the project's tag list.
            set { _tag = value; }
        }

        // An asset (prefab or a child of one): outside every scene.
        internal bool IsAsset
        {
            get { return TransformCore.RootCore.gameObject.IsPrefabRoot; }
        }

        public void SetActive(bool value)
        {
            if (ActiveSelfCore == value)
            {
                return;
            }
            ActiveSelfCore = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(TransformCore is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return TransformCore;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var required = require.m_Type0;
                if (required != null && !required.IsAbstract && !required.IsInterface && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            var component = Component.Create(componentType, this);
            Components.Add(component);
            Engine.Register(component);
            Engine.RefreshComponent(component);
            return component;
        }

        private void ReplaceTransform(Transform replacement)
        {
            var old = TransformCore;
            replacement.Attach(this);
            replacement.TakeOver(old);
            Components[Components.IndexOf(old)] = replacement;
            TransformCore = replacement;
            old.IsDestroyed = true;
        }

        public T GetComponent<T>()
        {
            var c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in Components)
            {
                if (!c.IsDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var c in Components)
            {
                if (!c.IsDestroyed && c is T t)
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            foreach (var c in Engine.ComponentsInChildren(this, typeof(T), includeInactive))
            {
                result.Add((T)(object)c);
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            Engine.SendMessage(this, methodName);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.FindWithTag(tag))
            {
                return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return new List<GameObject>(Engine.FindWithTag(tag)).ToArray();
        }
    }
}
