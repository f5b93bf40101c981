// Stand-in for MvvmLight's GalaSoft.MvvmLight.Messaging, which no package registry serves:
// only the members that ELVABEX C5 calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Hands each message sent to every action registered for its type.
    /// </summary>
    public class Messenger
    {
        private static readonly Messenger defaultMessenger = new Messenger();
        private readonly Dictionary<Type, List<Delegate>> actions = new Dictionary<Type, List<Delegate>>();
        private readonly object locker = new object();

        public static Messenger Default { get { return defaultMessenger; } }

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (locker)
            {
                if (!actions.ContainsKey(typeof(TMessage)))
                    actions[typeof(TMessage)] = new List<Delegate>();
                actions[typeof(TMessage)].Add(action);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Delegate> registered;
            lock (locker)
            {
                if (!actions.TryGetValue(typeof(TMessage), out registered))
                    return;
                registered = registered.ToList();
            }
            foreach (Action<TMessage> action in registered)
                action(message);
        }
    }

    /// <summary>
    /// A message that carries a content.
    /// </summary>
    public class GenericMessage<T>
    {
        public GenericMessage(T content)
        {
            Content = content;
        }

        public T Content { get; private set; }
    }
}
