using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Event is triggered when a unit was not resurrected.
    /// </summary>
    public class UnitNotResurrectedEvent : BaseEvent, IResultEvent
    {
        /// <summary>
        /// Only the unit id is stored. It stays -1 when built with the parameterless constructor.
        /// </summary>
        protected int unitId = -1;

        public UnitNotResurrectedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitNotResurrectedEvent"/> class.
        /// </summary>
        /// <param name="unit">Unit.</param>
        public UnitNotResurrectedEvent(GameUnit unit)
        {
            unitId = unit.Id;
        }

        /// <summary>
        /// Gets the unit that was not resurrected.
        /// </summary>
        /// <value>The unit.</value>
        public GameUnit Unit
        {
            get
            {
                // Looked up on each read, so the result follows the current Combat.Model.
                return Combat.Model.GetUnit(unitId);
            }
        }
    }
}
