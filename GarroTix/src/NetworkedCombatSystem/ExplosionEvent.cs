/*
 * Records an explosion at a tile together with the id of the weapon that caused it. The tile is
 * kept as an id, and Tile looks it up through Combat.Model on each read.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ExplosionEvent : BaseEvent, IResultEvent
	{
		protected int tileId = -1;
		protected string weaponId = "";

		protected ExplosionEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ExplosionEvent()
		{
		}

		public ExplosionEvent(GameTileModel tile, string weaponId)
		{
			this.tileId = tile.Id;
			this.weaponId = weaponId;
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
        /// Settable, so the tile can be changed after construction; Tile then follows the new id.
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
