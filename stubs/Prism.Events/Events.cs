// Stand-in for Prism.Events (Prism is not served here): a small working replacement of the
// members the Dock calls. Events are delivered synchronously on the publisher's thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>Hands out one event instance per event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase ev))
                {
                    ev = new TEventType();
                    _events[typeof(TEventType)] = ev;
                }
                return (TEventType)ev;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void AddSubscriber(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscribers) _subscribers.Add(action);
        }

        protected Delegate[] GetSubscribers()
        {
            lock (_subscribers) return _subscribers.ToArray();
        }
    }

    /// <summary>Event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => AddSubscriber(action);

        public void Publish()
        {
            foreach (Delegate d in GetSubscribers())
                ((Action)d)();
        }
    }

    /// <summary>Event with a payload of type <typeparamref name="TPayload"/>.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => AddSubscriber(action);

        public void Publish(TPayload payload)
        {
            foreach (Delegate d in GetSubscribers())
                ((Action<TPayload>)d)(payload);
        }
    }
}
