using System;
using System.Collections.Generic;
using System.Threading;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using PeerLink;

namespace GarroTix
{
    /// <summary>
    /// Runs the program as one node of a networked combat, linked to the other node on
    /// 127.0.0.1:port. MasterClient: "master" holds the combat and performs what its client sends;
    /// "client" plays both teams and gets the master's model after each action. Multiplayer:
    /// "host" starts the combat and hands it over (Combat.Continue); "join" receives it. The node
    /// that starts listens, the other connects. Each node prints the state after each model update
    /// and runs until it receives the end of the combat, its input closes or the link closes.
    /// </summary>
    public class NetworkGame : IMessageSubscriber
    {
        public static readonly List<string> Roles = new List<string>(new string[] { "master", "client", "host", "join" });

        private const int ConnectTimeoutMs = 30000;

        private readonly ManualResetEvent done = new ManualResetEvent(false);

        /// <summary>
        /// Arguments: role port [campaign] [level].
        /// </summary>
        public int Run(string[] args)
        {
            string role = args[0];
            int port = Convert.ToInt32(args[1]);
            string campaign = args.Length > 2 ? args[2] : GameStarter.DefaultCampaign;
            string level = args.Length > 3 ? args[3] : GameStarter.DefaultLevel;
            bool starts = role == "master" || role == "host";
            Combat.CombatType = role == "master" || role == "client" ? CombatTypes.MasterClient : CombatTypes.Multiplayer;
            Combat.Master = role == "master";
            Combat.NodeId = role;
            GameStarter starter = new GameStarter();
            starter.Init();
            GameModel model = null;
            if (starts)
            {
                // The client plays both teams; in Multiplayer each peer plays one.
                starter.NetworkIds = role == "master" ? new string[] { "client", "client" } : new string[] { "host", "join" };
                model = starter.StartCombat(campaign, level);
                Program.Print(model);
            }
            else
            {
                // A synced model is made whole from this level (GameModel.AfterSynchronization).
                LevelStorage.Instance.LoadData(campaign, level);
                Combat.SubscribeMessages();
            }
            Peer peer = starts ? Peer.Listen(port) : Peer.Connect(port, ConnectTimeoutMs);
            NetworkConnection connection = new NetworkConnection(peer);
            connection.Subscribe();
            MessageBroker.Instance.AddSubscriber(SystemQueues.CombatMessages, this, new List<int>(new int[] { (int)CombatMessages.ModelUpdated }));
            // After the combat's own subscriber, which loads the received model.
            MessageBroker.Instance.AddSubscriber(SystemQueues.NetworkMessages, this, new List<int>(new int[] { (int)NetworkMessages.ReceiveSyncModel }));
            if (role == "master")
                model.Send();
            else if (role == "host")
                Combat.Continue();
            new Thread(() => { connection.ReceiveAll(); done.Set(); }) { IsBackground = true }.Start();
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.WaitOne();
            peer.Dispose();
            return 0;
        }

        /// <summary>
        /// Prints each model update. A node ends on a finished model that it receives; the node
        /// that sends it (after its own update) ends when the other node leaves.
        /// </summary>
        public void OnMessage(string queueName, Message message)
        {
            if (queueName == SystemQueues.CombatMessages)
                Program.Print(Combat.Model);
            else if (Combat.State == CombatState.Finished || Combat.State == CombatState.Draw)
                done.Set();
        }
    }
}
