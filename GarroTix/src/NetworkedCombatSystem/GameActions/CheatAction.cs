using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// Debug command. The string picks a handler, and its parameters follow, separated by '_'.
    /// </summary>
    [Serializable]
    public class CheatAction : BaseAction, ISerializable, IAction
    {
		protected string cheat = "";
		protected CheatAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public CheatAction() 
		{            
        }

        /// <summary>
        /// Issued on behalf of whoever's turn it is at construction.
        /// </summary>
        public CheatAction(string cheat) 
			: base(Combat.TurnController.GetCurrentPlayer().Id)
        {
            this.cheat = cheat;
        }
		
        /// <summary>
        /// Prefix tests run top-down, so "moveObject" has to be tested before "move", which also
        /// matches it. Unknown commands yield ActionIllegalEvent. "skipEvent" and "interrupt…" only
        /// acknowledge.
        /// </summary>
        public override List<IResultEvent> Execute()
        {
            GameModel model = Combat.Model;
            List<IResultEvent> resultEvents = new List<IResultEvent>();

            if( cheat == "win")
			{
                Win(model, resultEvents);
			}
			else if( cheat == "lose")
			{
                Lose(model, resultEvents);
			}
			else if( cheat == "megacont")
			{
                AddMegacontainer(model, resultEvents);
			}
			else if( cheat == "skipEvent")
			{
                resultEvents.Add(new ActionOKEvent());
			}
			else if( cheat.StartsWith("interrupt"))
			{
                resultEvents.Add(new ActionOKEvent());
			}
			else if( cheat.StartsWith("spawn"))
			{
                SpawnUnit(model, cheat, resultEvents);
			}
			else if( cheat.StartsWith("removeItem"))
			{
                RemoveItem(model, cheat, resultEvents);
			}
			else if( cheat.StartsWith("hitUnit"))
			{
                HitUnit(model, cheat, resultEvents);
			}
			else if( cheat.StartsWith("addItem"))
			{
                AddItem(model, cheat, resultEvents);
			}
			else if( cheat.StartsWith("resetAmmo"))
			{
                ResetAmmo(model, cheat, resultEvents);
			}
			else if( cheat.StartsWith("moveObject"))
			{
                MoveObject(model, cheat, resultEvents);
			}
            else if (cheat.StartsWith("openDoor"))
            {
                OpenDoor(model, cheat, resultEvents);
            }
            else if (cheat.StartsWith("move"))
            {
                Move(model, cheat, resultEvents);
            }
			else
			{
				resultEvents.Add( new ActionIllegalEvent());
			}

			return resultEvents;

        }

		private void Win(GameModel model, List<IResultEvent> resultEvents)
		{
			model.CheatWin = true;
			resultEvents.Add( new ActionOKEvent());
		}

		/// <summary>
		/// Format is "lose": the local side loses, the other side wins. On a node with no player of
		/// its own (a MasterClient master) the side of the cheat's sender loses.
		/// </summary>
		private void Lose(GameModel model, List<IResultEvent> resultEvents)
		{
			Player me = Combat.PlayerManager.GetMyPlayer() ?? Sender;
			model.State = CombatState.Finished;
			Combat.PlayerManager.SetPlayerLost(me);
			Combat.PlayerManager.SetPlayerWon(model.GetOppositePlayer(me));
			resultEvents.Add( new ActionOKEvent());
		}

		/// <summary>
		/// Format is "megacont": a Mega level object on the current unit's tile, its container
		/// holding a copy of each item the unit classes carry.
		/// </summary>
 		private void AddMegacontainer(GameModel model, List<IResultEvent> resultEvents)
		{
			LevelObject obj = LevelObjectsStorage.Instance.Create(LevelObject.Mega);
			obj.Pose(Combat.TurnController.GetCurrentUnit().SafeTile);
			obj.LoadPersonalContainer(CreateMegaContainer());
			model.LevelObjects.Add(obj);
			resultEvents.Add(new NewLevelObjectEvent(obj));
		}

		/// <summary>
		/// A new container with a copy of each item (one per id) the unit class templates carry.
		/// </summary>
		private static ObjectContainer CreateMegaContainer()
		{
			ObjectContainer container = new ObjectContainer();
			foreach(GameUnit template in UnitsStorage.Instance.ObjectInstances.Values)
			{
				foreach(UnitItem item in template.Container.Objects)
				{
					if(container.GetObject(item.Id) == null) container.Add(item.Clone());
				}
			}
			return container;
		}

        /// <summary>
        /// The unit with that name; an unknown name is logged and reported as illegal.
        /// </summary>
        private GameUnit FindUnit(GameModel model, string name, List<IResultEvent> resultEvents)
        {
            GameUnit unit = model.FindUnit(name);
            if (unit == null)
            {
                Logging.Log(LogLevel.ERROR, "Unknown unit: " + name);
                resultEvents.Add(new ActionIllegalEvent());
            }
            return unit;
        }

        /// <summary>
        /// Format is "openDoor_&lt;unit&gt;_&lt;tileId&gt;": the unit opens the door on that tile
        /// from wherever it stands. A door that is open already or locked to the unit is illegal.
        /// </summary>
        private void OpenDoor(GameModel model, string message, List<IResultEvent> resultEvents)
        {
            string[] parts = message.Split('_');
            GameUnit unit = FindUnit(model, parts[1], resultEvents);
            if (unit == null) return;
            Door door = model.GetLevelObject<Door>(Convert.ToInt32(parts[2]));
            if (door == null || !door.Use(unit, resultEvents))
            {
                resultEvents.Add(new ActionIllegalEvent());
                return;
            }
            resultEvents.Add(new ObjectUsedEvent(unit, door, true));
        }

        /// <summary>
        /// Format is "move_&lt;unit&gt;_&lt;tileId&gt;_&lt;force&gt;", e.g.
        /// "move_&lt;unit&gt;_42_false". Fewer than four parts throws.
        /// </summary>
        private void Move(GameModel model, string message, List<IResultEvent> resultEvents)
        {
            string[] parts = message.Split('_');
            GameUnit unit = model.FindUnit(parts[1]);
            if (unit == null)
            {
                Logging.Log(LogLevel.ERROR, "Trying to move unknown unit: " + parts[1]);
                resultEvents.Add(new ActionIllegalEvent());
                return;
            }
            GameTileModel tile = model.GetTile(Convert.ToInt32(parts[2]));
            bool forceMove = Convert.ToBoolean(parts[3]);
            if (unit.SafeTileId == tile.Id) // unit is already there
            {
                resultEvents.Add(new ActionOKEvent());
                return;
            }
            // A forced move places the unit directly, skipping MoveAction; it only needs the
            // target to be free.
            if (forceMove)
            {
                if (!tile.IsFree())
                {
                    Logging.Log(LogLevel.ERROR, "Tile is busy: " + tile.Dump());
                    resultEvents.Add(new ActionIllegalEvent());
                    return;
                }
                else
                {
                    if (unit.SafeTileId == -1) Logging.Log(LogLevel.ERROR, "Unit has tileId==-1 ! " + unit.Dump());
                    else unit.SafeTile.RemoveUnit(unit);
                    tile.PoseUnit(unit);
                    resultEvents.Add(new ActionOKEvent());
                }
            }
            else
            {
                // On failure, each free tile within range 1 that has a shot at the target is
                // tried, and the first success is kept. If none works, the events hold the last
                // failure.
                MoveAction action = new MoveAction(unit, tile);
                action.StoryMode = true;
                action.ExecuteNested(resultEvents);
                if (ActionHelper.Instance.HasIllegalEvent(resultEvents))
                {
                    Logging.Log(LogLevel.ERROR, "Movement is not possible: " + tile.Dump() + ". Trying nearby tiles");
                    System.Collections.ArrayList nearby = model.GetTilesInRange(tile, 1);
                    foreach (GameTileModel t in nearby)
                    {
                        if (t.IsFree() && WeaponHelper.IsShotPossible(t, tile))
                        {
                            action = new MoveAction(unit, t);
                            action.StoryMode = true;
                            // Drops the previous attempt's events, so only the final attempt's
                            // outcome is returned.
                            resultEvents.Clear();
                            action.ExecuteNested(resultEvents);
                            if (!ActionHelper.Instance.HasIllegalEvent(resultEvents))
                            {
                                Logging.Log(LogLevel.ERROR, "Moving to a nearby tile: " + t.Dump());
                                break;
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Format is "addItem_&lt;unit&gt;_&lt;itemId&gt;": the unit gets a copy of that item as
		/// the mega container holds it.
		/// </summary>
		private void AddItem(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			GameUnit unit = FindUnit(model, parts[1], resultEvents);
			if(unit == null) return;
			UnitItem item = CreateMegaContainer().GetObject(parts[2]);
			if(item == null)
			{
				resultEvents.Add(new ActionIllegalEvent());
				return;
			}
			unit.Container.Add(item);
			resultEvents.Add(new UnitInventoryUpdatedEvent());
		}

		/// <summary>
		/// Format is "removeItem_&lt;unit&gt;_&lt;itemId&gt;": one item with that id leaves the
		/// unit's container.
		/// </summary>
		private void RemoveItem(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			GameUnit unit = FindUnit(model, parts[1], resultEvents);
			if(unit == null) return;
			unit.Container.Remove(parts[2]);
			resultEvents.Add(new UnitInventoryUpdatedEvent());
		}

		/// <summary>
		/// Format is "hitUnit_&lt;unit&gt;_&lt;damage&gt;": the current unit deals that damage to
		/// the unit, which dies when its life runs out. A dead unit is illegal.
		/// </summary>
		private void HitUnit(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			GameUnit unit = FindUnit(model, parts[1], resultEvents);
			if(unit == null) return;
			if(unit.IsDead())
			{
				resultEvents.Add(new ActionIllegalEvent());
				return;
			}
			GameUnit attacker = Combat.TurnController.GetCurrentUnit();
			int hit = unit.Hit(Convert.ToInt32(parts[2]), attacker, resultEvents);
			resultEvents.Add(new UnitHitEvent(unit, hit, false, attacker));
			if(unit.ProcessDeath(resultEvents))
			{
				resultEvents.Add(new UnitKilledEvent(unit, null, attacker.Name, attacker.SafeTileId));
			}
		}
		
		/// <summary>
		/// Format is "resetAmmo_&lt;unit&gt;": the unit's current weapon gets its default ammo
		/// back. A unit with no weapon is illegal.
		/// </summary>
		private void ResetAmmo(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			GameUnit unit = FindUnit(model, parts[1], resultEvents);
			if(unit == null) return;
			if(unit.GetCurrentWeapon() == null)
			{
				resultEvents.Add(new ActionIllegalEvent());
				return;
			}
			unit.GetCurrentWeapon().ResetAmmo();
			resultEvents.Add(new WeaponReloadedEvent(unit));
		}		
		
		/// <summary>
		/// Format is "moveObject_&lt;fromTile&gt;_&lt;toTile&gt;". A missing object is logged but
		/// still reported as OK.
		/// </summary>
		private void MoveObject(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			int oldTile = Convert.ToInt32(parts[1]);
			int newTile = Convert.ToInt32(parts[2]);
			LevelObject obj = model.GetLevelObject<LevelObject>(oldTile);
            if (obj == null)
            {
                Logging.Log(LogLevel.WARN, "Cannot find object on tile: " + oldTile);
                resultEvents.Add(new ActionOKEvent());
                return;
            }
            obj.Move(model.GetTile(newTile));
			resultEvents.Add(new ObjectMovedEvent(oldTile, newTile));
		}

		private void SpawnUnit(GameModel model, string message, List<IResultEvent> resultEvents)
		{
			SpawnUnit(model, message, UnitControllerType.AI, resultEvents); 
		}

		/// <summary>
		/// Format is "spawn_&lt;class&gt;_&lt;tileId&gt;_&lt;playerId&gt;_&lt;name&gt;": a new unit
		/// of that class for that player on a free tile. It takes its first turn as any unit new
		/// to the combat does.
		/// </summary>
 		private void SpawnUnit(GameModel model, string message, UnitControllerType control, List<IResultEvent> resultEvents)
		{
			string[] parts = message.Split('_');
			GameTileModel tile = model.GetTile(Convert.ToInt32(parts[2]));
			Player player = Combat.PlayerManager.GetPlayerById(Convert.ToInt32(parts[3]));
			if(tile == null || !tile.IsFree() || player == null)
			{
				resultEvents.Add(new ActionIllegalEvent());
				return;
			}
			GameUnit unit = new GameUnit(parts[1]);
			unit.LoadContainer(UnitsStorage.Instance.GetContainer(unit.Class));
			foreach(GameUnit u in model.Units) unit.Id = Math.Max(unit.Id, u.Id + 1);
			unit.Name = parts[4];
			unit.OwnerId = player.Id;
			unit.Faction = player.Faction;
			unit.Controller = control;
			model.AddUnit(unit);
			tile.PoseUnit(unit);
			unit.CalculateNewUnitInitiativeTurn();
			resultEvents.Add(new UnitAddedEvent(unit));
		}

    }
}
