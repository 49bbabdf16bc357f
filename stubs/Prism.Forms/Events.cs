// Stand-in for Prism 7.x Prism.Events: one shared event per type; subscribers are held weakly and called on the
// publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public sealed class SubscriptionToken
    {
        internal SubscriptionToken()
        {
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        sealed class Subscription
        {
            public WeakReference Target;
            public MethodInfo Method;

            public bool Matches(Action<TPayload> action) => Method == action.Method && Target.Target == action.Target;

            // Null once the subscriber has been collected.
            public Action<TPayload> GetAction()
            {
                var target = Target.Target;
                if (Method.IsStatic)
                    return (Action<TPayload>)Method.CreateDelegate(typeof(Action<TPayload>));
                return target == null ? null : (Action<TPayload>)Method.CreateDelegate(typeof(Action<TPayload>), target);
            }
        }

        readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            // A null action fails here with NullReferenceException, whereas Prism throws
            // ArgumentNullException.
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Target = new WeakReference(action.Target), Method = action.Method });
            // This token is not linked to the subscription and cannot unsubscribe it, unlike
            // Prism, whose Unsubscribe overload for a token removes the subscription it
            // identifies.
            return new SubscriptionToken();
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
            {
                var subscription = _subscriptions.FirstOrDefault(s => s.Matches(subscriber));
                if (subscription != null)
                    _subscriptions.Remove(subscription);
            }
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions.ToList())
                {
                    var action = subscription.GetAction();
                    if (action == null)
                        _subscriptions.Remove(subscription);
                    else
                        actions.Add(action);
                }
            }
            foreach (var action in actions)
                action(payload);
        }
    }
}
