using System.Collections.Generic;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// This class defines a control switch, a level object
    /// that can be activated and cannot be deactivated. 
    /// 
    /// The second difference after Door is that the switch is only active when not activated already.
    /// </summary>
    [System.Serializable]
    public class ControlSwitch : LevelObject
    {
        protected bool activated = false;

        public ControlSwitch() : base() { }

        public ControlSwitch(GameTileModel tile) : base(tile) { }

        #region Properties

        public bool IsActivated
        {
            get
            {
                return activated;
            }
        }

        public override bool CustomUse
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// A switch works once: it stays activated and inactive afterwards. Unlike Door, a failed
        /// attempt adds no result event.
        /// </summary>
        public override bool Use(GameUnit unit, List<IResultEvent> resultEvents)
        {
            if (activated) return false;
            if (CanBeOpened(unit))
            {
                activated = true;
                Active = false;
                return true;
            }
            return false;
        }
    }
}
