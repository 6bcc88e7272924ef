/*
 * Unit tests for four core services: the message broker's per-queue, per-type delivery, A* path
 * finding on a small walled grid, CryptoHelper's encrypted and plain document storage, and copying
 * a native buffer into a P2PSessionState struct. The path test chains three helpers. ThreeByThree
 * resets Combat and installs a fresh 3x3 model as Combat.Model. Wall makes one wall solid from
 * both of its sides. FindPath runs AStar between two tile ids and returns its solution. Tile ids
 * run along the second index, so tile (i, j) of the 3x3 grid has id i*3 + j.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using GarroTix.AI;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using ManagedSteam.SteamTypes;
using Xunit;

namespace GarroTix.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Subscriber that records only the MessageType of each message delivered to it, in arrival
        /// order, so the test can see which messages got past the broker's queue and type filter.
        /// </summary>
        private class Recorder : IMessageSubscriber
        {
            public readonly List<int> Types = new List<int>();

            public void OnMessage(string queueName, Message msg)
            {
                Types.Add(msg.MessageType);
            }
        }

        [Fact]
        public void BrokerDeliversOnlyTheSubscribedTypesOfTheQueue()
        {
            MessageBroker.Instance.CreateQueue("test-a");
            MessageBroker.Instance.CreateQueue("test-b");
            Recorder recorder = new Recorder();
            // The recorder subscribes to test-a for types 2 and 3 only. Of the four messages sent
            // below, the test expects type 0 on test-a and type 3 on test-b to be filtered out,
            // leaving exactly [2, 3].
            MessageBroker.Instance.AddSubscriber("test-a", recorder, new List<int> { 2, 3 });

            // The overload taking a message type builds the Message itself. The first assertion
            // expects it to arrive as type 2.
            MessageBroker.Instance.SendMessage("test-a", this, NetworkMessages.ReceivePerformAction, null);
            MessageBroker.Instance.SendMessage("test-a", new Message(this, 0, null));
            MessageBroker.Instance.SendMessage("test-b", new Message(this, 3, null));
            MessageBroker.Instance.SendMessage("test-a", new Message(this, 3, null));
            Assert.Equal(new List<int> { 2, 3 }, recorder.Types);

            // After RemoveAllSubscribers the recorder must receive nothing more, so its count
            // stays at the two entries recorded above.
            MessageBroker.Instance.RemoveAllSubscribers("test-a");
            MessageBroker.Instance.SendMessage("test-a", new Message(this, 2, null));
            Assert.Equal(2, recorder.Types.Count);
        }

        /// <summary>
        /// Combat.Reset runs first so no state from another test carries over. The new model is
        /// then set as Combat.Model so that code reading the shared Combat state sees this grid.
        /// </summary>
        private static GameModel ThreeByThree()
        {
            Combat.Reset();
            GameModel model = new GameModel();
            model.Grid = new GridModel();
            model.Grid.Init(3, 3, typeof(GameTileModel));
            Combat.Model = model;
            return model;
        }

        /// <summary>
        /// The wall is set on both tiles that share it, the tile's own wall and the neighbour's
        /// opposite wall, so it is solid whichever side it is seen from.
        /// </summary>
        private static void Wall(GameModel model, int i, int j, int wall)
        {
            GameTileModel tile = model.GetTile(i, j);
            tile.Walls[wall].WallType = TileWallType.Solid;
            tile.GetTileThroughWall(wall).Walls[GameTileModel.GetOppositeWallNumber(wall)].WallType = TileWallType.Solid;
        }

        /// <summary>
        /// The goal node is built first because the start node takes it as its target. The goal has
        /// no target of its own. After FindPath, Solution holds GamePathNode entries from start to
        /// goal, as the assertions read them.
        /// </summary>
        private static ArrayList FindPath(GameModel model, int from, int to)
        {
            GamePathNode goal = new GamePathNode(model.GetTile(to), model.Grid, null, null, 0);
            GamePathNode start = new GamePathNode(model.GetTile(from), model.Grid, null, goal, 0);
            AStar aStar = new AStar();
            aStar.FindPath(start, goal);
            return aStar.Solution;
        }

        [Fact]
        public void AStarFindsTheCheapestWayRoundAWallAndNoneIntoAWalledCorner()
        {
            GameModel model = ThreeByThree();
            // This makes the third wall of tile (0,1), id 1, solid. In the North, East, South,
            // West order that LevelTests shows for wall strings, that is its south wall, so the
            // straight route down the middle column is closed. The test expects a detour ending at
            // tile 7 with total cost 4.0.
            Wall(model, 0, 1, 2);

            ArrayList path = FindPath(model, 1, 7);
            Assert.Equal(1, ((GamePathNode)path[0]).Tile.Id);
            Assert.Equal(7, ((GamePathNode)path[path.Count - 1]).Tile.Id);
            Assert.Equal(4.0, ((GamePathNode)path[path.Count - 1]).Cost);
            // Every step must pass IsAccessible from the earlier tile to the later one, so no step
            // of the path crosses the solid wall.
            for (int k = 1; k < path.Count; k++)
                Assert.True(((GamePathNode)path[k - 1]).Tile.IsAccessible(((GamePathNode)path[k]).Tile));

            // Closing the north and west walls of corner tile (2,2), id 8, leaves it unreachable.
            // The test expects AStar.Solution then to be an empty list, not null, since
            // Assert.Empty fails on null.
            Wall(model, 2, 2, 0);
            Wall(model, 2, 2, 3);
            Assert.Empty(FindPath(model, 1, 8));
        }

        [Fact]
        public void CryptoHelperKeepsDocumentsEncryptedAndReadsThePlainForm()
        {
            // The files go under TestGame.Folder, the working folder these tests share.
            string folder = Path.Combine(TestGame.Folder, "crypto");
            Directory.CreateDirectory(folder);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SaveSlots totalSlots=\"3\"><Slot>secret text</Slot></SaveSlots>");

            string path = Path.Combine(folder, "Slots");
            CryptoHelper.Instance.Save(doc, path);
            // Save writes the document to the base path plus ".ft", and the plain text must not
            // appear in that file.
            Assert.DoesNotContain("secret", File.ReadAllText(path + ".ft"));
            Assert.Equal(doc.OuterXml, CryptoHelper.Instance.Load(path).OuterXml);

            string plain = Path.Combine(folder, "Plain");
            // Only a .xml file exists under this base name. The test expects Load to read it as
            // plain XML.
            doc.Save(plain + ".xml");
            Assert.Equal(doc.OuterXml, CryptoHelper.Instance.Load(plain).OuterXml);

            // Load must throw when neither form of the file exists. It must also throw when the
            // .ft file has been overwritten with bytes that are not a saved document.
            Assert.ThrowsAny<Exception>(() => CryptoHelper.Instance.Load(Path.Combine(folder, "None")));
            File.WriteAllBytes(path + ".ft", new byte[40]);
            Assert.ThrowsAny<Exception>(() => CryptoHelper.Instance.Load(path));

            string plist = Path.Combine(folder, "Ach");
            // LoadPList returns an empty dictionary, not an exception, when nothing has been saved
            // yet. The round trip below also has to keep an entry whose value is 0.
            Assert.Empty(CryptoHelper.Instance.LoadPList(plist));
            CryptoHelper.Instance.SavePList(new Dictionary<string, int> { { "Kills", 7 }, { "Door", 0 } }, plist);
            Dictionary<string, int> props = CryptoHelper.Instance.LoadPList(plist);
            Assert.Equal(7, props["Kills"]);
            Assert.Equal(0, props["Door"]);
        }

        [Fact]
        public void ConvertStructCopiesANativeBufferAndRefusesAShortOne()
        {
            int size = Marshal.SizeOf<P2PSessionState>();
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // The buffer is zeroed first, so every field not written below reads as 0.
                // ConnectionActive is checked for exactly that.
                for (int k = 0; k < size; k++)
                    Marshal.WriteByte(buffer, k, 0);
                // Each field is written at the offset Marshal reports for the struct's layout, so
                // the test does not depend on field order or padding.
                Marshal.WriteByte(buffer, (int)Marshal.OffsetOf<P2PSessionState>("connecting"), 1);
                Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf<P2PSessionState>("packetsQueuedForSend"), 5);
                Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf<P2PSessionState>("remoteIP"), 0x7F000001);
                Marshal.WriteInt16(buffer, (int)Marshal.OffsetOf<P2PSessionState>("remotePort"), 27015);

                P2PSessionState state = P2PSessionState.Create(buffer, size);
                Assert.Equal(0, state.ConnectionActive);
                Assert.Equal(1, state.Connecting);
                Assert.Equal(5, state.PacketsQueuedForSend);
                Assert.Equal(0x7F000001u, state.RemoteIP);
                Assert.Equal(27015, state.RemotePort);

                // A buffer one byte shorter than the struct must be refused with ArgumentException
                // rather than copied.
                Assert.Throws<ArgumentException>(() => P2PSessionState.Create(buffer, size - 1));
            }
            finally
            {
                // The free sits in finally so the native buffer is released even when an assertion
                // fails.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
