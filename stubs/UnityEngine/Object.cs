// Stand-in for UnityEngine (engine core): the base engine object with Unity's lifetime rules (a destroyed object equals null), Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastInstanceId;

        private readonly int _instanceId;
        private string _name = "";

        [NonSerialized] internal bool IsDestroyed;

        /// <summary>
        /// IDs here count up from 1 for every object, whereas in Unity objects created at runtime
        /// get negative IDs.
        /// </summary>
        public Object()
        {
            _instanceId = Interlocked.Increment(ref _lastInstanceId);
        }

        public string name
        {
            get { return NameCore; }
            set { NameCore = value; }
        }

        internal virtual string NameCore
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return IsDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return Compare(this, (Object)other);
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public static bool operator ==(Object x, Object y)
        {
            return Compare(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !Compare(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.IsDestroyed;
        }

        private static bool Compare(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return !IsAlive(x);
            }
            if (xNull)
            {
                return !IsAlive(y);
            }
            return ReferenceEquals(x, y);
        }

        // Destroyed at the end of the current frame.
        public static void Destroy(Object obj)
        {
            if (IsAlive(obj))
            {
                Engine.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component component)
            {
                go = component.gameObject;
            }
            if (!IsAlive(go))
            {
                return;
            }
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.IsDontDestroyRoot = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Instantiate(original, parent, true, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Engine.FindObjects(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var o in Engine.FindObjects(typeof(T)))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(Engine.FindObjects(type)).ToArray();
        }
    }
}
