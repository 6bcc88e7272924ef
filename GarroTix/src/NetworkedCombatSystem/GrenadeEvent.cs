/*
 * Records a grenade throw: the throwing unit's id, the target tile's id and the weapon id. Unit
 * and Tile look their ids up through Combat.Model on each read, so the event holds only small
 * values while still returning the model's objects.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class GrenadeEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int tileId = -1;
		protected string weaponId = "";

		protected GrenadeEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public GrenadeEvent()
		{
		}

		public GrenadeEvent(GameUnit unit, GameTileModel tile, string weaponId)
		{
			this.unitId = unit.Id;
			this.tileId = tile.Id;
			this.weaponId = weaponId;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public GameTileModel Tile
		{
			get
			{
				GameModel m = Combat.Model;
				return m.GetTile(tileId);
			}
		}

        /// <summary>
        /// Writable, so the target tile can be reassigned after construction.
        /// </summary>
        public int TileId
        {
            get { return tileId; }
            set { tileId = value; }
        }

		public string WeaponId
		{
			get { return weaponId; }
		}
	}
}
