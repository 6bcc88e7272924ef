using System;
using System.Runtime.Serialization;
using System.Collections;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;


namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Event that is triggered when a unit has been killed.
	/// </summary>
	[Serializable]
    public class UnitKilledEvent : BaseEvent, IResultEvent, ISerializable
    {
        /// <summary>
        /// ids holds the killed unit ids joined by '_'. The attacker is kept only by name and tile,
        /// not as a unit id.
        /// </summary>
        protected string ids = "";
        protected string weaponId = "";
        protected string attackerName = "";
        /// <summary>
        /// Stays -1 when built with the parameterless constructor.
        /// </summary>
        protected int attackerTileId = -1;
        protected UnitKilledEvent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public UnitKilledEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.UnitKilledEvent"/> class.
        /// </summary>
        /// <param name="unit">Unit.</param>
        /// <param name="wp">Weapon.</param>
        /// <param name="attackerName">Who has killed the unit. only the name.</param>
        /// <param name="attackerTile">Attacker tile.</param>
        public UnitKilledEvent(GameUnit unit, Weapon wp, string attackerName, int attackerTile)
        {
            this.attackerName = attackerName;
            this.attackerTileId = attackerTile;
            this.ids = unit.Id.ToString();
            // The weapon is optional, and weaponId stays "" when none is given.
            if (wp != null)
                this.weaponId = wp.Id;
        }

        /// <summary>
        /// Uses the same encoding as the single-unit constructor, so units 4 and 9 give "4_9".
        /// </summary>
        public UnitKilledEvent(ArrayList units, Weapon wp, string attackerName, int attackerTile)
        {
            this.attackerName = attackerName;
            this.attackerTileId = attackerTile;
            if (wp != null)
                this.weaponId = wp.Id;
            for (int i = 0; i < units.Count; i++)
            {
                GameUnit unit = (GameUnit)units[i];
                this.ids += unit.Id.ToString();
                if (i != units.Count - 1)
                {
                    this.ids += "_";
                }
            }

        }

        /// <summary>
        /// Gets who has killed the unit.
        /// </summary>
        /// <value>The name of the attacker.</value>
        public string AttackerName
        {
            get
            {
                return attackerName;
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
        /// Gets the tile id of the attacker
        /// </summary>
        /// <value>The attacker tile id.</value>
        public int AttackerTileId
        {
            get
            {
                return attackerTileId;
            }
        }

        /// <summary>
        /// Returns units in the order they were given, looked up in the current Combat.Model.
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
