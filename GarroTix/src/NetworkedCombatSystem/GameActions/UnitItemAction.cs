/*
 * Uses an item from the unit's own container. Execute checks CanGo and the flat AP cost, looks the
 * item up by its string id and activates it. AP is charged only when activation succeeds. The item
 * adds its own events to the same list before ItemUsedEvent is appended, so the caller gets them
 * in that order. Null is returned when the unit cannot act.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// UnitItemAction defines an item use by an unit
    /// </summary>
    [Serializable]
    public class UnitItemAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int unitId = -1;
        /// <summary>
        /// Only the id is kept, so the item is looked up again in the unit's container when Execute
        /// runs. An item removed in between gives an illegal event.
        /// </summary>
        protected string itemId = "";

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected UnitItemAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public UnitItemAction() { }

        public UnitItemAction(GameUnit unit, UnitItem item) : base (unit.OwnerId) 
        {
            this.unitId = unit.Id;
            this.itemId = item.Id;
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public static int GetCost(GameUnit unit) { return 2; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }

        //
        ////////////////////////////////////////////////////////////////

        public override List<IResultEvent> Execute()
        {
            GameUnit unit = Unit;
            List<IResultEvent> results = new List<IResultEvent>();

            if (unit.CanGo())
            {
                // Using an item costs a flat 2 AP.
                int neededAP = GetCost(unit);

                // The AP check comes before the item lookup, so a unit short on AP gets an illegal
                // event even for an id it does not hold.
                if (neededAP > unit.AP)
                {
                    results.Add(new ActionIllegalEvent());
                }
                else
                {
                    UnitItem item = unit.Container.GetObject(itemId);

                    if (item == null)
                    {
                        results.Add(new ActionIllegalEvent());
                        return results;
                    }

                    // The item is activated with no target and adds its own events to results. AP
                    // is taken only if it succeeds.
                    bool actionResult = item.Activate(null, results, new object[] { });
                    // On failure, any events the item already added stay in the list ahead of the
                    // illegal event.
                    if (!actionResult)
                    {
                        results.Add(new ActionIllegalEvent());
                        return results;
                    }
                    unit.AP -= neededAP;
                    results.Add(new ItemUsedEvent(unit, itemId));
                }

                return results;
            }
            // null, not an illegal event, tells the caller the unit cannot act at all.
            return null;


        }
    }
}
