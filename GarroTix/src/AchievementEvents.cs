namespace GarroTix
{
    /// <summary>
    /// Kinds of the event messages the game sends on AchievementQueues.Events.
    /// </summary>
    public enum AchievementEvents
    {
        /// <summary>
        /// The local player's side killed an enemy; the message object is the weapon's id.
        /// </summary>
        EnemyKilled = 1
    }
}
