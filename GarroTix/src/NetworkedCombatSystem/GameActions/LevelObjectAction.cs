/*
 * Lets a unit use a usable level object next to it, such as a door, for a fixed action-point cost.
 * The constructor stores the unit id, facing direction and tile id as plain ints, and the Unit
 * property finds the unit in the model again on each read. Execute checks that the unit can act
 * and has the AP, asks the model for the usable object, and spends the AP and turns the unit only
 * after the object's Use call succeeds.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class LevelObjectAction : BaseAction, ISerializable, IAction
    {
        protected int unitId = -1;
        protected int tileId = -1;
        /// <summary>
        /// Stored as an int cast from UnitDirections; the Direction property casts it back.
        /// </summary>
        protected int direction = 0;
        
        protected LevelObjectAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public LevelObjectAction()
        {
        }

        public LevelObjectAction(GameUnit unit, UnitDirections dir, GameTileModel tile)
            : base(unit.OwnerId)
        {
            this.unitId = unit.Id;
            this.direction = (int)dir;
            this.tileId = tile.Id;
        }
        
        /// <summary>
        /// The cost is 2 for every unit; the unit argument is not read.
        /// </summary>
        public static int GetCost(GameUnit unit) { return 2; }
                
        public GameUnit Unit
        {
            get { return model.GetUnit(this.unitId); }
        }

        public UnitDirections Direction
        {
            get { return (UnitDirections)direction; }
        }
        
        public override List<IResultEvent> Execute()
        {
            GameModel model = this.model;
            GameUnit unit = Unit;
            List<IResultEvent> resultEvents = new List<IResultEvent>();
                
            // When the unit cannot act, Execute skips to the end and returns null, not an event
            // list, so callers must handle a null result.
            if (unit.CanGo())
            {
                int cost = GetCost(unit);
                if (cost > unit.AP)
                {
                    resultEvents.Add(new ActionIllegalEvent());
                }
                else
                {
                    LevelObject lvlObj = model.GetUsableLevelObject(unit, Direction, tileId);
                    if (lvlObj == null)
                    {
                        resultEvents.Add(new ActionIllegalEvent());
                        return resultEvents;
                    }
                    // Use may add its own events before it fails; those stay in the list and an
                    // illegal event is added after them.
                    bool success = lvlObj.Use(unit, resultEvents);
                    if (!success)
                    {
                        resultEvents.Add(new ActionIllegalEvent());
                        return resultEvents;
                    }
                    // The AP is only spent after a successful use, e.g. a unit with 3 AP ends with
                    // 1.
                    unit.AP -= cost;
                    unit.Direction = Direction;
                    resultEvents.Add(new ObjectUsedEvent(unit, lvlObj));
                }
                
                return resultEvents;
            }

            return null;
        }
    }
}
