/*
 * Checks every kind of cheat string on a freshly started test level, using the shared Cheat helper
 * from CombatActionTests. Each cheat is sent as one action, and its single result event and its
 * effect on units, tiles, doors, turns and the outcome are asserted. The steps build on each
 * other: Jack's removed rifle, Ivan's death and the opened door all carry into later checks.
 */
using System.Collections.Generic;
using System.Linq;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;
using static GarroTix.Tests.CombatActionTests;

namespace GarroTix.Tests
{
    public class CheatActionTests
    {
        [Fact]
        public void CheatsDoWhatTheirFormatsSay()
        {
            GameModel model = TestGame.Start();
            GameUnit jack = model.GetUnit(1);
            GameUnit ivan = model.GetUnit(3);
            Assert.IsType<UnitInventoryUpdatedEvent>(Assert.Single(Cheat("addItem_Jack Miller_Grenade")));
            // Jack already holds one grenade, so adding one gives a count of 2.
            Assert.Equal(2, jack.Container.Objects.Count(i => i.Id == "Grenade"));
            Assert.IsType<UnitInventoryUpdatedEvent>(Assert.Single(Cheat("removeItem_Jack Miller_Rifle")));
            Assert.Null(jack.Container.GetObject("Rifle"));
            // The previous step removed Jack's only rifle, so there is no weapon to reset and the
            // cheat is illegal.
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("resetAmmo_Jack Miller")));
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("addItem_Jack Miller_Sword")));
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("addItem_Nobody_Rifle")));

            Weapon rifle = ivan.GetCurrentWeapon();
            rifle.RemoveAllAmmo();
            // Refills Ivan's emptied rifle to a full 10 loaded rounds and 20 in reserve.
            Assert.Same(ivan, Assert.IsType<WeaponReloadedEvent>(Assert.Single(Cheat("resetAmmo_Ivan Petrov"))).Unit);
            Assert.Equal(10, rifle.LoadedAmmo);
            Assert.Equal(20, rifle.AmmoInReserve);

            Assert.True(Assert.IsType<UnitHitEvent>(Assert.Single(Cheat("hitUnit_Ivan Petrov_30"))).ContainsUnitId(3));
            // Ivan starts at 80 life; 80 - 30 = 50.
            Assert.Equal(50, ivan.Life);
            // A further 60 exceeds the 50 left, so he dies and his tile 14 is freed.
            Assert.Single(Cheat("hitUnit_Ivan Petrov_60").OfType<UnitKilledEvent>());
            Assert.True(ivan.IsDead());
            Assert.True(model.GetTile(14).IsEmpty());
            // A dead unit can no longer be hit.
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("hitUnit_Ivan Petrov_10")));

            Assert.True(Assert.IsType<ObjectUsedEvent>(Assert.Single(Cheat("openDoor_Jack Miller_27"))).CheatMode);
            Assert.True(model.GetLevelObject<Door>(27).IsOpen);
            // A door that is already open cannot be opened again.
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("openDoor_Jack Miller_27")));

            GameUnit boris = Assert.IsType<UnitAddedEvent>(Assert.Single(Cheat("spawn_Scout_20_1_Boris Orlov"))).Unit;
            // Four units exist at the start, so the spawned unit gets the next id, 5.
            Assert.Equal(5, boris.Id);
            Assert.Same(boris, model.GetTile(20).Unit);
            Assert.Equal(UnitFaction.Faction2, boris.Faction);
            Assert.Equal(UnitControllerType.AI, boris.Controller);
            Assert.Equal(80, boris.Life);
            Assert.NotNull(boris.GetCurrentWeapon());
            InitiativeTurnController turns = (InitiativeTurnController)Combat.TurnController;
            // The spawn is scheduled from the current initiative count, not from zero, so it joins
            // the queue behind units already waiting.
            Assert.Equal(turns.InitiativeTurnsCount + boris.Initiative, boris.NextInitiativeTurn);
            Assert.Contains(boris, turns.GetUnitsInOrder(6));
            // The same spawn with the name Nobody is refused.
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("spawn_Scout_20_1_Nobody")));
            Assert.IsType<ActionIllegalEvent>(Assert.Single(Cheat("teleport")));

            Assert.IsType<ActionOKEvent>(Assert.Single(Cheat("lose")));
            Assert.Equal(CombatState.Finished, model.State);
            // After "lose", the Faction1 side is the loser and Faction2 the winner.
            Assert.Equal(UnitFaction.Faction1, Combat.PlayerManager.GetLoser().Faction);
            Assert.Equal(UnitFaction.Faction2, Combat.PlayerManager.GetWinner().Faction);
        }
    }
}
