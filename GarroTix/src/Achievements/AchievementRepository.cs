/*
 * Holds the single registry of achievements keyed by code, builds them from an XML resource, and
 * persists every tracker's counter in one dictionary of named integers. Init must run before the
 * registry is used. On its first call it creates the events and results queues and the shared data
 * source, which loads saved values at once. It then reads each Achievement element, creating its
 * tracker by class name through reflection and attaching it. Achievements report level changes
 * back through CallAchievementLevelReached, which forwards them to AchievementLevelReached
 * handlers.
 */
using GarroTix.Core;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using GarroTix.SaveGameSystem;
using System.IO;


namespace GarroTix.Achievements
{
	public delegate void AchievementLevelReachedDelegate(Achievement achievement, AchievementLevel currentLevel, AchievementLevel newLevel);


	public class AchievementRepository
	{
		private Dictionary<string, Achievement> achievements;
		private ITrackerData dataSrc;
		public event AchievementLevelReachedDelegate AchievementLevelReached;
		/// <summary>
		/// Called by Achievement.OnMessage; the null check lets it run with no handlers attached.
		/// </summary>
		public	void CallAchievementLevelReached(Achievement achievement, AchievementLevel currentLevel, AchievementLevel newLevel){
			if(AchievementLevelReached != null){
				AchievementLevelReached(achievement, currentLevel, newLevel);
			}
		}

        /// <summary>
        /// Created during static initialisation, but its dictionary stays null until Init runs, so
        /// Achievements returns null and GetAchievement and AddAchievement throw before then.
        /// </summary>
        private static AchievementRepository repository = new AchievementRepository();
        
        public Dictionary<string, Achievement> Achievements
        {
            get
            {
                return achievements;
            }
        }

        /// <summary>
        /// Only the first call creates the queues and the dictionary and loads the achievements; a
        /// later call (a restart) keeps them, each subscribed once.
        /// </summary>
        public void Init(Assembly callingAssembly)
        {
			if(achievements == null)
			{
            	// Create queue for achievement event messages
            	MessageBroker.Instance.CreateQueue(AchievementQueues.Events);
            	// Create queue for results from achievement events messages
            	MessageBroker.Instance.CreateQueue(AchievementQueues.Results);
            
            	achievements = new Dictionary<string, Achievement>();
			
				// Created before loading because each tracker constructor reads its stored counter
				// from this source.
				dataSrc = new AchievementsDataSource();
			
            	LoadAchievementsFromXML(callingAssembly);
			}
        }

        private void LoadAchievementsFromXML(Assembly callingAssembly)
        {
            XmlDocument doc = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + Configuration.ACHIEVEMENT_RESOURCE_RELATIVE_PATH);
            // On a missing resource the queues and the empty dictionary remain, so later Init
            // calls skip loading and the registry stays empty.
            if(doc == null)
			{
				Logging.Log(LogLevel.Fatal, "Achievement Repository: Cannot load achievement xml");
				return;
			}

            // The //Achievement path matches such elements at any depth in the document.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("//Achievement");
            Logging.Log(LogLevel.Info,"Achievement Repository: Loading achievements count:" + nodes.Count);

