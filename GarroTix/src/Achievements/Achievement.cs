/*
 * Defines an achievement's levels, kinds and groups, and the Achievement object that holds one
 * entry's fixed details and current level while handing all counting to a pluggable tracker.
 * Assigning Tracker links the tracker back to the achievement, takes the level it computes from
 * stored progress, and subscribes the achievement to the events queue for the message types the
 * tracker names. Each events message then goes through OnMessage to the tracker. When the returned
 * level differs, the repository event is raised, the level is stored and a result message carrying
 * the code is sent to the results queue.
 */
using System.Collections;
using GarroTix.Core;

namespace GarroTix.Achievements
{
    public enum AchievementLevel
    {
        NotReached,
        Reached,
        Bronze,
        Silver,
        Gold
    }

    public enum AchievementType
    {
        OnOff = 1,
        MultiLevel = 2,
        Progression = 3
    }

    public enum AchievementMessages
    {
        AchievementReached
    }

    public enum AchievementGroup
    {
        KillEnemyType = 1,
        KillWithWeapon = 2,
        CharacterKillTracker = 3,
        StoryPointReached = 4,
		Special = 5
    }


    public class Achievement : IMessageSubscriber
    {
        private string code;
        private string name;
        private string description;
        private IAchievementTracker tracker;

        // This is the current level that the player has reached
        private AchievementLevel currentLevel;

        private AchievementType type;
    	private AchievementGroup group;
		private int sortOrder;
        
    	public Achievement(string code, AchievementGroup group, int sortOrder, string name, string description, AchievementType type)
        {
            this.code = code;
    		this.group = group;
			this.sortOrder = sortOrder;	
            this.name = name;
            this.description = description;
            this.type = type;

			this.currentLevel = AchievementLevel.NotReached;
        }

        /// <summary>
        /// Must be set before any score, progress, reset or message call, since all of those
        /// dereference tracker. The setter lets the tracker set LevelReached from saved progress
        /// before subscribing, so loaded progress shows up without raising the level-reached event.
        /// </summary>
        public IAchievementTracker Tracker 
        {
        	set{
	            tracker = value;
	            tracker.SetAchievement(this);
	            MessageBroker.Instance.AddSubscriber(AchievementQueues.Events, this, tracker.GetProcessableMessageTypes());
        	}
        	
        	get{
        		return tracker;
        	}
        }

        public string Code
        {
            get
            {
                return code;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public AchievementType LevelType
        {
            get
            {
                return type;
            }
        }

        public AchievementGroup Group
        {
            get
            {
                return group;
            }
        }

        public int SortOrder
        {
            get
            {
                return sortOrder;
            }
        }

        public AchievementLevel LevelReached
        {
            get
            {
                return currentLevel;
            }

            set
            {
                currentLevel = value;
            }
        }

        public string GetCurrentScore()
        {
            return tracker.GetCurrentScore();
        }

        public float GetPercentageComplete()
        {
            return tracker.GetPercentageComplete();
        }

        public string GetNextLevelRequirement()
        {
            return tracker.GetNextLevelRequirement();
        }

		public int GetNextLevel(){
			return tracker.GetNextLevel();
		}

        public string LevelCode{
        	get{
                return GetLevelCode(currentLevel);
            }
        } 
        
        /// <summary>
        /// Maps a level to a suffix: Bronze gives "_B", Silver "_S" and Gold "_G". NotReached and
        /// Reached fall through the switch and get an empty suffix.
        /// </summary>
        public static string GetLevelCode(AchievementLevel level){
            switch (level)
            {
                case AchievementLevel.Bronze:
                    return "_B";
                case AchievementLevel.Silver:
                    return "_S";
                case AchievementLevel.Gold:
                    return "_G";
            }
            return "";
        }

        /// <summary>
        /// Sets the level to NotReached and has the tracker zero and persist its counter; no event
        /// or result message is sent.
        /// </summary>
        public void Reset()
        {
            currentLevel = AchievementLevel.NotReached;
            tracker.Reset();
        }

        #region IMessageSubscriber Members

        // We respond to achievement event messages
        public void OnMessage(string queueName, Core.Message msg)
        {
            // Ignores any other queue the broker may deliver on, so only events-queue messages
            // reach the tracker.
            if (queueName != AchievementQueues.Events) return;

            AchievementLevel newLevel = tracker.ProcessMessage(msg);

            // Only a changed level does anything, so repeated messages at the same level send
            // nothing; a drop in level also counts as a change.
            if (newLevel != currentLevel)
            {
				
				// Raised before currentLevel is updated, so handlers get the old and new levels as
				// arguments and still read the old one from LevelReached.
				AchievementRepository.Instance.CallAchievementLevelReached(this, currentLevel, newLevel);
							
                currentLevel = newLevel;

                GarroTix.Core.Logging.Log("Achievement reached: " + tracker + " " + currentLevel);

                // The result message carries this achievement as sender, the AchievementReached
                // id, and a table whose "code" entry identifies the achievement.
                Hashtable achData = new Hashtable();
                achData["code"] = code;

                MessageBroker.Instance.SendMessage(AchievementQueues.Results, new GarroTix.Core.Message(this, (int)AchievementMessages.AchievementReached, achData));
            }
        }

        #endregion
    }
}
