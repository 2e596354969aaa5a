/*
 * Marks a method as a handler of the given event type. A method may carry several of these
 * attributes, one per event type.
 */
using System;

namespace ExEvent
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ExEventHandler : Attribute
    {
        public Type Event { get; private set; }
        public bool OnlyIfEnabled { get; set; }

        public ExEventHandler(Type evt)
        {
            Event = evt;
        }
    }
}
