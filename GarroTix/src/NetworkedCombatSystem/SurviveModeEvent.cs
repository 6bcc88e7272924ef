/*
 * Records a survive-mode event for one unit by its id, which is looked up through Combat.Model
 * whenever Unit is read.
 */
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	public class SurviveModeEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;

		public SurviveModeEvent()
		{
		}

		public SurviveModeEvent(GameUnit unit)
		{
			this.unitId = unit.Id;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}
	}
}
