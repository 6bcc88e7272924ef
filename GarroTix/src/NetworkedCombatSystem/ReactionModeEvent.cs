/*
 * Records a reaction-mode event for one unit by its id; UnitId returns the raw id and Unit looks
 * it up through Combat.Model.
 */
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	public class ReactionModeEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;

		public ReactionModeEvent()
		{
		}

		public ReactionModeEvent(GameUnit unit)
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
