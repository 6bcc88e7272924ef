/*
 * Routes typed messages through named queues held by the singleton Instance. A queue must be made
 * with CreateQueue before it can take subscribers. AddSubscriber registers a subscriber with the
 * message types it wants. SendMessage then delivers each message synchronously, on the sender's
 * thread, to every matching subscriber in the order they were added. One lock guards the queue
 * table.
 */
using System;
using System.Collections.Generic;

namespace GarroTix.Core
{
    /// <summary>
    /// A message on a queue: who sent it, its kind and what it carries.
    /// </summary>
    public class Message
    {
        public Message(object sender, int type, object obj)
        {
            Sender = sender;
            MessageType = type;
            MessageObject = obj;
        }

        public object Sender { get; private set; }

        public int MessageType { get; private set; }

        public object MessageObject { get; private set; }
    }

    public interface IMessageSubscriber
    {
        void OnMessage(string queueName, Message msg);
    }

    /// <summary>
    /// Names of the queues the combat uses.
    /// </summary>
    public static class SystemQueues
    {
        public static readonly string NetworkMessages = "NetworkMessages";
        public static readonly string CombatMessages = "CombatMessages";
    }

    /// <summary>
    /// Named queues; a message is delivered at once to each subscriber of its queue whose type
    /// list holds the message's type.
    /// </summary>
    public class MessageBroker
    {
        private static readonly MessageBroker instance = new MessageBroker();

        private readonly Dictionary<string, List<KeyValuePair<IMessageSubscriber, List<int>>>> queues =
            new Dictionary<string, List<KeyValuePair<IMessageSubscriber, List<int>>>>();

        public static MessageBroker Instance
        {
            get { return instance; }
        }

        public void CreateQueue(string name)
        {
            lock (queues)
            {
                if (!queues.ContainsKey(name))
                    queues[name] = new List<KeyValuePair<IMessageSubscriber, List<int>>>();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when CreateQueue was not called for that name. A subscriber
        /// added twice receives each message twice.
        /// </summary>
        public void AddSubscriber(string queue, IMessageSubscriber subscriber, List<int> types)
        {
            lock (queues)
            {
                queues[queue].Add(new KeyValuePair<IMessageSubscriber, List<int>>(subscriber, types));
            }
        }

        public void RemoveAllSubscribers(string queue)
        {
            lock (queues)
            {
                queues[queue].Clear();
            }
        }

        public void SendMessage(string queue, Message msg)
        {
            List<KeyValuePair<IMessageSubscriber, List<int>>> subscribers;
            lock (queues)
            {
                if (!queues.ContainsKey(queue))
                {
                    Logging.Log(LogLevel.WARN, "Message sent to unknown queue " + queue);
                    return;
                }
                // Delivery runs on this copy, outside the lock. Handlers can therefore add or
                // clear subscribers, or send further messages, without disturbing this loop.
                subscribers = new List<KeyValuePair<IMessageSubscriber, List<int>>>(queues[queue]);
            }
            foreach (var subscriber in subscribers)
            {
                if (subscriber.Value.Contains(msg.MessageType))
                    subscriber.Key.OnMessage(queue, msg);
            }
        }

        /// <summary>
        /// The enum's numeric value becomes the message type, so it must match the ints in the
        /// subscribers' lists; for example, EnemyKilled is 1.
        /// </summary>
        public void SendMessage(string queue, object sender, Enum type, object data)
        {
            SendMessage(queue, new Message(sender, Convert.ToInt32(type), data));
        }
    }
}
