/*
 * Carries a unit id and a pause length in seconds for an attack; Unit looks the id up through
 * Combat.Model when read.
 */
namespace GarroTix.NetworkedCombatSystem
{
	public class PauseAttackEvent : BaseEvent, IResultEvent
	{
		protected int unitId = -1;
		protected double waitSeconds = 0.0;

		public PauseAttackEvent()
		{
		}

		public PauseAttackEvent(GameUnit unit, double wait)
		{
			this.unitId = unit.Id;
			this.waitSeconds = wait;
		}

		public GameUnit Unit
		{
			get { return GarroTix.NetworkedCombatSystem.Combat.Model.GetUnit(unitId); }
		}

		public double WaitSeconds
		{
			get { return waitSeconds; }
		}
	}
}
