/*
 * Provides the counting side of achievements: ITrackerData is the named-integer store, and
 * AchievementTracker keeps the level thresholds and a counter, derives the level from them and
 * reports progress. The constructor reads the thresholds, then loads the counter saved under the
 * concrete class name, writing 0 when nothing is stored. Subclasses supply message types, message
 * processing and the score text; they update currentValue and can save it with PersistTrackerData.
 * Setting the achievement, or calling SetTrackerData, pushes the derived level onto the
 * Achievement without raising its event.
 */
using System;
using System.Collections.Generic;
using GarroTix.Core;

namespace GarroTix.Achievements
{
    public interface ITrackerData
    {
        int GetInt(string propName, int defaultValue);
        void SetInt(string propName, int value);
    }

    public abstract class AchievementTracker : IAchievementTracker
    {
        private int bronzeRequirement = 0;
        private int silverRequirement = 0;
        private int goldRequirement = 0;

        private int reachedRequirement = 0;

        protected int currentValue = 0;

        private ITrackerData trackerData;
        private Achievement achievement;

        /// <summary>
        /// A Reached key makes an on/off tracker; otherwise Bronze, Silver and Gold must all be
        /// present, or the indexer throws KeyNotFoundException.
        /// </summary>
        public AchievementTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData trackerData)
        {
            this.trackerData = trackerData;

            if (requirements.ContainsKey(AchievementLevel.Reached))
            {
                this.reachedRequirement = requirements[AchievementLevel.Reached];
            }
            else
            {
                this.bronzeRequirement = requirements[AchievementLevel.Bronze];
                this.silverRequirement = requirements[AchievementLevel.Silver];
                this.goldRequirement = requirements[AchievementLevel.Gold];
            }
            CreateOrLoadTrackerData();
        }

        public Achievement Achievement
        {
            get { return achievement; }
        }


        public void SetAchievement(Achievement achievement)
        {
            this.achievement = achievement;
            achievement.LevelReached = CalculateCurrentLevel();
        }

        public int CurrentValue
        {
            get{
                return currentValue;
            }
        }

        public abstract List<int> GetProcessableMessageTypes();
        public abstract AchievementLevel ProcessMessage(Message msg);
        public abstract string GetCurrentScore();

        public string GetNextLevelRequirement()
        {
            switch (CalculateCurrentLevel())
            {
                case AchievementLevel.NotReached:
                    // Reached has no case here, so a reached on/off achievement falls to default
                    // and returns an empty string.
                    return reachedRequirement != 0 ? "Reached at " + reachedRequirement.ToString() : "Bronze at " + bronzeRequirement.ToString();

                case AchievementLevel.Bronze:
                    return "Silver at " + silverRequirement.ToString();

                case AchievementLevel.Silver:
                    return "Gold at " + goldRequirement.ToString();    

                case AchievementLevel.Gold:
                    return "";

                default:
                    return "";
            }
        }

        public int GetNextLevel()
        {
            switch (CalculateCurrentLevel())
            {
                case AchievementLevel.NotReached:
                    return reachedRequirement != 0 ? reachedRequirement : bronzeRequirement;

                case AchievementLevel.Bronze:
                    return silverRequirement;

                case AchievementLevel.Silver:
                    return goldRequirement;

                case AchievementLevel.Gold:
                    // Completed levels return the last threshold negated, so Gold at 100 gives
                    // -100; a negative result marks a finished achievement.
                    return -goldRequirement;

                case AchievementLevel.Reached:
                    return -reachedRequirement;

                default:
                    return -656;
            }
        }

        /// <summary>
        /// A plain ratio with no clamping: 30 against a gold requirement of 100 gives 0.3, and 150
        /// gives 1.5.
        /// </summary>
        public float GetPercentageComplete()
        {
            if (reachedRequirement > 0)
            {
                return (float)currentValue / (float)reachedRequirement;
            }
            else
            {
                return (float)currentValue / (float)goldRequirement;
            }
        }

        /// <summary>
        /// Sets the counter and level without saving the value or raising the level-reached event;
        /// SetAchievement must have run first.
        /// </summary>
        public void SetTrackerData(int val) 
        {
            currentValue = val;
            achievement.LevelReached = CalculateCurrentLevel();
        }

        /// <summary>
        /// Checks the highest threshold first. With Bronze 10, Silver 50 and Gold 100, a counter of
        /// 60 fails Gold, passes Silver and returns Silver, while 5 returns NotReached.
        /// </summary>
        protected AchievementLevel CalculateCurrentLevel()
        {
            if (reachedRequirement > 0)
            {
                return currentValue >= reachedRequirement ? AchievementLevel.Reached : AchievementLevel.NotReached;
            }

            if (currentValue >= goldRequirement)
            {
                return AchievementLevel.Gold;
            }

            if (currentValue >= silverRequirement)
            {
                return AchievementLevel.Silver;
            }

            if (currentValue >= bronzeRequirement)
            {
                return AchievementLevel.Bronze;
            }

            return AchievementLevel.NotReached;
        }

        private void CreateOrLoadTrackerData()
        {
            // The key is the concrete class name, so trackers of the same class share one stored
            // value; -1 marks that nothing was stored.
            currentValue = trackerData.GetInt(this.GetType().Name, -1);

            if (currentValue == -1)
            {
                Reset();
            }
        }

        protected void PersistTrackerData()
        {
            trackerData.SetInt(this.GetType().Name, currentValue);
        }

        /// <summary>
        /// Writes 0 to the store at once; the level held by the Achievement is not changed here.
        /// </summary>
        public void Reset()
        {
            currentValue = 0;
            trackerData.SetInt(this.GetType().Name, 0);
        }
    }
}
