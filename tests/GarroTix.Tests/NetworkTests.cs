/*
 * Tests of networked combat. Every action kind, and the model after it, must survive conversion to
 * bytes. A model synced from bytes must rebuild its tile, unit and level-object links and keep
 * playing. Two tests start the built program as a separate process, as master or as joining peer,
 * and play against it over a PeerLink connection on a free local port. Every test changes the
 * static Combat state (CombatType, Master, NodeId, Model), so each one restores it through Restore
 * or Stop in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.GameActions;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using PeerLink;
using Xunit;

namespace GarroTix.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// The limit in milliseconds for connecting, for every WaitFor and for a child program to
        /// exit.
        /// </summary>
        private const int TimeoutMs = 30000;

        /// <summary>
        /// Subscriber that keeps only the last message it received.
        /// </summary>
        private class Capture : IMessageSubscriber
        {
            public Message Sent;

            public void OnMessage(string queueName, Message message)
            {
                Sent = message;
            }
        }

        [Fact]
        public void EveryActionKindAndTheModelAfterItSurviveTheByteRoundTrip()
        {
            // One factory per action kind. Each gets the current unit of a fresh game and sets up
            // what its action needs: one round of ammo before a shot, an empty weapon before a
            // reload, the unit moved onto door tile 27, or a friend moved to the tile east of the
            // unit for an exchange.
            Func<GameUnit, IAction>[] kinds =
            {
                unit => new MoveAction(unit, FreeNeighbour(unit)),
                unit =>
                {
                    unit.GetCurrentWeapon().RemoveAllAmmo();
                    unit.GetCurrentWeapon().AddAmmo(1);
                    GameUnit enemy = Combat.Model.Units.First(u => u.OwnerId != unit.OwnerId);
                    return new ShotAction(unit, enemy.SafeTile, unit.GetCurrentWeapon());
                },
                unit =>
                {
                    unit.GetCurrentWeapon().RemoveAllAmmo();
                    return new ReloadAction(unit);
                },
                unit => new LevelObjectAction(Teleport(unit, 27), UnitDirections.East, Combat.Model.GetTile(27)),
                unit => new UnitContainerAction(Teleport(unit, 1).Container.Clone(), new ObjectContainer(), 0),
                unit =>
                {
                    GameUnit friend = Combat.Model.Units.First(u => u != unit && u.OwnerId == unit.OwnerId);
                    Teleport(friend, Combat.Model.GetTileInDirection(unit, UnitDirections.East).Id);
                    return new ExchangeAction(unit.Container.Clone(), friend.Container.Clone());
                },
                unit => new UnitItemAction(unit, unit.Container.GetObject("Grenade")),
                unit => new UnitActiveStateAction(unit, false, null, 0, -1, -1),
                unit => new CheatAction("moveObject_0_2"),
                unit => new NextTurnAction(unit, UnitDirections.North, 0),
            };
            try
            {
                foreach (Func<GameUnit, IAction> kind in kinds)
                {
                    // A fresh game for each kind, so every action starts from the same level
                    // state.
                    GameModel model = TestGame.Start();
                    IAction action = kind(Combat.TurnController.GetCurrentUnit());

                    // A client sends it to the master in its resolver's bytes.
                    Combat.CombatType = CombatTypes.MasterClient;
                    // The capture listens for SendPerformAction on the network queue. In this mode
                    // the test expects PerformAction to post the resolver itself as the message
                    // object, and that resolver's bytes are read back into an action.
                    Capture capture = new Capture();
                    MessageBroker.Instance.AddSubscriber(SystemQueues.NetworkMessages, capture, new List<int> { (int)NetworkMessages.SendPerformAction });
                    Combat.ActionResolver.PerformAction(action);
                    IAction received = ActionResolver.FromByteArray(((ActionResolver)capture.Sent.MessageObject).ToByteArray());
                    Assert.IsType(action.GetType(), received);
                    // Both sides are re-encoded through Bytes, a fresh resolver each, so equal
                    // arrays mean the received action carries the same data.
                    Assert.Equal(Bytes(action), Bytes(received));

                    // The model, with the action's events, after the master performs what it received.
                    Combat.CombatType = CombatTypes.Single;
                    // Back in Single mode, the same resolver performs the received copy locally.
                    // It must produce events, and the model rebuilt from bytes must describe the
                    // same, events and turn included.
                    Combat.ActionResolver.PerformAction(received);
                    Assert.NotEmpty(Combat.ActionResolver.ResultEvents);
                    byte[] bytes = model.ToByteArray();
                    Assert.NotNull(bytes);
                    Assert.Equal(Describe(model), Describe(GameModel.FromByteArray(bytes)));
                }

                // Bytes that hold a type no model or action is made of are refused, not built.
                MemoryStream foreign = new MemoryStream();
                // A valid BinaryFormatter stream of a StringBuilder, a type neither reader builds.
                // Both readers must throw SerializationException.
                new BinaryFormatter().Serialize(foreign, new StringBuilder("text"));
                Assert.Throws<SerializationException>(() => GameModel.FromByteArray(foreign.ToArray()));
                Assert.Throws<SerializationException>(() => ActionResolver.FromByteArray(foreign.ToArray()));
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void ASyncedModelGetsItsTilesUnitsAndLevelObjectsAndPlaysOn()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = Combat.TurnController.GetCurrentUnit();
            GameTileModel target = FreeNeighbour(unit);
            // Before the sync, the unit moves and two cheats run. The checks below expect door 27
            // to be open and a container with a rifle and a grenade on the unit's new tile.
            Combat.ActionResolver.PerformAction(new MoveAction(unit, target));
            Combat.ActionResolver.PerformAction(new CheatAction("openDoor_" + unit.Name + "_27"));
            Combat.ActionResolver.PerformAction(new CheatAction("megacont"));
            try
            {
                Combat.CombatType = CombatTypes.Multiplayer;
                // LoadState installs the copy read back from bytes as Combat.Model. The checks
                // then require the copy's cross-references to have been rebuilt within the copy.
                GameModel.LoadState(GameModel.FromByteArray(model.ToByteArray()));
                GameModel synced = Combat.Model;
                // A unit added to the received model leaves the others to be found by id.
                Combat.ActionResolver.PerformAction(new CheatAction("spawn_Scout_20_1_Nina Novak"));
                Assert.All(model.Units, u => Assert.Equal(u.Name, synced.GetUnit(u.Id).Name));

                Assert.NotSame(model, synced);
                Assert.Equal(64, synced.Grid.Tiles.Count);
                foreach (GameUnit u in synced.Units)
                    Assert.Same(u, synced.GetTile(u.SafeTileId).Unit);
                Assert.Equal(target.Id, synced.GetUnit(unit.Id).SafeTileId);
                Assert.Equal(model.LevelObjects.Cast<LevelObject>().Select(o => o.GetType() + "@" + o.TileId), synced.LevelObjects.Cast<LevelObject>().Select(o => o.GetType() + "@" + o.TileId));
                Assert.True(synced.GetLevelObject<Door>(27).IsOpen);
                // Wall 1 of tile 27, the door's wall, must be unlocked once the door is open.
                Assert.False(synced.GetTile(27).GetWallLocked(1));
                Assert.Equal(new[] { "Rifle", "Grenade" }, synced.GetLevelObject<LevelObject>(target.Id).Container.Objects.Select(i => i.Id));
                Assert.True(synced.GetTile(0).Busy);

                // The next unit's move must succeed, which shows that the turn controller and
                // resolver work on the synced model.
                GameUnit next = Combat.TurnController.GetCurrentUnit();
                Combat.ActionResolver.PerformAction(new MoveAction(next, FreeNeighbour(next)));
                Assert.IsType<MoveOKEvent>(Combat.ActionResolver.ResultEvents[0]);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void AClientPlaysTheCombatToItsEndAgainstTheProgramAsMaster()
        {
            int port = FreePort();
            StringBuilder output = new StringBuilder();
            Process master = StartProgram(output, "master", port.ToString());
            Peer peer = null;
            try
            {
                // This process plays as a client named "client" that is not the master. The
                // master's model replaces the local one when it arrives.
                Combat.CombatType = CombatTypes.MasterClient;
                Combat.NodeId = "client";
                GameModel local = TestGame.Start();
                peer = Peer.Connect(port, TimeoutMs);
                NetworkConnection connection = new NetworkConnection(peer);
                connection.Subscribe();
                // ReceiveAll keeps receiving, so it runs on a background thread that does not keep
                // the test process alive.
                new Thread(connection.ReceiveAll) { IsBackground = true }.Start();
                // The reference comparison succeeds once the master's first model has replaced the
                // local one.
                WaitFor(() => Combat.Model != local);

                GameModel started = Combat.Model;
                GameUnit unit = Combat.TurnController.GetCurrentUnit();
                GameTileModel target = FreeNeighbour(unit);
                Combat.ActionResolver.PerformAction(new MoveAction(unit, target));
                // The master replies to the move with a new model object, so this waits for that
                // reply.
                WaitFor(() => Combat.Model != started);

                Assert.Same(Combat.Model.GetUnit(unit.Id), Combat.Model.GetTile(target.Id).Unit);
                Assert.IsType<MoveOKEvent>(Combat.ActionResolver.ResultEvents[0]);
                // The master's own printout must show the unit standing on the target tile.
                WaitFor(() => Shows(output, unit.Id, target.Id));

                // The door the client opens is open in the model it gets back, and a unit goes through.
                Assert.True(Play(new CheatAction("openDoor_" + unit.Name + "_27")).GetLevelObject<Door>(27).IsOpen);
                Play(new CheatAction("move_" + unit.Name + "_27_true"));
                // Once the cheat has put the unit at the door, a normal move to tile 28, one id on
                // from tile 27, must land there.
                Assert.Equal(28, Play(new MoveAction(unit, Combat.Model.GetTile(28))).GetUnit(unit.Id).SafeTileId);

                // The client ends the combat; the master lives on until its client leaves.
                Play(new CheatAction("hitUnit_Ivan Petrov_80"));
                // The second hit ends the combat. The model sent back must be Finished, with
                // Faction1 as winner.
                GameModel finished = Play(new CheatAction("hitUnit_Oleg Sokolov_80"));
                Assert.Equal(CombatState.Finished, finished.State);
                Assert.Equal(UnitFaction.Faction1, finished.PlayerManagerInstance.GetWinner().Faction);
                WaitFor(() => Printed(output, "state Finished"));
                // The master keeps running while its peer is open. Disposing the peer must make it
                // exit by itself with code 0.
                Assert.False(master.HasExited);
                peer.Dispose();
                Assert.True(master.WaitForExit(TimeoutMs));
                Assert.Equal(0, master.ExitCode);
            }
            finally
            {
                Stop(master, peer);
            }
        }

        [Fact]
        public void AMasterEndsTheCombatWithTheCheatSendersSideAsWinnerOrLoser()
        {
            TestGame.Start();
            try
            {
                Combat.CombatType = CombatTypes.MasterClient;
                // This node is the master, so the cheat is performed here and ends the combat on
                // this node.
                Combat.Master = true;
                Combat.NodeId = "master";
                foreach (string cheat in new[] { "win", "lose" })
                {
                    GameStarter starter = new GameStarter();
                    // Both players get the network id "client", which differs from this node's
                    // "master". That is why no unit counts as this node's own.
                    starter.NetworkIds = new[] { "client", "client" };
                    GameModel model = starter.Start(GameStarter.DefaultCampaign, GameStarter.DefaultLevel);
                    // The sender is read before the cheat, since the winner is checked against it
                    // afterwards.
                    Player sender = Combat.TurnController.GetCurrentPlayer();
                    // No unit is this node's own, nor a friend's.
                    Assert.All(model.Units, u => Assert.Equal(PlayerRelation.Enemy, u.GetUnitRelation()));
                    Combat.ActionResolver.PerformAction(new CheatAction(cheat));
                    Assert.Equal(CombatState.Finished, model.State);
                    // "win" must make the sender the winner, and "lose" the opposite player.
                    Assert.Same(cheat == "win" ? sender : model.GetOppositePlayer(sender), Combat.PlayerManager.GetWinner());
                }
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void APeerMovesAndContinuesAndTheProgramAsJoiningPeerGetsIt()
        {
            int port = FreePort();
            StringBuilder output = new StringBuilder();
            Process join = null;
            Peer peer = null;
            try
            {
                Combat.CombatType = CombatTypes.Multiplayer;
                Combat.NodeId = "host";
                TestGame.Start();
                Peer[] linked = new Peer[1];
                // Listen waits for the joining program, so it runs on a background thread. The
                // one-element array hands the peer back from the lambda.
                new Thread(() => linked[0] = Peer.Listen(port)) { IsBackground = true }.Start();
                join = StartProgram(output, "join", port.ToString());
                WaitFor(() => linked[0] != null);
                peer = linked[0];
                new NetworkConnection(peer).Subscribe();

                GameUnit unit = Combat.TurnController.GetCurrentUnit();
                GameTileModel target = FreeNeighbour(unit);
                Combat.ActionResolver.PerformAction(new MoveAction(unit, target));
                Combat.Continue();

                WaitFor(() => Shows(output, unit.Id, target.Id));
                // A node that receives the end of the combat prints it and stops by itself.
                Combat.ActionResolver.PerformAction(new CheatAction("win"));
                WaitFor(() => Printed(output, "state Finished"));
                // The joining program must exit on its own, with code 0, after it has printed the
                // finished state.
                Assert.True(join.WaitForExit(TimeoutMs));
                Assert.Equal(0, join.ExitCode);
            }
            finally
            {
                Stop(join, peer);
            }
        }

        /// <summary>
        /// A client's action, and the model the master sends back after it.
        /// </summary>
        private static GameModel Play(IAction action)
        {
            // The current model is kept by reference. The master's reply is seen when Combat.Model
            // becomes a different object.
            GameModel before = Combat.Model;
            Combat.ActionResolver.PerformAction(action);
            WaitFor(() => Combat.Model != before);
            return Combat.Model;
        }

        private static GameTileModel FreeNeighbour(GameUnit unit)
        {
            // The first free tile within one step of the unit. First throws if there is none.
            return Combat.Model.GetTilesInRange(unit.SafeTile, 1).Cast<GameTileModel>().First(t => t.IsFree());
        }

        private static GameUnit Teleport(GameUnit unit, int tileId)
        {
            // The unit is removed from its old tile before being posed on the new one, so only one
            // tile holds it.
            unit.SafeTile.RemoveUnit(unit);
            Combat.Model.GetTile(tileId).PoseUnit(unit);
            return unit;
        }

        private static byte[] Bytes(IAction action)
        {
            // A fresh resolver holding only this action, so two actions compare by their own
            // encoding alone.
            ActionResolver resolver = new ActionResolver();
            resolver.CurrentAction = action;
            return resolver.ToByteArray();
        }

        private static string Describe(GameModel model)
        {
            // Every object in a unit's container is cast to Weapon, so any other kind of object
            // would make the cast throw.
            IEnumerable<string> units = model.Units.Select(u => u.Id + "@" + u.SafeTileId + " ap " + u.AP + " life " + u.Life + " active " + u.Active
                + " " + string.Join(",", u.Container.Objects.Select(o => o.Id + " " + ((Weapon)o).GetAmmoCountString())));
            IEnumerable<string> events = model.ActionResolverInstance.ResultEvents.Select(e => e.GetType().Name);
            return string.Join("; ", units.Concat(events)) + "; turn of " + model.TurnControllerInstance.Turn;
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so the port can be used by the connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The built program, in the test's copy of the data, its output collected.
        /// </summary>
        private static Process StartProgram(StringBuilder output, params string[] args)
        {
            // Runs GarroTix.dll from the test's output folder through dotnet, with TestGame.Folder
            // as the working folder.
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GarroTix.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            info.WorkingDirectory = TestGame.Folder;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            // Output lines arrive on another thread, so appending locks the builder, as Printed
            // and Shows do when reading it.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        private static bool Printed(StringBuilder output, string text)
        {
            lock (output)
                return output.ToString().Contains(text);
        }

        private static bool Shows(StringBuilder output, int unitId, int tileId)
        {
            lock (output)
                return output.ToString().Split('\n').Any(l => l.StartsWith("Unit " + unitId + ": ") && l.Contains(", tile " + tileId + ","));
        }

        /// <summary>
        /// Checked under Combat.ActionLocker, as what arrives is dispatched under it: a model
        /// loaded by the receiving thread is then whole.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                lock (Combat.ActionLocker)
                    if (condition())
                        return;
                // Fails after TimeoutMs, testing the condition again every 50 ms in between.
                Assert.True(watch.ElapsedMilliseconds < TimeoutMs, "timed out");
                Thread.Sleep(50);
            }
        }

        private static void Stop(Process process, Peer peer)
        {
            // The peer is disposed first. A program still running then has its whole process tree
            // killed, gets up to 5 seconds to exit, and Combat is restored last.
            if (peer != null)
                peer.Dispose();
            if (process != null)
            {
                if (!process.HasExited)
                    process.Kill(true);
                process.WaitForExit(5000);
                process.Dispose();
            }
            Restore();
        }

        private static void Restore()
        {
            // Puts Combat back to single play, not master, with an empty node id, then resets it
            // for the next test.
            Combat.CombatType = CombatTypes.Single;
            Combat.Master = false;
            Combat.NodeId = "";
            Combat.Reset();
        }
    }
}
