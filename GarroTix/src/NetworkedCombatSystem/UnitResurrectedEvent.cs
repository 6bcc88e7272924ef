using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Event is triggered when a unit was resurrected.
	/// </summary>
	public class UnitResurrectedEvent : BaseEvent, IResultEvent
    {
        /// <summary>
        /// Only the unit id is stored. It stays -1 until set by the unit constructor.
        /// </summary>
        protected int unitId = -1;

        public UnitResurrectedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitResurrectedEvent"/> class.
        /// </summary>
        /// <param name="unit">Unit.</param>
        public UnitResurrectedEvent(GameUnit unit)
        {
            unitId = unit.Id;
        }

        /// <summary>
        /// Gets the resurrected unit.
        /// </summary>
        /// <value>The unit.</value>
        public GameUnit Unit
        {
            get
            {
                // Resolved from Combat.Model on each read, so it reflects the unit's current
                // state.
                return Combat.Model.GetUnit(unitId);
            }
        }
    }
}
