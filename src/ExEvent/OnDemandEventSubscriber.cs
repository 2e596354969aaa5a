/*
 * Base class for objects whose event handlers are found by reflection: any method carrying
 * ExEventHandler attributes is registered with the EventDispatcher singleton for each attribute's
 * event. Subscription does not happen in the constructor. A subclass calls SubscribeToEvents when
 * it wants to start listening, and Unsubscribe or Dispose removes the same methods again. The
 * _subscribed flag makes Unsubscribe do nothing unless SubscribeToEvents has run since the last
 * unsubscribe.
 */
using System;
using System.Reflection;

namespace ExEvent
{
    public abstract class OnDemandEventSubscriber : IDisposable
    {
        /// <summary>
        /// Public and non-public, instance and static methods, so private handlers and those
        /// declared on base classes are all found.
        /// </summary>
        BindingFlags m_bingingFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        bool _subscribed;

        protected OnDemandEventSubscriber()
        {
        }

        protected void SubscribeToEvents()
        {
            _subscribed = true;

            MethodInfo[] methods = GetType().GetMethods(m_bingingFlags);
            foreach (var method in methods)
            {
                //using this to get attributes from all methods and base methods for overridden
                ExEventHandler[] attrs = (ExEventHandler[])method.GetCustomAttributes(typeof(ExEventHandler), true);

                if (attrs.Length == 0)
                    continue;

                for (int i = 0; i < attrs.Length; i++)
                    EventDispatcher.Instance.RegisterMessageHandler(attrs[i].Event, attrs[i].OnlyIfEnabled, this, method);
            }
        }

        protected void Unsubscribe(MethodInfo method, ExEventHandler[] attrs)
        {
            // Skips unregistering once the dispatcher is destroyed, so teardown does not touch
            // Instance.
            if (EventDispatcher.IsDestroyed)
                return;

            for (int i = 0; i < attrs.Length; i++)
                EventDispatcher.Instance.UnregisterMessageHandler(attrs[i].Event, this, method);
        }

        protected void Unsubscribe()
        {
            if (!_subscribed)
                return;

            _subscribed = false;

            MethodInfo[] methods = GetType().GetMethods(m_bingingFlags);
            foreach (var method in methods)
            {
                //using this to get attributes from all methods and base methods for overridden
                ExEventHandler[] attrs = (ExEventHandler[])method.GetCustomAttributes(typeof(ExEventHandler), true);
                if (attrs.Length == 0)
                    continue;

                for (int i = 0; i < attrs.Length; i++)
                    Unsubscribe(method, attrs);
            }
        }

        public virtual void Dispose()
        {
            Unsubscribe();
        }
    }
}
