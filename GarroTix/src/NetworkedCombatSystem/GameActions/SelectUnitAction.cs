/*
 * Holds the ids of a unit and a next unit plus a facing direction. Execute throws an exception on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class SelectUnitAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int unitId = -1;
        protected int nextUnitId = -1;
        protected int direction = 0;

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected SelectUnitAction(SerializationInfo info, StreamingContext context)
        {
            // This constructor does not chain to base(info, context) as the other actions do; it
            // fills the fields through SerializationHelper.Deserialize instead.
            SerializationHelper.Deserialize(this, info, context);
        }

        public SelectUnitAction() { }

        /// <summary>
        /// Both units must be non-null because their ids are read right away, and the owner id
        /// comes from the first unit.
        /// </summary>
        public SelectUnitAction(GameUnit unit, GameUnit nextUnit, UnitDirections dir) : base(unit.OwnerId)
        {
            unitId = unit.Id;
            nextUnitId = nextUnit.Id;
            Direction = dir;
        }

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public static int GetCost(GameUnit unit) { return 0; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }
        public GameUnit NextUnit { get { return model.GetUnit(nextUnitId); } }
        /// <summary>
        /// The direction is kept as an int, and this property casts it to and from UnitDirections.
        /// </summary>
        public UnitDirections Direction { get { return (UnitDirections)direction; } set { direction = (int)value; } }

        //
        ////////////////////////////////////////////////////////////////

        public override List<IResultEvent> Execute()
        {
            throw new Exception("Select action is currently disabled ");
        }
    }
}
