/*
 * Records only the id of a unit whose direction changed; the new direction is not stored, so
 * readers get it from the unit that Unit looks up through Combat.Model.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class DirectionChangedEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;

		protected DirectionChangedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public DirectionChangedEvent()
		{
		}

		public DirectionChangedEvent(GameUnit unit)
		{
			this.unitId = unit.Id;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}
	}
}
