/*
 * Pairs a unit id with a tile id; UsedObject looks for a DeadBodyObject on that tile through
 * Combat.Model, so the body must already be placed there when it is read.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class UnitBecomesContainerEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected int tileId = -1;

		protected UnitBecomesContainerEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UnitBecomesContainerEvent()
		{
		}

		public UnitBecomesContainerEvent(GameUnit unit, GameTileModel tile)
		{
			this.unitId = unit.Id;
			this.tileId = tile.Id;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public DeadBodyObject UsedObject
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetLevelObject<DeadBodyObject>(tileId); }
		}
	}
}
