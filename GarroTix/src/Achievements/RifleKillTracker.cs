using System.Collections.Generic;
using GarroTix.Core;

namespace GarroTix.Achievements
{
    /// <summary>
    /// Counts only the enemies killed with a rifle.
    /// </summary>
    public class RifleKillTracker : EnemyKillTracker
    {
        public RifleKillTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData trackerData)
            : base(requirements, trackerData)
        {
        }

        protected override bool Counts(Message msg)
        {
            return (string)msg.MessageObject == "Rifle";
        }
    }
}
