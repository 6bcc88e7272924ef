/*
 * Drives the save slot system on a freshly started test game. It checks that a new slot loads into
 * a new combat at the level's start, that a mid-combat save reloads units, the door and team
 * stats, and that Delete empties a slot. It also checks that a damaged slot index is swapped for
 * its backup. Load replaces Combat.Model, so each test keeps the earlier model to compare against
 * the one loaded.
 */
using System.IO;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.GameActions;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;
using Slots = GarroTix.SaveGameSystem.SaveGameSystem;

namespace GarroTix.Tests
{
    /// <summary>
    /// The slots as the view uses them, on the save system the start initialises. Each test keeps
    /// to its own slot, as the tests share the process and its save folder.
    /// </summary>
    public class SaveGameTests
    {
        /// <summary>
        /// Returns the first Door among the level objects, or null when there is none; callers use
        /// the result directly, so a level without a door fails with a null reference.
        /// </summary>
        private static Door GetDoor(GameModel model)
        {
            foreach (LevelObject levelObject in model.LevelObjects)
                if (levelObject is Door)
                    return (Door)levelObject;
            return null;
        }

        [Fact]
        public void CreateNewThenLoadStartsTheLevelsCombat()
        {
            GameModel started = TestGame.Start();
            // The running model's unit is set to 10 life before CreateNew, yet the load below
            // reads 80, so loading a new slot starts from the level's data and not from this
            // model.
            started.GetUnit(1).Life = 10;
            Slots.Instance.CreateNew(1);
            Assert.False(Slots.Instance.GetSlot(1).IsEmpty);

            Slots.Instance.Load(1);

            GameModel model = Combat.Model;
            // Load builds a separate model instance rather than refreshing the one already
            // running.
            Assert.NotSame(started, model);
            Assert.Equal(CombatState.Game, Combat.State);
            Assert.Equal("Skirmish", model.StoryId);
            Assert.Equal("Warehouse", model.LevelName);
            Assert.Equal(4, model.Units.Count);
            Assert.Equal(80, model.GetUnit(1).Life);
            Assert.Equal(9, model.GetUnit(1).SafeTileId);
            Assert.Equal(2, model.LevelObjects.Count);
            Assert.False(GetDoor(model).IsOpen);
        }

        [Fact]
        public void SaveThenLoadBringsBackUnitsTheOpenedDoorAndTheTeamStats()
        {
            TestGame.Start();
            Slots.Instance.CreateNew(2);
            Slots.Instance.Load(2);
            GameModel model = Combat.Model;
            // The first turn is drawn: the door is used from its own side of the wall.
            GameUnit unit = Combat.TurnController.GetCurrentUnit();
            // Since the first unit is random, its row picks the tile beside the door: 27 when JPos
            // is at most 3, else 28. The action below then faces east from 27 or west from 28,
            // always at tile 27.
            int tile = unit.SafeTile.JPos <= 3 ? 27 : 28;
            Combat.ActionResolver.PerformAction(new MoveAction(unit, model.GetTile(tile)));
            Assert.Equal(tile, unit.SafeTileId);
            Combat.ActionResolver.PerformAction(new LevelObjectAction(unit, tile == 27 ? UnitDirections.East : UnitDirections.West, model.GetTile(27)));
            Assert.True(GetDoor(model).IsOpen);
            // Id % 4 + 1 picks the next unit and wraps from 4 to 1, so unit 2 gives 3 and unit 4
            // gives 1; the hurt unit is never the one that moved.
            GameUnit hurt = model.GetUnit(unit.Id % 4 + 1);
            hurt.Life = 35;
            model.TeamXP = 120;
            model.NextXP = 300;
            model.SP = 7;

            Slots.Instance.Save();
            Slots.Instance.Load(2);

            GameModel loaded = Combat.Model;
            Assert.NotSame(model, loaded);
            Assert.Equal(4, loaded.Units.Count);
            foreach (GameUnit saved in model.Units)
            {
                GameUnit copy = loaded.GetUnit(saved.Id);
                Assert.Equal(saved.SafeTileId, copy.SafeTileId);
                // Checks the link in both directions: each loaded unit must also be the object its
                // tile holds.
                Assert.Same(copy, loaded.GetTile(saved.SafeTileId).Unit);
                Assert.Equal(saved.Life, copy.Life);
            }
            Assert.Equal(tile, loaded.GetUnit(unit.Id).SafeTileId);
            Assert.Equal(35, loaded.GetUnit(hurt.Id).Life);
            Assert.Equal(2, loaded.LevelObjects.Count);
            Assert.True(GetDoor(loaded).IsOpen);
            // Both tiles around the opened door must come back with wall 1 unlocked, not only the
            // door's own flag.
            Assert.False(loaded.GetTile(27).GetWallLocked(1));
            Assert.False(loaded.GetTile(35).GetWallLocked(1));
            Assert.Equal(120, loaded.TeamXP);
            Assert.Equal(300, loaded.NextXP);
            Assert.Equal(7, loaded.SP);
        }

        [Fact]
        public void DeleteMarksTheSlotEmptyAndACorruptedFileIsRestoredFromTheBackup()
        {
            TestGame.Start();
            Slots.Instance.CreateNew(3);
            Slots.Instance.Delete(3);
            Assert.True(Slots.Instance.GetSlot(3).IsEmpty);

            // Slots.ft is the slot index; three arbitrary bytes make it unreadable for the next
            // Init.
            string folder = Slots.Instance.GetSaveDirectory().FullName;
            byte[] corrupted = { 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(folder, "Slots.ft"), corrupted);
            // A new instance, not Slots.Instance, so Init runs again on the damaged file while the
            // shared instance stays as it was.
            Slots restarted = new Slots();
            restarted.Init(new GarroTix.SaveGameSystem.SaveGameController(), GameStarter.SaveAcronym);

            // The unreadable file is kept as Slots.err, and Slots.ft now holds the same bytes as
            // Slots.bk.
            Assert.Equal(corrupted, File.ReadAllBytes(Path.Combine(folder, "Slots.err")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "Slots.bk")), File.ReadAllBytes(Path.Combine(folder, "Slots.ft")));
            // Slot 3 is filled again, so the backup was written after CreateNew but before Delete.
            Assert.False(restarted.GetSlot(3).IsEmpty);
        }
    }
}
