/*
 * Records that a unit reset a level object, storing only ids so the unit and object are fetched
 * again from the current combat model on each read.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Records a unit resetting an object, found again by tile and object id.
	/// </summary>
	[Serializable]
	public class ObjectResetEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int tileId = -1;
		protected string objectId = "";

		protected ObjectResetEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public ObjectResetEvent()
		{
		}

		public ObjectResetEvent(GameUnit unit, LevelObject obj)
		{
			this.unitId = unit.Id;
			// Copied once here, so a later move of the object leaves this tile id stale.
			this.tileId = obj.TileId;
			this.objectId = obj.Id;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public LevelObject UsedObject
		{
			get
			{
				// The lookup uses both ids saved at construction.
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject(tileId, objectId);
			}
		}
	}
}
