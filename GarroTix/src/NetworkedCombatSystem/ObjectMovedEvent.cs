/*
 * Records that a level object moved from tile tid1 to tile tid2. MovedObject looks it up at tid2,
 * so it finds the object only once the move has been applied to the model; Tile1 and Tile2 return
 * the two end tiles.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ObjectMovedEvent : BaseEvent, IResultEvent
	{
		protected int tid1 = -1;
		protected int tid2 = -1;
		
		protected ObjectMovedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public ObjectMovedEvent()
		{
		}

		public ObjectMovedEvent(int tid1, int tid2)
		{
			this.tid1 = tid1;
			this.tid2 = tid2;
		}

		public LevelObject MovedObject
		{
			get
			{
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject<LevelObject>(tid2);
			}
		}

		public GameTileModel Tile1
		{
			get
			{
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetTile(tid1);
			}
		}

		public GameTileModel Tile2
		{
			get
			{
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetTile(tid2);
			}
		}
	}
}
