/*
 * Describes an accepted move: the moving unit's id, a story-mode flag, the first tile id and an
 * ordered ArrayList of MovePoint entries. LastTileId and LastTile read the final entry, and
 * ContainsTile checks the tile metadata of the entries in order.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class MoveOKEvent : BaseEvent, IResultEvent
	{
		private int firstTileId = -1;

		protected bool storyMode = false;
		protected int unitId = -1;
		protected ArrayList movePoints = new ArrayList();

		protected MoveOKEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public MoveOKEvent()
		{
		}

		/// <summary>
		/// The list reference is stored as passed, so later changes made by the caller show up in
		/// the event.
		/// </summary>
		public MoveOKEvent(GameUnit unit, ArrayList movePoints, bool storyMode, int firstTileId)
		{
			this.unitId = unit.Id;
			this.movePoints = movePoints;
			this.storyMode = storyMode;
			this.firstTileId = firstTileId;
		}

		public bool StoryMode
		{
			get { return storyMode; }
		}

		public int UnitId
		{
			get { return unitId; }
		}

		public GameUnit Unit
		{
			get
			{
				GameModel m = Combat.Model;
				return m.GetUnit(unitId);
			}
		}

		/// <summary>
		/// Returns true as soon as one tile along the path carries metadata of type T.
		/// </summary>
		public bool ContainsTile<T>() where T : BaseTileMetadata
		{
			GameModel m = Combat.Model;
			foreach(MovePoint p in movePoints)
			{
				GameTileModel t = m.GetTile(p.TileId);
				if(t.Meta.FindMetaObject<T>() != null)
				{
					return true;
				}
			}
			return false;
		}

		public int FirstTileId
		{
			get { return firstTileId; }
		}

		/// <summary>
		/// An empty movePoints list throws here, since the index Count - 1 is -1.
		/// </summary>
		public int LastTileId
		{
			get { return ((MovePoint)movePoints[movePoints.Count - 1]).TileId; }
		}

		public GameTileModel LastTile
		{
			get
			{
				GameModel m = Combat.Model;
				return m.GetTile(LastTileId);
			}
		}

		public ArrayList MovePoints
		{
			get { return movePoints; }
			set { this.movePoints = value; }
		}
	}
}
