/*
 * Records a unit, a locked object and the key id passed with them. UsedObject looks the object up
 * by tile id alone through GetLevelObject<LevelObject>, unlike the events that also pass an object
 * id.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ObjectLockedEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int tileId = -1;
		protected string keyId = "";

		protected ObjectLockedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public ObjectLockedEvent()
		{
		}

		public ObjectLockedEvent(GameUnit unit, LevelObject obj, string keyId)
		{
			this.unitId = unit.Id;
			this.tileId = obj.TileId;
			this.keyId = keyId;
		}

		public string KeyId
		{
			get { return keyId; }
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public LevelObject UsedObject
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject<LevelObject>(tileId); }
		}

		public int TileId
		{
			get { return tileId; }
		}
	}
}
