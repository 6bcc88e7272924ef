/*
 * Records that a unit ran out of ammunition, keeping only the unit's id, which Unit looks up
 * through Combat.Model when read.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class OutOfAmmoEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;

		protected OutOfAmmoEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public OutOfAmmoEvent()
		{
		}

		public OutOfAmmoEvent(GameUnit unit)
		{
			this.unitId = unit.Id;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}
	}
}
