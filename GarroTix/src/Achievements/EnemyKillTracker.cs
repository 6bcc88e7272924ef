/*
 * Counts each EnemyKilled achievement event that Counts accepts. ProcessMessage raises the
 * inherited currentValue, calls PersistTrackerData and returns the base class's
 * CalculateCurrentLevel. Subclasses narrow Counts, as RifleKillTracker does by weapon id.
 */
using System.Collections.Generic;
using GarroTix.Core;

namespace GarroTix.Achievements
{
    /// <summary>
    /// Counts the enemies the local player's side killed.
    /// </summary>
    public class EnemyKillTracker : AchievementTracker
    {
        public EnemyKillTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData trackerData)
            : base(requirements, trackerData)
        {
        }

        public override List<int> GetProcessableMessageTypes()
        {
            return new List<int> { (int)AchievementEvents.EnemyKilled };
        }

        public override AchievementLevel ProcessMessage(Message msg)
        {
            if (Counts(msg))
            {
                currentValue++;
                // The count is persisted at each accepted kill, before the level is worked out; a
                // rejected message changes nothing but still returns the current level.
                PersistTrackerData();
            }
            return CalculateCurrentLevel();
        }

        /// <summary>
        /// Every kill counts here.
        /// </summary>
        protected virtual bool Counts(Message msg)
        {
            return true;
        }

        public override string GetCurrentScore()
        {
            return currentValue.ToString();
        }
    }
}
