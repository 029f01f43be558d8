// Stand-in for the navigation suite's event mediator (Torrimex.Navsuite.EventMediator and
// EventMediatorInterface): subscribers mark methods with [EventHandler(typeof(SomeEvent))], and
// publishing an event calls each such method with the event's value.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrimex.Navsuite.EventMediatorInterface
{
    /// <summary>
    /// Marks a subscriber method as the handler of one publishable event type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(Type prEventType)
        {
            EventType = prEventType;
        }

        public Type EventType { get; private set; }
    }
}

namespace Torrimex.Navsuite.EventMediator
{
    using Torrimex.Navsuite.EventMediatorInterface;

    public static class EventMediatorFacade
    {
        private static readonly List<KeyValuePair<object, BindingFlags>> _subscribers = new List<KeyValuePair<object, BindingFlags>>();

        /// <summary>
        /// Adds a subscriber; with prIncludeNonPublic its private handler methods count too.
        /// </summary>
        public static void Subscribe(object prSubscriber, bool prIncludeNonPublic)
        {
            BindingFlags _flags = BindingFlags.Instance | BindingFlags.Public | (prIncludeNonPublic ? BindingFlags.NonPublic : 0);
            lock (_subscribers)
            {
                _subscribers.Add(new KeyValuePair<object, BindingFlags>(prSubscriber, _flags));
            }
        }

        public static void Unsubscribe(object prSubscriber)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => ReferenceEquals(s.Key, prSubscriber));
            }
        }

        /// <summary>
        /// Calls every subscribed method marked with the event's type. A handler whose parameter
        /// takes the event gets the event; otherwise it gets the event's public field or property
        /// of the parameter's type (e.g. the new noise filter of a noise filter event).
        /// </summary>
        public static void Publish(object prEvent)
        {
            List<KeyValuePair<object, BindingFlags>> _copy;
            lock (_subscribers)
            {
                _copy = new List<KeyValuePair<object, BindingFlags>>(_subscribers);
            }

            foreach (KeyValuePair<object, BindingFlags> _subscriber in _copy)
            {
                foreach (MethodInfo _method in _subscriber.Key.GetType().GetMethods(_subscriber.Value))
                {
                    EventHandlerAttribute _attribute = (EventHandlerAttribute)Attribute.GetCustomAttribute(_method, typeof(EventHandlerAttribute));
                    if (_attribute != null && _attribute.EventType == prEvent.GetType())
                    {
                        _method.Invoke(_subscriber.Key, new object[] { ValueFor(prEvent, _method.GetParameters()[0].ParameterType) });
                    }
                }
            }
        }

        private static object ValueFor(object prEvent, Type prParameterType)
        {
            if (prParameterType.IsInstanceOfType(prEvent))
            {
                return prEvent;
            }
            foreach (FieldInfo _field in prEvent.GetType().GetFields())
            {
                if (_field.FieldType == prParameterType)
                {
                    return _field.GetValue(prEvent);
                }
            }
            foreach (PropertyInfo _property in prEvent.GetType().GetProperties())
            {
                if (_property.PropertyType == prParameterType)
                {
                    return _property.GetValue(prEvent, null);
                }
            }
            throw new ArgumentException("Event " + prEvent.GetType().Name + " has no value of type " + prParameterType.Name);
        }
    }
}

namespace Torrimex.Navsuite.EventMediatorPublishableEvents
{
    public class SystemLanguageChangedEventArgs : EventArgs
    {
        public SystemLanguageChangedEventArgs(string prLanguage)
        {
            Language = prLanguage;
        }

        public string Language { get; private set; }
    }
}
