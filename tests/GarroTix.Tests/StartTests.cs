/*
 * Checks the start path of the game. TestGame.Start must leave the Warehouse level in combat with
 * two players and four units on fixed tiles, at full health, with 10 rounds loaded and a grenade
 * each. The first turn must go to the head of the start order. Program.Main with an unknown level
 * must return 1 and print one error line. A unit's attribute table must rebuild the unit's fields
 * on a new object.
 */
using System;
using System.Collections;
using System.IO;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;

namespace GarroTix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSetsTheShippedLevelsCombatGoingWithArmedUnitsOnTheirTiles()
        {
            GameModel model = TestGame.Start();

            Assert.Same(model, Combat.Model);
            Assert.Equal(CombatState.Game, Combat.State);
            Assert.Equal("Warehouse", model.LevelName);
            Assert.Equal(2, model.PlayerManagerInstance.Players.Count);
            Assert.Equal(4, model.Units.Count);
            // Start tiles of units 1 to 4, in id order.
            int[] tiles = { 9, 49, 14, 54 };
            for (int i = 0; i < tiles.Length; i++)
            {
                GameUnit unit = model.GetUnit(i + 1);
                Assert.Equal(tiles[i], unit.SafeTileId);
                Assert.Same(unit, model.GetTile(tiles[i]).Unit);
                Assert.Equal(unit.MaxHealth, unit.Life);
                Assert.Equal(10, unit.GetCurrentWeapon().LoadedAmmo);
                Assert.NotNull(unit.Container.GetObject("Grenade"));
                Assert.NotEqual("", unit.Name);
            }
            // Each unit gets its own weapon object, so ammo spent by one does not change
            // another's.
            Assert.NotSame(model.GetUnit(1).GetCurrentWeapon(), model.GetUnit(2).GetCurrentWeapon());
            Assert.Equal(2, model.LevelObjects.Count);
            GameUnit current = Combat.TurnController.GetCurrentUnit();
            Assert.Same(model.StartOrderList[0], current);
            Assert.Same(current.OwnerPlayer, Combat.TurnController.GetCurrentPlayer());
            // The save folder is made under XDG_CONFIG_HOME, which did not exist before the start.
            Assert.True(File.Exists(Path.Combine(TestGame.Folder, "config", "Example Studio", GameStarter.SaveAcronym, "Slots.ft")));
        }

        [Fact]
        public void AMissingLevelEndsTheProgramWithOneLineOnStandardError()
        {
            TestGame.Start();
            StringWriter error = new StringWriter();
            // The real error writer is kept so the finally block restores it even when the assert
            // throws; otherwise later tests would write into this StringWriter.
            TextWriter standardError = Console.Error;
            Console.SetError(error);
            try
            {
                // The error line names the campaign and the level as campaign/level, here
                // "Skirmish/Nowhere".
                Assert.Equal(1, Program.Main(new[] { GameStarter.DefaultCampaign, "Nowhere" }));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Equal("Level not found: Skirmish/Nowhere" + Environment.NewLine, error.ToString());
        }

        [Fact]
        public void UnitAttributesSurviveARoundTrip()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = model.GetUnit(3);
            unit.Life = 33;
            unit.Direction = UnitDirections.North;
            Hashtable attributes = unit.GetAttributes();

            GameUnit copy = new GameUnit();
            // With false the id is taken from the table; with true, as for editorUnit below, the
            // unit keeps its own id, so 14 survives.
            copy.SetAttributes(attributes, false);

            Assert.Equal(unit.Id, copy.Id);
            Assert.Equal("Rifleman", copy.Class);
            Assert.Equal(unit.Name, copy.Name);
            Assert.Equal(1, copy.OwnerId);
            Assert.Equal(UnitFaction.Faction2, copy.Faction);
            Assert.Equal(UnitControllerType.Player, copy.Controller);
            Assert.Equal(33, copy.Life);
            Assert.Equal(UnitDirections.North, copy.Direction);

            GameUnit editorUnit = new GameUnit("");
            editorUnit.Id = 14;
            editorUnit.SetAttributes(attributes, true);
            Assert.Equal(14, editorUnit.Id);
        }
    }
}
