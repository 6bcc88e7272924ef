using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Event is triggered when a experience has been awarded.
    /// </summary>
    public class XPAwardedEvent : BaseEvent, IResultEvent
    {
        /// <summary>
        /// Carries no unit, only the amount. Stays 0 when built with the parameterless constructor.
        /// </summary>
        protected int xp = 0;

        public XPAwardedEvent()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroTix.NetworkedCombatSystem.XPAwardedEvent"/> class.
        /// </summary>
        /// <param name="xp">The experience.</param>
        public XPAwardedEvent(int xp)
        {
            this.xp = xp;
        }

        /// <summary>
        /// Gets the experience.
        /// </summary>
        /// <value>The XP.</value>
        public int XP
        {
            get
            {
                return xp;
            }
        }
    }
}
