using System;

namespace Zalbefen
{
    /// <summary>
    /// A <see cref="IMessageBus"/> acts as a central broker to publish messages on topics and subscribe to those topics.
    /// </summary>
    public interface IMessageBus
    {
        /// <summary>
        /// Publishes the specified message.
        /// </summary>
        /// <typeparam name="T">The message to publish.</typeparam>
        /// <param name="message">The message.</param>
        void Send<T>(T message);

        /// <summary>
        /// Publishes the specified message only to receivers that are listening on that name.
        /// </summary>
        /// <typeparam name="T">The type of message.</typeparam>
        /// <param name="name">The topic name.</param>
        /// <param name="message">The message to publish.</param>
        void Send<T>(string name, T message);

        /// <summary>
        /// Listens on a specific type of message.
        /// </summary>
        /// <typeparam name="T">The type of message.</typeparam>
        /// <returns>All messages sent by the <see cref="Send{T}(T)"/> method.</returns>
        IObservable<T> Listen<T>();

        /// <summary>
        /// Listens on a specific type of message on the given topic.
        /// </summary>
        /// <typeparam name="T">The type of message.</typeparam>
        /// <param name="name">The name of the topic to subscribe.</param>
        /// <returns>All messages sent by the <see cref="Send{T}(string, T)"/> method for the given topic.</returns>
        IObservable<T> Listen<T>(string name);
    }
}
