/*
 * Delivers events to handler methods through reflection, keyed by each event's exact runtime type.
 * Handlers are registered as target-and-method pairs. An event is delivered either at once or,
 * when deferred, from a queue that Update drains on a later frame. A lazily created instance that
 * survives scene loads holds both the handler table and the queue. Handlers whose Unity object has
 * been destroyed are dropped when an event next reaches them. Handlers marked OnlyIfEnabled are
 * skipped while their Behaviour is inactive. Exceptions thrown by one handler are logged and do
 * not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ExEvent
{
    public class EventDispatcher : MonoBehaviour
    {
        /// <summary>
        /// IsRemoved lets a handler that is unregistered mid-dispatch be skipped. Otherwise the
        /// loop's snapshot would still call it.
        /// </summary>
        private sealed class Handler
        {
            public object Target;
            public MethodInfo Method;
            public bool OnlyIfEnabled;
            public bool IsRemoved;
        }

        private struct QueuedEvent
        {
            public BaseEvent Event;
            /// <summary>
            /// Frame holds Time.frameCount from when the event was queued, so Update delivers it
            /// only on a later frame.
            /// </summary>
            public int Frame;
        }

        private static EventDispatcher _instance;

        private readonly Dictionary<Type, List<Handler>> _handlers = new Dictionary<Type, List<Handler>>();
        private readonly List<QueuedEvent> _queue = new List<QueuedEvent>();

        /// <summary>
        /// Set when the current instance is destroyed, and cleared again when the Instance getter
        /// creates a replacement.
        /// </summary>
        public static bool IsDestroyed { get; private set; }

        public static EventDispatcher Instance
        {
            get
            {
                // Unity's overloaded == also reports a destroyed instance as null, so a fresh
                // dispatcher object is created in that case too.
                if (_instance == null)
                {
                    var go = new GameObject("EventDispatcher");
                    // Keeps the handler table and the queue alive across scene loads.
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<EventDispatcher>();
                    IsDestroyed = false;
                }

                return _instance;
            }
        }

        public void Call(BaseEvent e, bool deferred)
        {
            if (deferred)
            {
                // A deferred event is only queued here, and no handler runs during this call.
                _queue.Add(new QueuedEvent { Event = e, Frame = Time.frameCount });
                return;
            }

            List<Handler> handlers;
            // The lookup uses the exact runtime type, so handlers registered for a base event type
            // do not receive subclass events. An event type with no handlers is dropped silently.
            if (!_handlers.TryGetValue(e.GetType(), out handlers))
            {
                return;
            }

            var args = new object[] { e };
            // Walks a copy of the list so handlers can register or unregister during delivery. A
            // handler added mid-dispatch first hears the next event.
            foreach (Handler handler in handlers.ToArray())
            {
                if (handler.IsRemoved)
                {
                    continue;
                }

                var unityTarget = handler.Target as UnityEngine.Object;
                // A reference that is set, yet compares equal to null under Unity's ==, means the
                // target object was destroyed. The handler is then removed for good.
                if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
                {
                    handler.IsRemoved = true;
                    handlers.Remove(handler);
                    continue;
                }

                var behaviour = handler.Target as Behaviour;
                // A skipped handler stays registered and resumes once its Behaviour is active and
                // enabled again. Targets that are not Behaviours ignore the flag.
                if (handler.OnlyIfEnabled && behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }

                try
                {
                    // DoNotWrapExceptions lets the handler's own exception reach the catch block
                    // instead of a TargetInvocationException wrapper.
                    handler.Method.Invoke(handler.Target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
                catch (Exception ex)
                {
                    // A failing handler is logged, and the remaining handlers still run.
                    Debug.LogException(ex);
                }
            }
        }

        public void CallAsync(BaseEvent e)
        {
            Call(e, true);
        }

        public void RegisterMessageHandler(Type evt, bool onlyIfEnabled, object target, MethodInfo method)
        {
            List<Handler> handlers;
            if (!_handlers.TryGetValue(evt, out handlers))
            {
                handlers = new List<Handler>();
                _handlers.Add(evt, handlers);
            }

            // A repeated registration of the same target and method is ignored, even when
            // onlyIfEnabled differs, so the first flag wins.
            if (Find(handlers, target, method) != null)
            {
                return;
            }

            handlers.Add(new Handler { Target = target, Method = method, OnlyIfEnabled = onlyIfEnabled });
        }

        public void UnregisterMessageHandler(Type evt, object target, MethodInfo method)
        {
            List<Handler> handlers;
            if (!_handlers.TryGetValue(evt, out handlers))
            {
                return;
            }

            Handler handler = Find(handlers, target, method);
            if (handler == null)
            {
                return;
            }

            // The handler is flagged before removal so that any dispatch loop already holding a
            // snapshot skips it.
            handler.IsRemoved = true;
            handlers.Remove(handler);
        }

        /// <summary>
        /// Matches the target by reference rather than Equals, and the method by MethodInfo
        /// equality.
        /// </summary>
        private static Handler Find(List<Handler> handlers, object target, MethodInfo method)
        {
            foreach (Handler handler in handlers)
            {
                if (ReferenceEquals(handler.Target, target) && handler.Method == method)
                {
                    return handler;
                }
            }

            return null;
        }

        // Delivers the events queued by CallAsync on an earlier frame; those queued meanwhile wait for the next one.
        private void Update()
        {
            int frame = Time.frameCount;
            int ready = 0;
            // Frames in the queue never decrease, so counting stops at the first event queued
            // during the current frame.
            while (ready < _queue.Count && _queue[ready].Frame < frame)
            {
                ready++;
            }

            if (ready == 0)
            {
                return;
            }

            // Ready events are copied out and removed before any handler runs. Events that
            // handlers queue during this loop stay for a later frame.
            List<QueuedEvent> events = _queue.GetRange(0, ready);
            _queue.RemoveRange(0, ready);
            foreach (QueuedEvent queued in events)
            {
                // Each ready event is delivered as an immediate call, with the same filtering and
                // error logging.
                Call(queued.Event, false);
            }
        }

        private void OnDestroy()
        {
            // A destroyed object that is not the current instance leaves the flag unchanged.
            if (ReferenceEquals(_instance, this))
            {
                IsDestroyed = true;
            }
        }
    }
}
