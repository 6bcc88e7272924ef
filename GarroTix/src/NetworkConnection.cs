using System;
using System.Collections.Generic;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using PeerLink;

namespace GarroTix
{
    /// <summary>
    /// The game's link to the other node: what the combat posts as SendPerformAction (the client's
    /// ActionResolver) or SendSyncModel (the model) goes to it as bytes, and what comes from it is
    /// posted as ReceivePerformAction (the action) or ReceiveSyncModel (the model). A packet is the
    /// message kind in one byte, then the bytes.
    /// </summary>
    public class NetworkConnection : IMessageSubscriber
    {
        private readonly Peer peer;

        public NetworkConnection(Peer peer)
        {
            this.peer = peer;
        }

        /// <summary>
        /// Combat.Reset removes the subscribers, so this comes after the combat is set up.
        /// </summary>
        public void Subscribe()
        {
            List<int> types = new List<int>();
            types.Add((int)NetworkMessages.SendPerformAction);
            types.Add((int)NetworkMessages.SendSyncModel);
            MessageBroker.Instance.AddSubscriber(SystemQueues.NetworkMessages, this, types);
        }

        public void OnMessage(string queueName, Message message)
        {
            byte[] data = message.MessageType == (int)NetworkMessages.SendSyncModel
                ? ((GameModel)message.MessageObject).ToByteArray()
                : ((ActionResolver)message.MessageObject).ToByteArray();
            byte[] packet = new byte[data.Length + 1];
            packet[0] = (byte)message.MessageType;
            data.CopyTo(packet, 1);
            peer.Send(packet);
        }

        /// <summary>
        /// Posts each packet that arrives, under Combat.ActionLocker, and returns when the link
        /// closes.
        /// </summary>
        public void ReceiveAll()
        {
            byte[] packet;
            while ((packet = peer.Receive()) != null)
            {
                byte[] data = new byte[packet.Length - 1];
                Array.Copy(packet, 1, data, 0, data.Length);
                lock (Combat.ActionLocker)
                {
                    if (packet[0] == (byte)NetworkMessages.SendSyncModel)
                        MessageBroker.Instance.SendMessage(SystemQueues.NetworkMessages, this, NetworkMessages.ReceiveSyncModel, GameModel.FromByteArray(data));
                    else
                        MessageBroker.Instance.SendMessage(SystemQueues.NetworkMessages, this, NetworkMessages.ReceivePerformAction, ActionResolver.FromByteArray(data));
                }
            }
        }
    }
}
