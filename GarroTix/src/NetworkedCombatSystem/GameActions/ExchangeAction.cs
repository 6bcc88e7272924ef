/*
 * Carries out an item exchange between two units: the caller supplies each unit's container as it
 * should end up, and Execute, once unit1 can act and has the AP, loads both into their units.
 * Units are resolved through GameModel.Instance by the id of each container's holder.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// unit1 is the acting side: it pays the AP and turns to face unit2. Both units reload their
    /// containers.
    /// </summary>
    [Serializable]
    public class ExchangeAction : BaseAction, ISerializable, IAction
    {
        /// <summary>
        /// Each container's Holder must be a GameUnit; otherwise the as-cast yields null and Unit1
        /// or Unit2 throws when read.
        /// </summary>
        protected ObjectContainer container1;
        protected ObjectContainer container2;

        protected ExchangeAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ExchangeAction()
        {
        }

        /// <summary>
        /// The action is issued on behalf of unit1's owner.
        /// </summary>
        public ExchangeAction(ObjectContainer container1, ObjectContainer container2)
            : base(container1.GetUnit().OwnerId)
        {
            this.container1 = container1;
            this.container2 = container2;
        }

        public GameUnit Unit1
        {
            get { return GameModel.Instance.GetUnit((container1.Holder as GameUnit).Id); }
        }

        public GameUnit Unit2
        {
            get { return GameModel.Instance.GetUnit((container2.Holder as GameUnit).Id); }
        }
        
        /// <summary>
        /// Returns null, not an event list, when unit1 cannot act. The cost is shared with
        /// LevelObjectAction (2 AP).
        /// </summary>
        public override List<IResultEvent> Execute()
        {
            GameUnit unit1 = Unit1;
            GameUnit unit2 = Unit2;
            List<IResultEvent> resultEvents = new List<IResultEvent>();
                
            if (unit1.CanGo())
            {
                int cost = LevelObjectAction.GetCost(unit1);
                // With too little AP, for example AP 1 against a cost of 2, only an illegal event
                // is returned: no AP is spent, the unit does not turn and neither container is
                // loaded.
                if (cost > unit1.AP)
                {
                    resultEvents.Add(new ActionIllegalEvent());
                }
                else
                {
                    unit1.AP -= cost;
                    unit1.Direction = unit1.GetDirection(unit2.SafeTile);
                    unit1.LoadContainer(container1);
                    unit2.LoadContainer(container2);
                    resultEvents.Add(new ActionOKEvent());
                }
                
                return resultEvents;
            }

            return null;
        }
    }
}
