using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Event is triggered when a unit was removed.
	/// </summary>
	public class UnitRemovedEvent : BaseEvent, IResultEvent
    {
        /// <summary>
        /// UnitId reads the stored id directly, without the model lookup that Unit performs.
        /// </summary>
        protected int unitId = -1;

        public UnitRemovedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitRemovedEvent"/> class.
        /// </summary>
        /// <param name="unit">Unit.</param>
        public UnitRemovedEvent(GameUnit unit)
        {
            unitId = unit.Id;
        }

        /// <summary>
        /// Gets the unit id.
        /// </summary>
        /// <value>The unit id.</value>
        public int UnitId
        {
            get
            {
                return unitId;
            }
        }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public GameUnit Unit
        {
            get
            {
                // Resolved from Combat.Model on each read rather than held as a reference.
                return Combat.Model.GetUnit(unitId);
            }
        }

    }
}
