using System;
using System.Runtime.Serialization;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Event is triggered when a unit's weapons have been reloaded.
    /// </summary>
    [Serializable]
    public class WeaponReloadedEvent : BaseEvent, IResultEvent
    {
        /// <summary>
        /// Only the unit id is stored. It stays -1 until set by the constructor or UnitId.
        /// </summary>
        protected int unitId = -1;

        protected WeaponReloadedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public WeaponReloadedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.WeaponReloadedEvent"/> class.
        /// </summary>
        /// <param name="unit">Unit.</param>
        public WeaponReloadedEvent(GameUnit unit)
        {
            this.unitId = unit.Id;
        }

        /// <summary>
        /// Gets or sets the id of the unit.
        /// </summary>
        /// <value>The unit id.</value>
        public int UnitId
        {
            get
            {
                return unitId;
            }
            // Unlike the other result events, the unit can be reassigned after construction, and
            // Unit follows the new id.
            set
            {
                unitId = value;
            }
        }

        /// <summary>
        /// Gets the reloaded unit.
        /// </summary>
        /// <value>The unit.</value>
        public GameUnit Unit
        {
            get
            {
                GameModel model = Combat.Model;
                return model.GetUnit(unitId);
            }
        }
    }
}