            foreach (XmlNode node in nodes)
            {
                string code = node["Code"].InnerText;

                Logging.Log(LogLevel.Info, "Processing " + code + "\n" + node.OuterXml);

                string name = node["Name"].InnerText;
                string description = node["Description"].InnerText;
                string group = node["Group"].InnerText;
                string sortOrder = node["SortOrder"].InnerText;
                string trackerClass = node["Tracker"].InnerText;

                string type = node["Type"].InnerText;
                // Enum.Parse with ignoreCase accepts the name in any case, such as "multilevel",
                // or the numeric value, such as "2".
                AchievementType achType = (AchievementType) Enum.Parse(typeof(AchievementType), type, true);

                Dictionary<AchievementLevel, int> requirements = new Dictionary<AchievementLevel, int>();

                // OnOff reads one Reached threshold; MultiLevel reads Bronze, Silver and Gold, for
                // example 10, 50 and 100; any other type passes an empty dictionary.
                if (achType == AchievementType.OnOff)
                {
                    string reached = node["Requirements"].SelectSingleNode("Reached").InnerText;
                    requirements.Add(AchievementLevel.Reached, int.Parse(reached));
                    Logging.Log(LogLevel.Info, " - on/off req:" + reached);
                }
                else if (achType == AchievementType.MultiLevel)
                {
                    string bronze = node["Requirements"].SelectSingleNode("Bronze").InnerText;
                    string silver = node["Requirements"].SelectSingleNode("Silver").InnerText;
                    string gold = node["Requirements"].SelectSingleNode("Gold").InnerText;

                    requirements.Add(AchievementLevel.Bronze, int.Parse(bronze));
                    requirements.Add(AchievementLevel.Silver, int.Parse(silver));
                    requirements.Add(AchievementLevel.Gold, int.Parse(gold));

                    Logging.Log(LogLevel.Info, " - multilevel req:" + bronze + " - " + silver + " - " + gold);
                }

                AchievementGroup ag = (AchievementGroup) Enum.Parse(typeof(AchievementGroup), group, true);
                Achievement ach = new Achievement(code, ag, int.Parse(sortOrder), name, description, achType);

                // The Tracker text must be a full type name in callingAssembly whose constructor
                // takes the requirements dictionary and an ITrackerData; every tracker shares
                // dataSrc.
                IAchievementTracker tracker = Activator.CreateInstance(callingAssembly.GetType(trackerClass), new object[] { requirements, dataSrc }) as IAchievementTracker;
                ach.Tracker = tracker;

                // Dictionary.Add throws on a duplicate code, which stops loading the remaining
                // elements.
                achievements.Add(code, ach);
            }
            
        }

        public static AchievementRepository Instance{
            get{
                return repository;
            }
        }

        public Achievement GetAchievement(string code)
        {

            // Throws KeyNotFoundException for an unknown code instead of returning null.
            return achievements[code];
        }

        public void Dump()
        {
            
            foreach (Achievement ach in achievements.Values)
            {
                Logging.Log(ach.Name + " : " + ach.LevelReached);
            }
            
        }


        public void Reset()
        {
            foreach (Achievement ach in achievements.Values)
            {
                ach.Reset();
            }
        }

    	/// <summary>
    	/// Keyed by the achievement's code; a duplicate code throws.
    	/// </summary>
    	public void AddAchievement(Achievement achievement) {
    		achievements.Add(achievement.Code, achievement);
    	}
    }

    /// <summary>
    /// Keeps integer values by name in memory and, on every SetInt, writes the whole dictionary
    /// through CryptoHelper to the "Ach" file in the save directory.
    /// </summary>
    public class AchievementsDataSource : ITrackerData
    {
        private Dictionary<string, int> props = new Dictionary<string, int>();

        public AchievementsDataSource()
        {
            Load();
        }

        /// <summary>
        /// A missing name gets the default stored in memory only; it is written out with the next
        /// SetInt.
        /// </summary>
        public int GetInt(string propName, int defaultValue)
        {
            if (!props.ContainsKey(propName))
            {
                props[propName] = defaultValue;

                return defaultValue;
            }

            return props[propName];
        }

        public void SetInt(string propName, int val)
        {
            props[propName] = val;
            
            Save();
        }
        
        public void Save(){
			DirectoryInfo saveDir = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
			CryptoHelper.Instance.SavePList(props,saveDir.FullName + "/"+"Ach");
        }
        
        /// <summary>
        /// Replaces the in-memory dictionary with whatever LoadPList returns for the same path Save
        /// writes.
        /// </summary>
        public void Load(){
			DirectoryInfo saveDir = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
			props = CryptoHelper.Instance.LoadPList(saveDir.FullName + "/"+"Ach");
        }
    }
}
