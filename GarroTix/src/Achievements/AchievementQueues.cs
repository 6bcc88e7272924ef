namespace GarroTix.Achievements
{
    public class AchievementQueues
    {
        // Warning! Queue names must not change!
        public static readonly string Events = "AchievementEventMessages";
        /// <summary>
        /// Both names are used as keys in the message broker.
        /// </summary>
        public static readonly string Results = "AchievementResultMessages";
    }
}
