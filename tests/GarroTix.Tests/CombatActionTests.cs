/*
 * Plays the level from TestGame.Start through the same action resolver the view uses. Each check
 * sends one action and inspects the resolver's result events, then the model. TurnOf first brings
 * the wanted unit's turn around, because the initiative start is random. Cheat strings set up
 * positions, items and deaths, and cost no AP. Unit 1 (Jack) starts on tile 9 with 10 AP per turn.
 * Tile ids run along rows of eight, so +8 is one step south and +9 one diagonal step. Unit 3 is
 * Ivan Petrov. Tests share static state: Combat and Weapon.allowedTileLabel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.GameActions;
using GarroTix.NetworkedCombatSystem.Model;
using Xunit;

namespace GarroTix.Tests
{
    /// <summary>
    /// Plays the shipped level's combat as the view does: PerformAction for the current player,
    /// then ResultEvents.
    /// </summary>
    public class CombatActionTests
    {
        internal static List<IResultEvent> Perform(IAction action)
        {
            // PerformAction does not return the events; they are read from the resolver's
            // ResultEvents right after the call.
            Combat.ActionResolver.PerformAction(action);
            return Combat.ActionResolver.ResultEvents;
        }

        internal static List<IResultEvent> Cheat(string cheat)
        {
            // Cheats go through the same resolver path as player actions, so they report events
            // and illegal outcomes the same way.
            return Perform(new CheatAction(cheat));
        }

        /// <summary>
        /// Ends turns until that unit's turn comes (initiative draws the first unit at random).
        /// </summary>
        internal static GameUnit TurnOf(GameModel model, int unitId)
        {
            // Ends the current player's turn at most eight times. If the unit's turn has not come
            // by then, the Assert below fails the test.
            for (int i = 0; i < 8 && Combat.TurnController.GetCurrentUnit().Id != unitId; i++)
                Perform(new NextTurnAction(Combat.TurnController.GetCurrentPlayer()));
            Assert.Equal(unitId, Combat.TurnController.GetCurrentUnit().Id);
            return model.GetUnit(unitId);
        }

        private static bool Shot(GameModel model, int from, int to)
        {
            // Checks only the line of fire between two tiles, with no unit, weapon or range
            // involved.
            return WeaponHelper.IsShotPossible(model.GetTile(from), model.GetTile(to));
        }

        private static void AssertIllegal(List<IResultEvent> events)
        {
            Assert.IsType<ActionIllegalEvent>(Assert.Single(events));
        }

        [Fact]
        public void MoveTakesTheCheapestPathPaysItsCostAndStopsWhereTheAPRunOut()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            Dictionary<int, int> costs;
            // Searches outward from the unit's tile within its 10 AP. It returns the reachable
            // tile ids and fills costs with the AP needed per tile.
            List<int> reachable = ActionHelper.Instance.SearchForTiles(model, unit.AP, unit.SafeTile, out costs);
            Assert.Equal(2, costs[18]);         // a diagonal step costs two
            Assert.Equal(3, costs[25]);         // crossing the low cover costs one more
            Assert.Equal(7, costs[42]);         // 4 to tile 34, then 1 + the terrain's 2
            Assert.DoesNotContain(0, reachable); // the switch's tile
            Assert.DoesNotContain(12, reachable); // behind the wall
            // Tile 12 lies behind the wall and tile 49 is beyond the AP, so both moves are
            // refused.
            AssertIllegal(Perform(new MoveAction(unit, model.GetTile(12))));
            AssertIllegal(Perform(new MoveAction(unit, model.GetTile(49))));

            MoveOKEvent move = Assert.IsType<MoveOKEvent>(Assert.Single(Perform(new MoveAction(unit, model.GetTile(25)))));
            Assert.Equal(new[] { 17, 25 }, move.MovePoints.Cast<MovePoint>().Select(p => p.TileId));
            Assert.Equal(9, move.FirstTileId);
            Assert.Same(unit, model.GetTile(25).Unit);
            Assert.True(model.GetTile(9).IsEmpty());
            // Straight steps from 9 to 17 to 25 cost 1 + 1, plus 1 for the low cover: 10 - 3 = 7.
            Assert.Equal(7, unit.AP);
            Perform(new MoveAction(unit, model.GetTile(42)));
            // From 25 the move to 42 costs 5, leaving 2; the step to 41 then costs 1.
            Assert.Equal(2, unit.AP);
            Perform(new MoveAction(unit, model.GetTile(41)));
            Assert.Equal(1, unit.AP);

            // With 1 AP left, the path back to 25 through 33 is cut after its first step. The
            // spent AP ends the turn on its own, which the NextTurnEvent shows.
            List<IResultEvent> events = Perform(new MoveAction(unit, model.GetTile(25)));
            Assert.Equal(33, unit.SafeTileId);  // one step of two
            Assert.Single(events.OfType<NextTurnEvent>());
            Assert.NotSame(unit, Combat.TurnController.GetCurrentUnit());

            // A path cut at a tile taken by a unit costs what the tiles before it cost.
            ArrayList path = new ArrayList();
            foreach (int tileId in new[] { 1, 2, 3, 4 })
                path.Add(new GamePathNode(model.GetTile(tileId), model.Grid, null, null, tileId - 1));
            Cheat("move_Ivan Petrov_3_true");
            // Ivan on tile 3 cuts the path to tiles 1 and 2. The AP needed is 1, the value given
            // to tile 2.
            Assert.Equal(1, MoveAction.GetNeededAPAndCutPath(path, 10));
            Assert.Equal(2, path.Count);
        }

        [Fact]
        public void ShotHitsWithinItsHitChanceKillsAndRunsOutOfAmmo()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            GameUnit enemy = model.GetUnit(3);
            Weapon rifle = unit.GetCurrentWeapon();
            // No enemy is in reach until Ivan is moved next to Jack on tile 11; then tile 11 is
            // the only target.
            Assert.Empty(rifle.GetAvailableTiles());
            Cheat("move_Ivan Petrov_11_true");
            Assert.Equal(new[] { model.GetTile(11) }, rifle.GetAvailableTiles().Cast<GameTileModel>());

            List<IResultEvent> events = Perform(new ShotAction(unit, model.GetTile(11), rifle, true));
            Assert.IsType<AttackEvent>(events[0]);
            Assert.True(Assert.Single(events.OfType<UnitHitEvent>()).ContainsUnitId(3));
            // The bounds allow a loss from 20 to 68 of Ivan's 80 life.
            Assert.InRange(enemy.Life, 80 - 2 * 34, 80 - 20);
            Assert.Equal(9, rifle.LoadedAmmo);
            // The shot spends one round and 4 AP: 10 - 4 = 6.
            Assert.Equal(6, unit.AP);

            int life = enemy.Life;
            rifle.AccuracyReduce = 1; // no chance beyond the next tile
            events = Perform(new ShotAction(unit, model.GetTile(11), rifle));
            Assert.Contains(enemy, Assert.Single(events.OfType<UnitMissedEvent>()).GetUnits().Cast<GameUnit>());
            Assert.DoesNotContain(events, e => e is UnitHitEvent || e is UnitDodgedEvent);
            Assert.Equal(life, enemy.Life);
            // 6 - 4 = 2 AP left, fewer than the 4 a shot needs.
            AssertIllegal(Perform(new ShotAction(unit, model.GetTile(11), rifle))); // 2 AP left

            Perform(new NextTurnAction(unit.OwnerPlayer));
            // Ending Jack's turn and coming back to it restores his AP.
            TurnOf(model, 1);
            rifle.AccuracyReduce = 0; // a sure roll, AbsoluteAccuracy off
            enemy.Life = 1;
            events = Perform(new ShotAction(unit, model.GetTile(11), rifle));
            Assert.Single(events.OfType<UnitKilledEvent>());
            Assert.True(enemy.IsDead());
            Assert.True(model.GetTile(11).IsEmpty());
            // Unit 4 still lives on Ivan's side, so the combat goes on.
            Assert.Equal(CombatState.Game, model.State);

            rifle.RemoveAllAmmo();
            rifle.AddAmmo(1);
            // The last loaded round is fired, and the shot then reports OutOfAmmoEvent as its
            // final event.
            Assert.IsType<OutOfAmmoEvent>(Perform(new ShotAction(unit, model.GetTile(10), rifle)).Last());
            // Shooting with the magazine empty is refused, even at an empty tile.
            AssertIllegal(Perform(new ShotAction(unit, model.GetTile(10), rifle)));
        }

        [Fact]
        public void GrenadeHurtsTheUnitsAroundWhereItFallsAndIsUsedUp()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            GameUnit enemy = model.GetUnit(3);
            Cheat("move_Ivan Petrov_26_true");
            // Jack now holds two grenades: the level's one and the added one.
            Cheat("addItem_Jack Miller_Grenade");
            Weapon grenade = (Weapon)unit.Container.GetObject("Grenade");
            Assert.Contains(model.GetTile(26), grenade.GetAvailableTiles().Cast<GameTileModel>());

            grenade.AccuracyReduce = 1; // no chance beyond the next tile
            List<IResultEvent> events = Perform(new ShotAction(unit, model.GetTile(26), grenade, true));
            Assert.Single(events.OfType<GrenadeEvent>());
            Assert.Single(events.OfType<ExplosionEvent>());
            Assert.Single(events.OfType<UnitDodgedEvent>());
            Assert.Equal(80, enemy.Life);
            // A throw costs 5 AP: 10 - 5 = 5.
            Assert.Equal(5, unit.AP);

            // The first grenade is gone, so this fetches the second one.
            grenade = (Weapon)unit.Container.GetObject("Grenade");
            grenade.AccuracyReduce = 0; // a sure roll, AbsoluteAccuracy off
            events = Perform(new ShotAction(unit, model.GetTile(26), grenade, true));
            UnitHitEvent hit = Assert.Single(events.OfType<UnitHitEvent>());
            Assert.True(hit.ContainsUnitId(3));
            Assert.False(hit.ContainsUnitId(1)); // out of the blast
            Assert.True(enemy.Life < 80);
            // Both grenades are used up.
            Assert.Null(unit.Container.GetObject("Grenade"));

            // A grenade thrown where a tile label allows it hurts its thrower too, with his life.
            TurnOf(model, 1);
            Cheat("addItem_Jack Miller_Grenade");
            model.AbsoluteAccuracy = true;
            Weapon.allowedTileLabel = "Mine";
            // allowedTileLabel is static, so it is reset in finally to keep it from leaking into
            // other tests.
            try
            {
                events = Perform(new ShotAction(unit, model.GetTile(26), (Weapon)unit.Container.GetObject("Grenade"), true));
            }
            finally
            {
                Weapon.allowedTileLabel = "";
            }
            ArrayList units, hps, criticals, lifes, stuns;
            Assert.Single(events.OfType<UnitHitEvent>()).GetUnits(out units, out hps, out criticals, out lifes, out stuns);
            // The thrower is listed last among the units hit. His recorded life matches his life
            // after the blast.
            Assert.Same(unit, units.Cast<GameUnit>().Last());
            Assert.Equal(unit.Life, lifes.Cast<int>().Last());
        }

        [Fact]
        public void ReloadFillsTheMagazineFromTheReserveAndInfiniteAmmoSpendsNone()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            Weapon rifle = unit.GetCurrentWeapon();
            // A shot at the empty tile 10 is allowed and still spends a round.
            Perform(new ShotAction(unit, model.GetTile(10), rifle));
            Assert.Equal(9, rifle.LoadedAmmo);

            WeaponReloadedEvent reloaded = Assert.IsType<WeaponReloadedEvent>(Assert.Single(Perform(new ReloadAction(unit))));
            Assert.Same(unit, reloaded.Unit);
            Assert.Equal(10, rifle.LoadedAmmo);
            // One round comes from the reserve: 20 - 1 = 19. Reloading costs 1 AP after the shot's
            // 4: 10 - 4 - 1 = 5.
            Assert.Equal(19, rifle.AmmoInReserve);
            Assert.Equal(5, unit.AP);
            // A full magazine cannot be reloaded, and the refusal costs no AP.
            AssertIllegal(Perform(new ReloadAction(unit))); // full
            AssertIllegal(Perform(new UnitItemAction(unit, rifle))); // no item kind can be used
            Assert.Equal(5, unit.AP);

            model.InfiniteAmmo = true;
            Perform(new ShotAction(unit, model.GetTile(10), rifle));
            Assert.Equal(10, rifle.LoadedAmmo);
            // With InfiniteAmmo the magazine stays at 10, while the shot still costs 4 AP: 5 - 4 =
            // 1.
            Assert.Equal(1, unit.AP);

            Cheat("removeItem_Jack Miller_Rifle");
            AssertIllegal(Perform(new ReloadAction(unit))); // no weapon to reload
            Assert.Equal(1, unit.AP);
        }

        [Fact]
        public void DoorOpensOnlyForTheKeyHolderThenLetsUnitsAndShotsThroughAndTheSwitchWorksOnce()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            // The cheat moves Jack without spending AP, so he keeps all 10.
            Cheat("move_Jack Miller_27_true");
            Door door = model.GetLevelObject<Door>(27);
            door.KeyId = "Key";
            // The closed door blocks the line of fire from 19 to 36, and the move to tile 28.
            Assert.False(Shot(model, 19, 36));
            AssertIllegal(Perform(new MoveAction(unit, model.GetTile(28))));

            List<IResultEvent> events = Perform(new LevelObjectAction(unit, UnitDirections.East, model.GetTile(27)));
            // Without the key the door reports it is locked, then the action is refused; two
            // events, and the door stays shut.
            Assert.IsType<ObjectLockedEvent>(events[0]);
            Assert.IsType<ActionIllegalEvent>(events[1]);
            Assert.False(door.IsOpen);

            unit.Container.Add(new UnitItem { Id = "Key" });
            Assert.Same(door, Assert.IsType<ObjectUsedEvent>(Assert.Single(Perform(new LevelObjectAction(unit, UnitDirections.East, model.GetTile(27))))).UsedObject);
            Assert.True(door.IsOpen);
            Assert.Null(unit.Container.GetObject("Key"));
            // Opening with the key uses the key up and costs 2 AP: 10 - 2 = 8.
            Assert.Equal(8, unit.AP);
            Assert.True(Shot(model, 19, 36));
            Assert.IsType<MoveOKEvent>(Assert.Single(Perform(new MoveAction(unit, model.GetTile(28)))));
            // Passing through the open door costs 1 AP.
            Assert.Equal(7, unit.AP);

            Cheat("move_Jack Miller_1_true");
            ControlSwitch alarm = model.GetLevelObject<ControlSwitch>(0);
            Assert.IsType<ObjectUsedEvent>(Assert.Single(Perform(new LevelObjectAction(unit, UnitDirections.West, model.GetTile(0)))));
            Assert.True(alarm.IsActivated);
            // The switch costs 2 AP: 7 - 5 = 2. Its second use below is refused, so it works only
            // once.
            Assert.Equal(5, unit.AP);
            AssertIllegal(Perform(new LevelObjectAction(unit, UnitDirections.West, model.GetTile(0))));
        }

        [Fact]
        public void ExchangeSwapsItemsWithAFriendAlongside()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            GameUnit friend = model.GetUnit(2);
            Cheat("move_" + friend.Name + "_10_true");
            Cheat("move_Ivan Petrov_17_true");
            // Ivan on tile 17 is also beside Jack but is an enemy, so only the friend's tile 10 is
            // offered.
            Assert.Equal(new[] { model.GetTile(10) }, model.GetExchangeUnitTiles(unit).Cast<GameTileModel>());

            ObjectContainer mine = unit.CloneContainer();
            ObjectContainer theirs = friend.CloneContainer();
            // The exchange is prepared on clones of both containers; ExchangeAction then applies
            // them to the real units.
            mine.MoveTo(theirs, "Grenade");
            Assert.IsType<ActionOKEvent>(Assert.Single(Perform(new ExchangeAction(mine, theirs))));
            Assert.Null(unit.Container.GetObject("Grenade"));
            Assert.Equal(2, friend.Container.Objects.Count(i => i.Id == "Grenade"));
            Assert.Equal(8, unit.AP);
            // The exchange costs 2 AP, and Jack turns to face his friend, who is one tile east.
            Assert.Equal(UnitDirections.East, unit.Direction);

            Cheat("move_Jack Miller_11_true");
            Cheat("move_" + friend.Name + "_12_true");
            // Tiles 11 and 12 are adjacent but split by the wall that also blocks shots between
            // them.
            Assert.Empty(model.GetExchangeUnitTiles(unit)); // the wall between them
        }

        [Fact]
        public void LootingMovesItemsOutOfALevelObjectsContainerAndAKilledUnitsBody()
        {
            GameModel model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            // Tile 17 holds no container, so the loot is refused.
            AssertIllegal(Perform(new UnitContainerAction(unit.CloneContainer(), new ObjectContainer(), 17))); // nothing to loot
            LevelObject mega = Assert.IsType<NewLevelObjectEvent>(Assert.Single(Cheat("megacont"))).NewObject;
            // The megacont cheat places its container on tile 9, Jack's own tile.
            Assert.Equal(9, mega.TileId);
            Assert.Equal(new[] { "Rifle", "Grenade" }, mega.Container.Objects.Select(i => i.Id));

            ObjectContainer mine = unit.CloneContainer();
            ObjectContainer loot = new ObjectContainer();
            loot.JoinFrom(mega.Container);
            // The rifle is moved from the joined copy of the container's items into Jack's cloned
            // container. The action with tile 9 applies both.
            loot.MoveTo(mine, "Rifle");
            Assert.IsType<ObjectUsedEvent>(Assert.Single(Perform(new UnitContainerAction(mine, loot, 9))));
            Assert.Equal(2, unit.Container.Objects.Count(i => i.Id == "Rifle"));
            Assert.Null(mega.Container.GetObject("Rifle"));
            // Looting costs 2 AP.
            Assert.Equal(8, unit.AP);

            // A killed enemy beside the unit leaves its body on its tile, holding its items.
            Cheat("move_Ivan Petrov_10_true");
            // The 80 damage matches Ivan's full life, so he dies beside Jack on tile 10 and
            // becomes a body container.
            DeadBodyObject body = Assert.Single(Cheat("hitUnit_Ivan Petrov_80").OfType<UnitBecomesContainerEvent>()).UsedObject;
            Assert.Equal(10, body.TileId);
            Assert.Equal("Rifleman", body.UnitClass);
            Assert.Equal(new[] { "Rifle", "Grenade" }, body.Container.Objects.Select(i => i.Id));
            // The body's tile now counts as a usable level object for Jack.
            Assert.Contains(model.GetTile(10), model.GetUsableLevelObjectTiles(unit).Cast<GameTileModel>());
            mine = unit.CloneContainer();
            loot = new ObjectContainer();
            loot.JoinFrom(body.Container);
            loot.MoveTo(mine, "Grenade");
            Assert.IsType<ObjectUsedEvent>(Assert.Single(Perform(new UnitContainerAction(mine, loot, 10))));
            Assert.Equal(2, unit.Container.Objects.Count(i => i.Id == "Grenade"));
            Assert.Equal(new[] { "Rifle" }, body.Container.Objects.Select(i => i.Id));
        }

        [Fact]
        public void EndOfTurnGoesToTheForecastUnitAndTheOrderUpdateReportsTheChange()
        {
            GameModel model = TestGame.Start();
            InitiativeTurnController turns = (InitiativeTurnController)Combat.TurnController;
            List<GameUnit> order = turns.GetUnitsInOrder(6);
            // At the start, the model's start order equals the forecast of the next six turns, so
            // no update is reported.
            Assert.Equal(order, model.StartOrderList);
            Assert.Null(turns.CheckInitiativeUpdates(6, order[0]));

            // Ends the first unit's turn and sets its facing to North.
            NextTurnEvent next = Assert.IsType<NextTurnEvent>(Assert.Single(Perform(new NextTurnAction(order[0], UnitDirections.North, 270))));
            Assert.Equal(order[0].OwnerId, next.OldPlayerId);
            Assert.Equal(order[1].OwnerId, next.NewPlayerId);
            Assert.False(next.Forced);
            Assert.Equal(UnitDirections.North, order[0].Direction);
            Assert.Same(order[1], Combat.TurnController.GetCurrentUnit());
            // The next unit starts with a full 10 AP.
            Assert.Equal(10, order[1].AP);

            OrderListChangedEvent changed = turns.CheckInitiativeUpdates(6, order[1]);
            Assert.Equal(turns.GetUnitsInOrder(6), changed.NewOrderList);
            // The new order is also stored as the model's start order. A second check with the
            // same unit therefore finds no change and gives null.
            Assert.Same(changed.NewOrderList, model.StartOrderList);
            Assert.Null(turns.CheckInitiativeUpdates(6, order[1]));

            // Two turns given up before the queue is processed both pass.
            List<GameUnit> coming = turns.GetUnitsInOrder(3);
            turns.PlayerGivesTurnQueued(true);
            turns.PlayerGivesTurnQueued(true);
            turns.ProcessQueues();
            // Two turns given up in the queue both pass, so the third unit of the forecast becomes
            // current.
            Assert.Same(coming[2], turns.GetCurrentUnit());
        }

        [Fact]
        public void UnitByUnitTurnsPassOverDeadUnitsAndPlayersWithoutUnits()
        {
            GameModel model = TestGame.Start();
            TurnController turns = new TurnController();
            // Replaces the model's private turn controller with a plain TurnController that gives
            // turns unit by unit.
            typeof(GameModel).GetField("turnController", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, turns);
            model.GetUnit(3).Life = 0;
            turns.Start(model.GetUnit(1).OwnerPlayer);
            Perform(new NextTurnAction(turns.GetCurrentPlayer()));
            Assert.Same(model.GetUnit(2), turns.GetCurrentUnit());
            Perform(new NextTurnAction(turns.GetCurrentPlayer()));
            // After unit 2, the dead unit 3 is passed over and unit 4 gets the turn.
            Assert.Same(model.GetUnit(4), turns.GetCurrentUnit());

            // A player who owns no unit has no current unit.
            Player second = model.GetUnit(4).OwnerPlayer;
            model.Units.RemoveAll(u => u.OwnerPlayer == second);
            turns.Start(second);
            // Starting the turn of a player who owns no units leaves no current unit.
            Assert.Null(turns.GetCurrentUnit());
        }

        [Fact]
        public void ScriptedUnitStateSetsActivityControllerAmmoAndLife()
        {
            GameModel model = TestGame.Start();
            GameUnit enemy = model.GetUnit(3);
            ActiveStateChangedEvent changed = Assert.IsType<ActiveStateChangedEvent>(Assert.Single(
                Perform(new UnitActiveStateAction(enemy, false, UnitControllerType.AI, 0, 50, 3))));
            Assert.False(changed.State);
            Assert.False(enemy.Active);
            Assert.Equal(UnitControllerType.AI, enemy.Controller);
            Assert.Equal(50, enemy.Life);
            Assert.Equal(3, enemy.GetCurrentWeapon().LoadedAmmo);
            // The trailing 0, 50 and 3 end up as 0 rounds in reserve, 50 life and 3 loaded.
            Assert.Equal(0, enemy.GetCurrentWeapon().AmmoInReserve);

            // Setting an already inactive unit inactive again only reports ActionOKEvent. The null
            // controller and the -1 values leave controller, life and ammo as they were.
            Assert.IsType<ActionOKEvent>(Assert.Single(Perform(new UnitActiveStateAction(true, "Ivan Petrov", false, null, 0, -1, -1))));
            Assert.IsType<ActiveStateChangedEvent>(Assert.Single(Perform(new UnitActiveStateAction(true, "Ivan Petrov", true, null, 0, -1, -1))));
            Assert.True(enemy.Active);
            Assert.Equal(UnitControllerType.AI, enemy.Controller);
            Assert.Equal(50, enemy.Life);
        }

        [Fact]
        public void LineOfFireStopsAtSolidWallsAndCoverShieldsTheTileItBorders()
        {
            GameModel model = TestGame.Start();
            Assert.True(Shot(model, 9, 11));
            // The test level's line of fire from 9 to 27 passes through grid corners without being
            // blocked.
            Assert.True(Shot(model, 9, 27));  // through two grid corners
            Assert.True(Shot(model, 9, 41));  // over the low cover
            Assert.True(Shot(model, 38, 54)); // past the high cover
            Assert.False(Shot(model, 11, 12));
            // The wall between 11 and 12 blocks the line in both directions.
            Assert.False(Shot(model, 12, 11));
            Assert.False(Shot(model, 9, 14));

            bool low;
            Assert.True(WeaponHelper.IsBehindCover(model.GetTile(25), model.GetTile(9), out low));
            // Tile 25 is covered against a shot from 9 by the low cover that moving onto 25 had to
            // cross.
            Assert.True(low);
            Assert.True(WeaponHelper.IsBehindCover(model.GetTile(46), model.GetTile(14), out low));
            Assert.False(low);
            // Cover shields only the tile it borders, so swapping shooter and target gives no
            // cover.
            Assert.False(WeaponHelper.IsBehindCover(model.GetTile(9), model.GetTile(25)));
            Assert.False(WeaponHelper.IsBehindCover(model.GetUnit(1), model.GetTile(11)));
        }

        [Fact]
        public void CombatEndsWhenASideIsDeadInADrawWhenAllAreOrByTheWinCheat()
        {
            GameModel model = TestGame.Start();
            Cheat("hitUnit_Ivan Petrov_80");
            // One enemy dead is not enough; the combat ends only when the second falls.
            Assert.Equal(CombatState.Game, model.State);
            Cheat("hitUnit_Oleg Sokolov_80");
            Assert.Equal(CombatState.Finished, model.State);
            Assert.Equal(UnitFaction.Faction1, Combat.PlayerManager.GetWinner().Faction);
            Assert.Equal(UnitFaction.Faction2, Combat.PlayerManager.GetLoser().Faction);

            model = TestGame.Start();
            GameUnit unit = TurnOf(model, 1);
            int[] tiles = { 17, 18, 25, 26 };
            for (int i = 0; i < 4; i++)
            {
                model.Units[i].Life = 1;
                // All four units, Jack included, are set to 1 life in the two-by-two block around
                // tile 18.
                Cheat("move_" + model.Units[i].Name + "_" + tiles[i] + "_true");
            }
            model.AbsoluteAccuracy = true;
            Perform(new ShotAction(unit, model.GetTile(18), (Weapon)unit.Container.GetObject("Grenade"), true));
            Assert.Empty(model.GetAliveUnits());
            // The sure grenade kills every unit, thrower included, and no side left alive means a
            // draw.
            Assert.Equal(CombatState.Draw, model.State);

            model = TestGame.Start();
            // The win cheat ends a fresh combat at once, with Faction1 as the winner.
            Assert.IsType<ActionOKEvent>(Assert.Single(Cheat("win")));
            Assert.Equal(CombatState.Finished, model.State);
            Assert.Equal(UnitFaction.Faction1, Combat.PlayerManager.GetWinner().Faction);
            Assert.Equal(UnitFaction.Faction2, Combat.PlayerManager.GetLoser().Faction);
        }
    }
}
