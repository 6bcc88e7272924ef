/*
 * Records that a unit was added, keeping its id; UnitId returns the id as stored and Unit looks it
 * up through Combat.Model when read.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class UnitAddedEvent : BaseEvent, IResultEvent
	{
		/// <summary>
		/// Stays -1 when the parameterless constructor is used.
		/// </summary>
		protected int unitId = -1;

		protected UnitAddedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UnitAddedEvent()
		{
		}

		public UnitAddedEvent(GameUnit unit)
		{
			this.unitId = unit.Id;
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
