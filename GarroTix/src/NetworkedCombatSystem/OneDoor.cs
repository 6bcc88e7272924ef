/*
 * A Door whose SecondTile is the door's own tile; the tile constructor hands placement to the base
 * class.
 */
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[System.Serializable]
	public class OneDoor : Door, IEditorObjectAttributes
	{
		public OneDoor()
		{
		}

		public OneDoor(GameTileModel tile) : base(tile)
		{
		}

		public override GameTileModel SecondTile
		{
			get { return this.Tile; }
		}
	}
}
