/*
 * Passes the acting player's turn on through Combat.TurnController. The unit form first sets the
 * stored unit's facing direction and angle before the turn is queued. Both forms return an empty
 * result list, and the action costs no AP.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;



namespace GarroTix.NetworkedCombatSystem.GameActions
{
    [Serializable]
    public class NextTurnAction : BaseAction, ISerializable, IAction
    {
        protected NextTurnAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public NextTurnAction() { }

        /// <summary>
        /// Simple mode only passes the turn on, without changing any unit.
        /// </summary>
        public NextTurnAction(Player player) : base(player.Id) 
        { 
            simpleMode = true;
        }

        public NextTurnAction(GameUnit unit, UnitDirections dir, double angle) : base(unit.OwnerId)
        {
            simpleMode = false;
            unitId = unit.Id;
            direction = dir;
            this.angle = angle;
        }

        /// <summary>
        /// The parameterless constructor leaves this false, so Execute then takes the unit path and
        /// needs unitId to name a unit in the model.
        /// </summary>
        protected bool simpleMode = false;

        protected int unitId = -1;
        protected double angle = 0;
        protected UnitDirections direction = UnitDirections.None;


        public static int GetCost(GameUnit unit) { return 0; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }

        public override List<IResultEvent> Execute()
        {
            if (simpleMode)
            {
                Combat.TurnController.UnitGivesTurnQueued();
                return new List<IResultEvent>();
            }

            // Sets the unit's facing before the turn is passed on.
            Unit.Direction = direction;
            Unit.Angle = angle;
                        
            Combat.TurnController.UnitGivesTurnQueued();
            return new List<IResultEvent>();
        }
    }
}
