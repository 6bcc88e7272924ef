/*
 * Records how many hit points a unit recovered, together with the unit's id, which Unit looks up
 * through Combat.Model when read.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class UnitHealedEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		/// <summary>
		/// -1 marks an event built without the healing constructor.
		/// </summary>
		protected int hpRecovered = -1;

		protected UnitHealedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UnitHealedEvent()
		{
		}

		public UnitHealedEvent(GameUnit unit, int hp)
		{
			this.unitId = unit.Id;
			this.hpRecovered = hp;
		}

		public int HpRecovered
		{
			get { return hpRecovered; }
		}

		public int UnitId
		{
			get { return unitId; }
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}
	}
}
