using System;
using System.Runtime.Serialization;
using System.Collections;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Event that is triggered when a unit attack, but the target unit is escaped.
	/// </summary>
	[Serializable]
    public class UnitMissedEvent : BaseEvent, IResultEvent, ISerializable
    {
        /// <summary>
        /// unitId is the attacker, and ids holds the missed targets joined by '_'.
        /// </summary>
        protected int unitId = -1;
        protected string weaponId = "";
        protected string ids = "";
        protected UnitMissedEvent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public UnitMissedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitMissedEvent"/> class.
        /// </summary>
        /// <param name="unit">Attacker.</param>
        /// <param name="weapon">Used weapon.</param>
        /// <param name="units">Target units that were missed.</param>
        public UnitMissedEvent(GameUnit unit, Weapon weapon, ArrayList units)
        {
            // Unlike UnitKilledEvent, the weapon is required here, since its Id is read without a
            // null check.
            this.unitId = unit.Id;
            this.weaponId = weapon.Id;
            for (int i = 0; i < units.Count; i++)
            {
                GameUnit u = (GameUnit)units[i];
                this.ids += u.Id.ToString();
                if (i != units.Count - 1)
                {
                    this.ids += "_";
                }
            }
        }

        /// <summary>
        /// Gets the weapon id.
        /// </summary>
        /// <value>The weapon id.</value>
        public string WeaponId
        {
            get
            {
                return weaponId;
            }
        }

        /// <summary>
        /// Gets the attacker unit.
        /// </summary>
        /// <value>The unit.</value>
        public GameUnit Unit
        {
            get
            {
                return Combat.Model.GetUnit(unitId);
            }
        }

        /// <summary>
        /// Targets come back in the order they were given, so targets 2 and 5 stored as "2_5"
        /// return as units 2 and 5.
        /// </summary>
        public ArrayList GetUnits()
        {
            string[] idsList = ids.Split(new char[1] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            GameModel model = Combat.Model;
            ArrayList units = new ArrayList();
            foreach (string idString in idsList)
            {
                units.Add(model.GetUnit(Convert.ToInt32(idString)));
            }
            return units;
        }
    }
}
