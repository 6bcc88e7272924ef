/*
 * Records that a unit's active state changed, keeping the unit's id and the new state; Unit looks
 * the id up through Combat.Model each time it is read.
 */
using System;
using System.Runtime.Serialization;

using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class ActiveStateChangedEvent : BaseEvent, IResultEvent
	{
		/// <summary>
		/// Stays -1 when the parameterless constructor is used.
		/// </summary>
		protected int unitId = -1;
		protected bool state = false;

		protected ActiveStateChangedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ActiveStateChangedEvent()
		{
		}

		public ActiveStateChangedEvent(GameUnit unit, bool state)
		{
			this.unitId = unit.Id;
			this.state = state;
		}

		public bool State
		{
			get { return state; }
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}
	}
}
