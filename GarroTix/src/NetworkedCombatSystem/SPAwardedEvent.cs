/*
 * Carries an SP amount with no unit attached; the parameterless constructor leaves it at 0.
 */
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	public class SPAwardedEvent : BaseEvent, IResultEvent
	{
		protected int sp = 0;

		public SPAwardedEvent()
		{
		}

		public SPAwardedEvent(int sp)
		{
			this.sp = sp;
		}

		public int SP
		{
			get { return sp; }
		}
	}
}
