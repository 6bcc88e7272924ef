/*
 * Contract between an Achievement and the object that counts its progress: the achievement
 * forwards queue messages, score and progress queries and resets through these members, and learns
 * its level from ProcessMessage.
 */
using System.Collections.Generic;

namespace GarroTix.Achievements
{
    public interface IAchievementTracker
    {
        AchievementLevel ProcessMessage(Core.Message msg);

        List<int> GetProcessableMessageTypes();

        string GetCurrentScore();

        string GetNextLevelRequirement();
        
        int GetNextLevel();

        float GetPercentageComplete();

        void Reset();
        
        Achievement Achievement { get; }

        int CurrentValue{ get; }
        
        void SetAchievement(Achievement achievement);
		void SetTrackerData(int val);
    }
}
