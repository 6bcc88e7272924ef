/*
 * Records that a level object changed state, keeping its tile id and object id so UsedObject can
 * find it again through Combat.Model.
 */
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	public class ObjectStateChangedEvent : BaseEvent, IResultEvent
	{
		protected int tileId = -1;
		protected string objectId = "";

		public ObjectStateChangedEvent()
		{
		}

		public ObjectStateChangedEvent(LevelObject obj)
		{
			this.tileId = obj.TileId;
			this.objectId = obj.Id;
		}

		public LevelObject UsedObject
		{
			get
			{
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject(tileId, objectId);
			}
		}
	}
}
