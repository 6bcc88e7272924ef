/*
 * Announces a new level object by keeping its tile id and object id; NewObject passes both to the
 * model, so the lookup names the object by its id as well as by its tile.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class NewLevelObjectEvent : BaseEvent, IResultEvent
	{
		protected int tileId = -1;
		protected string objectId = "";

		protected NewLevelObjectEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public NewLevelObjectEvent()
		{
		}

		public NewLevelObjectEvent(LevelObject obj)
		{
			this.objectId = obj.Id;
			this.tileId = obj.TileId;
		}

		public LevelObject NewObject
		{
			get
			{
				return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject(tileId, objectId);
			}
		}
	}
}
