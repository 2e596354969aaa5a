/*
 * Base component that connects methods marked with ExEventHandler to the EventDispatcher by
 * reflection. Awake registers each marked method once per attribute, and OnDestroy unregisters
 * them, skipping the work when the dispatcher is already destroyed. Subclasses that override Awake
 * or OnDestroy must call the base versions to keep registration and removal paired.
 */
using System.Reflection;
using UnityEngine;

namespace ExEvent
{
    public class EventBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The flags include private and static methods; GetMethods still does not return private
        /// methods declared on base classes.
        /// </summary>
        private BindingFlags m_bingingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        protected void Unsubscribe(MethodInfo method, ExEventHandler[] attrs)
        {
            if (EventDispatcher.IsDestroyed)
            {
                return;
            }
            
            for (int i = 0; i < attrs.Length; i++)
            {
                EventDispatcher.Instance.UnregisterMessageHandler(attrs[i].Event, this, method);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one does not check EventDispatcher.IsDestroyed before
        /// calling Instance.
        /// </summary>
        protected void Unsubscribe(MethodInfo mi)
        {
            var attrs = (ExEventHandler[])mi.GetCustomAttributes(typeof(ExEventHandler), true);
            for (int i = 0; i < attrs.Length; i++)
            {
                EventDispatcher.Instance.UnregisterMessageHandler(attrs[i].Event, this, mi);
            }
        }
        
        protected virtual void Awake()
        {
            MethodInfo[] m = GetType().GetMethods(m_bingingFlags);
            
            foreach (MethodInfo mi in m)
            {
                var ats = (ExEventHandler[])mi.GetCustomAttributes(typeof(ExEventHandler), true);
                if (ats.Length == 0)
                    continue;

                for (int ei = 0; ei < ats.Length; ei++)
                {
                    // OnlyIfEnabled from the attribute is passed through, so the dispatcher can
                    // tell handlers that should only run while the component is enabled.
                    EventDispatcher.Instance.RegisterMessageHandler(ats[ei].Event, ats[ei].OnlyIfEnabled, this, mi);
                }
            }
        }
        
        /// <summary>
        /// Uses the same method scan as Awake, so every registered handler gets a matching removal.
        /// </summary>
        protected virtual void OnDestroy()
        {
            MethodInfo[] m = GetType().GetMethods(m_bingingFlags);

            foreach (MethodInfo mi in m)
            {
                var ats = (ExEventHandler[]) mi.GetCustomAttributes(typeof(ExEventHandler), true);
                
                if (ats.Length == 0)
                    continue;

                for (int ei = 0; ei < ats.Length; ei++)
                {
                    Unsubscribe(mi, ats);
                }
            }
        }
    }
}
