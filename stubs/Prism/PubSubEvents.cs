// Stand-in for Prism 5 (Microsoft.Practices.Prism.PubSubEvents): an event aggregator with synchronous publication.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.PubSubEvents
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    this.events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Prism 5's Subscribe returns a SubscriptionToken and by default holds the action through
        /// a weak reference. This stub returns nothing and keeps a strong reference until
        /// Unsubscribe removes that same delegate.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (this.subscribers)
            {
                this.subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.subscribers)
            {
                this.subscribers.Remove(subscriber);
            }
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> current;
            lock (this.subscribers)
            {
                current = this.subscribers.ToList();
            }

            foreach (var subscriber in current)
            {
                subscriber(payload);
            }
        }
    }
}
