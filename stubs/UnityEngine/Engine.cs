// Stand-in for UnityEngine (engine core): the engine's inner state (live objects, messages by name, activation, destruction, coroutines, Invoke, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Engine
    {
        private sealed class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
        }

        private const BindingFlags DeclaredInstance =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Animator> Animators = new List<Animator>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        // Above zero inside PlayerLoop.Build and Instantiate: Awake/OnEnable/OnDisable wait for the end.
        internal static int DeferDepth;

        internal static void Register(GameObject go)
        {
            GameObjects.Add(go);
        }

        internal static void Register(Component component)
        {
            if (component is Behaviour behaviour)
            {
                Behaviours.Add(behaviour);
            }
            if (component is Animator animator)
            {
                Animators.Add(animator);
            }
        }

        // ---- Messages ----

        // The most derived parameterless method of that name, private and inherited ones included.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (Methods.TryGetValue(key, out var found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(DeclaredInstance))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            Methods[key] = found;
            return found;
        }

        internal static object Call(MethodInfo method, object target)
        {
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static void Message(Component component, string name)
        {
            var method = FindMethod(component.GetType(), name);
            if (method != null)
            {
                Call(method, component);
            }
        }

        internal static void SendMessage(GameObject go, string methodName)
        {
            bool received = false;
            foreach (var component in go.Components.ToArray())
            {
                if (!(component is MonoBehaviour) || component.IsDestroyed)
                {
                    continue;
                }
                var method = FindMethod(component.GetType(), methodName);
                if (method != null)
                {
                    received = true;
                    Call(method, component);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- Activation ----

        // Brings one component in line with its object's state: Awake once, then OnEnable/OnDisable.
        internal static void RefreshComponent(Component component)
        {
            if (DeferDepth > 0 || component.IsDestroyed || component.IsBeingDestroyed)
            {
                return;
            }
            var go = component.gameObject;
            if (go.IsBeingDestroyed || go.IsAsset)
            {
                return;
            }
            Apply(component);
        }

        private static void Apply(Component component)
        {
            var go = component.gameObject;
            bool active = go.activeInHierarchy;
            if (active && !component.Awoken)
            {
                component.Awoken = true;
                Message(component, "Awake");
                if (component.IsDestroyed || component.IsBeingDestroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool enable = active && component is Behaviour behaviour && behaviour.enabled;
            if (enable && !component.EnabledState)
            {
                component.EnabledState = true;
                Message(component, "OnEnable");
            }
            else if (!enable && component.EnabledState)
            {
                component.EnabledState = false;
                Message(component, "OnDisable");
            }
            if (!active && component.Awoken && component is MonoBehaviour mono)
            {
                StopCoroutines(mono);
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            if (DeferDepth > 0 || root.IsDestroyed || root.IsBeingDestroyed)
            {
                return;
            }
            if (root.IsAsset)
            {
                StopTicking(root.transform);
                return;
            }
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            foreach (var go in objects)
            {
                if (go.IsDestroyed || go.IsBeingDestroyed || go.IsAsset)
                {
                    continue;
                }
                foreach (var component in go.Components.ToArray())
                {
                    if (!component.IsDestroyed && !component.IsBeingDestroyed && !go.IsBeingDestroyed)
                    {
                        Apply(component);
                    }
                }
            }
        }

        // A scene object moved under a prefab becomes an asset: it gets no more messages.
        private static void StopTicking(Transform t)
        {
            foreach (var component in t.gameObject.Components)
            {
                component.EnabledState = false;
            }
            foreach (var child in t.Children)
            {
                StopTicking(child);
            }
        }

        internal static void RefreshAll()
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (!go.IsDestroyed && (object)go.transform.parent == null)
                {
                    RefreshTree(go);
                }
            }
        }

        private static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (var child in t.Children)
            {
                Collect(child, into);
            }
        }

        // ---- Destruction ----

        internal static void QueueDestroy(Object obj)
        {
            if (!DestroyQueue.Contains(obj))
            {
                DestroyQueue.Add(obj);
            }
        }

        internal static void ProcessDestroyQueue()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    obj.IsDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.IsBeingDestroyed)
            {
                return;
            }
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            bool messages = !root.IsAsset;
            foreach (var go in objects)
            {
                go.IsBeingDestroyed = true;
            }
            if (messages)
            {
                foreach (var go in objects)
                {
                    foreach (var component in go.Components.ToArray())
                    {
                        if (component.EnabledState && !component.IsDestroyed)
                        {
                            component.EnabledState = false;
                            Message(component, "OnDisable");
                        }
                    }
                }
                foreach (var go in objects)
                {
                    foreach (var component in go.Components.ToArray())
                    {
                        if (component.Awoken && !component.IsDestroyed)
                        {
                            component.IsBeingDestroyed = true;
                            Message(component, "OnDestroy");
                        }
                    }
                }
            }
            foreach (var go in objects)
            {
                foreach (var component in go.Components)
                {
                    component.IsBeingDestroyed = true;
                    component.IsDestroyed = true;
                    if (component is MonoBehaviour mono)
                    {
                        StopCoroutines(mono);
                    }
                }
                go.IsDestroyed = true;
            }
            root.transform.DetachFromParent();
        }

        private static void DestroyComponent(Component component)
        {
            if (component.IsBeingDestroyed)
            {
                return;
            }
            component.IsBeingDestroyed = true;
            var go = component.gameObject;
            if (!go.IsAsset)
            {
                if (component.EnabledState)
                {
                    component.EnabledState = false;
                    Message(component, "OnDisable");
                }
                if (component.Awoken)
                {
                    Message(component, "OnDestroy");
                }
            }
            component.IsDestroyed = true;
            go.Components.Remove(component);
            if (component is MonoBehaviour mono)
            {
                StopCoroutines(mono);
            }
        }

        // Scene load: everything outside DontDestroyOnLoad and the assets.
        internal static void DestroySceneObjects()
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (!go.IsDestroyed && (object)go.transform.parent == null && !go.IsPrefabRoot && !go.IsDontDestroyRoot)
                {
                    DestroyGameObject(go);
                }
            }
            GameObjects.RemoveAll(g => g.IsDestroyed);
        }

        // ---- Coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            var go = owner.gameObject;
            if (!Object.IsAlive(owner) || go.IsAsset || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines)
            {
                if (coroutine.Owner == (object)owner)
                {
                    coroutine.Stop();
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
        {
            Invokes.Add(new PendingInvoke { Owner = owner, Method = methodName, Time = UnityEngine.Time.time + time });
        }

        private static void RunInvokes()
        {
            var due = Invokes.FindAll(i => UnityEngine.Time.time >= i.Time);
            Invokes.RemoveAll(i => due.Contains(i));
            foreach (var invoke in due)
            {
                if (!Object.IsAlive(invoke.Owner))
                {
                    continue;
                }
                var method = FindMethod(invoke.Owner.GetType(), invoke.Method);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invoke.Owner.GetType().Name + "." + invoke.Method + " couldn't be called.");
                    continue;
                }
                Call(method, invoke.Owner);
            }
        }

        private static void RunCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.IsReady)
                {
                    coroutine.Step();
                }
            }
        }

        private static void RunEndOfFrameCoroutines()
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.WaitsForEndOfFrame)
                {
                    coroutine.Step();
                }
            }
        }

        // ---- Find ----

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (go.IsDestroyed || go.IsAsset || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (var component in go.Components.ToArray())
                {
                    if (!component.IsDestroyed && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        /// <summary>
        /// A tag that is not defined just yields no objects here, unlike Unity, which throws a
        /// UnityException for it.
        /// </summary>
        internal static IEnumerable<GameObject> FindWithTag(string tag)
        {
            foreach (var go in GameObjects.ToArray())
            {
                if (!go.IsDestroyed && !go.IsAsset && go.activeInHierarchy && go.tag == tag)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject root, Type type, bool includeInactive)
        {
            var objects = new List<GameObject>();
            CollectForSearch(root.transform, includeInactive, objects);
            foreach (var go in objects)
            {
                foreach (var component in go.Components.ToArray())
                {
                    if (!component.IsDestroyed && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        private static void CollectForSearch(Transform t, bool includeInactive, List<GameObject> into)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            into.Add(t.gameObject);
            foreach (var child in t.Children)
            {
                CollectForSearch(child, includeInactive, into);
            }
        }

        // ---- Frame ----

        internal static void RunStarts()
        {
            for (int i = 0; i < Behaviours.Count; i++)
            {
                var behaviour = Behaviours[i];
                if (behaviour.IsDestroyed || !behaviour.EnabledState || behaviour.Started)
                {
                    continue;
                }
                behaviour.Started = true;
                var method = FindMethod(behaviour.GetType(), "Start");
                if (method != null && Call(method, behaviour) is IEnumerator routine && behaviour is MonoBehaviour mono)
                {
                    StartCoroutine(mono, routine);
                }
            }
        }

        internal static void Tick(string message)
        {
            int count = Behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                var behaviour = Behaviours[i];
                if (behaviour.IsDestroyed || !behaviour.EnabledState || !behaviour.Started)
                {
                    continue;
                }
                var method = FindMethod(behaviour.GetType(), message);
                if (method != null)
                {
                    Call(method, behaviour);
                }
            }
        }

        internal static void RunDelayed()
        {
            RunInvokes();
            RunCoroutines();
        }

        internal static void TickAnimators()
        {
            foreach (var animator in Animators.ToArray())
            {
                if (!animator.IsDestroyed && animator.EnabledState)
                {
                    animator.Advance(UnityEngine.Time.deltaTime);
                }
            }
        }

        internal static void EndOfFrame()
        {
            RunEndOfFrameCoroutines();
            ProcessDestroyQueue();
            GameObjects.RemoveAll(g => g.IsDestroyed);
            Behaviours.RemoveAll(b => b.IsDestroyed);
            Animators.RemoveAll(a => a.IsDestroyed);
            Coroutines.RemoveAll(c => c.Done);
        }

        internal static void Reset()
        {
            DeferDepth = 0;
            // OnDestroy may create objects (e.g. an event dispatcher): destroy until none is left
            while (GameObjects.Exists(go => !go.IsDestroyed))
            {
                foreach (var go in GameObjects.ToArray())
                {
                    if (!go.IsDestroyed && (object)go.transform.parent == null)
                    {
                        DestroyGameObject(go);
                    }
                }
            }
            foreach (var coroutine in Coroutines)
            {
                coroutine.Stop();
            }
            GameObjects.Clear();
            Behaviours.Clear();
            Animators.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            DestroyQueue.Clear();
        }
    }
}
