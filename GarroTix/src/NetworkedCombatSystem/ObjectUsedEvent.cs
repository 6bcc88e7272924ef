/*
 * Records a unit using a level object: the unit's id, the object's tile id and object id, and a
 * cheat flag. UsedObject looks the object up by both tile id and object id.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ObjectUsedEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int tileId = -1;
		protected string objectId = "";
		protected bool cheatMode = false;

		protected ObjectUsedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public ObjectUsedEvent()
		{
		}

		public ObjectUsedEvent(GameUnit unit, LevelObject obj)
		{
			this.unitId = unit.Id;
			this.tileId = obj.TileId;
			this.objectId = obj.Id;
		}

		/// <summary>
		/// Chains to the two-argument constructor so the ids are filled in before the cheat flag is
		/// set; the other constructors leave CheatMode false.
		/// </summary>
		public ObjectUsedEvent(GameUnit unit, LevelObject obj, bool cheat) : this(unit, obj)
		{
			cheatMode = cheat;
		}

		public bool CheatMode
		{
			get { return cheatMode; }
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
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
