using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Zalbefen
{
    /// <summary>
    /// Provides the single default <see cref="MessageBus"/> instance.
    /// </summary>
    public static class MessageBus
    {
        private static readonly ConcurrentDictionary<string, IMessageBus> busses = new ConcurrentDictionary<string, IMessageBus>();

        /// <summary>
        /// Gets the single default <see cref="IMessageBus"/> instance.
        /// </summary>
        public static IMessageBus Default { get; private set; }

        static MessageBus()
        {
            Default = new DefaultMessageBus();
        }

        /// <summary>
        /// A null or empty name maps to the default bus; any other name creates a plain,
        /// non-replaying bus on first use.
        /// </summary>
        public static IMessageBus ByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return Default;

            return busses.GetOrAdd(name, _ => new DefaultMessageBus());
        }

        /// <summary>
        /// Create fails if the name is already taken, including a bus that ByName created earlier,
        /// so a buffered bus must be created before anyone looks it up.
        /// </summary>
        public static IMessageBus Create(string name, int bufferSize = 0)
        {
            // With a positive buffer size, late subscribers receive the last bufferSize messages;
            // otherwise they only see messages sent after subscribing.
            var messageBus = bufferSize > 0 ? new DefaultMessageBus(new ReplaySubject<object>(bufferSize)) : new DefaultMessageBus();
            if (!busses.TryAdd(name, messageBus))
                throw new InvalidOperationException("Named message bus exists already.");

            return messageBus;
        }

        #region Default message bus convenience methods
        /// <summary>
        /// Sends a message to all listening subscribers.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="message"></param>
        public static void Send<T>(T message)
        {
            Default.Send<T>(message);
        }

        /// <summary>
        /// Sends a message to all listening subscribers.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">Name of the message.</param>
        /// <param name="message"></param>
        public static void Send<T>(string name, T message)
        {
            Default.Send<T>(name, message);
        }

        /// <summary>
        /// Listens to messages of the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IObservable<T> Listen<T>()
        {
            return Default.Listen<T>();
        }

        /// <summary>
        /// Listens to the specified named messages of the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">Name of the message.</param>
        /// <returns></returns>
        public static IObservable<T> Listen<T>(string name)
        {
            return Default.Listen<T>(name);
        }
        #endregion

        private sealed class DefaultMessageBus : IMessageBus
        {
            private readonly ISubject<object> messages;

            public DefaultMessageBus() : this(new Subject<object>())
            {
            }

            public DefaultMessageBus(ISubject<object> messages)
            {
                this.messages = messages;
            }

            public void Send<T>(T message)
            {
                messages.OnNext(message);
            }

            public void Send<T>(string name, T message)
            {
                // Named messages travel wrapped in a name and value pair, so Listen<T>() without a
                // name never sees them unless T matches that pair type.
                messages.OnNext(new Tuple<string, object>(name, message));
            }

            public IObservable<T> Listen<T>()
            {
                // Type filtering includes subclasses, so listening for a base type also receives
                // derived messages.
                return messages.OfType<T>();
            }

            public IObservable<T> Listen<T>(string name)
            {
                // Both the name and the runtime type must match; a named message whose value is
                // null fails the type test and is dropped.
                return messages.OfType<Tuple<string, object>>().Where(t => t.Item1 == name && t.Item2 is T).Select(t => (T)t.Item2);
            }
        }
    }
}
