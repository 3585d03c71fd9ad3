// Stand-in for the Composite (Prism) event aggregator that the host shell ships:
// IEventAggregator, EventAggregator, EventBase and CompositePresentationEvent<T>.
// Events are delivered synchronously to every subscriber, in the order they subscribed.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _Events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_Events)
            {
                EventBase existing;
                if (!_Events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _Events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _Subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// This stub keeps a strong reference to each subscriber and returns nothing. The Prism
        /// event returns a SubscriptionToken and, by default, holds the subscriber only by a weak
        /// reference.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_Subscribers)
            {
                _Subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_Subscribers)
            {
                _Subscribers.Remove(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_Subscribers)
            {
                subscribers = _Subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}
