using System.Collections.Generic;
using GarroTix.Achievements;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Stats;

namespace GarroTix
{
    /// <summary>
    /// Feeds the statistics and the achievements from one combat: after each action of the local
    /// player's side every enemy it killed becomes a "Kill" stat keyed by the killed unit's class
    /// and the weapon, and an EnemyKilled achievement event; the session's stats are applied once,
    /// when the combat ends.
    /// </summary>
    public class KillStatsSubscriber : IMessageSubscriber
    {
        public static readonly string KillStat = "Kill";

        private bool applied = false;

        /// <summary>
        /// Combat.Reset removes every subscriber of the combat queue, so this comes after it.
        /// </summary>
        public void Subscribe()
        {
            MessageBroker.Instance.AddSubscriber(SystemQueues.CombatMessages, this, new List<int> { (int)CombatMessages.ModelUpdated });
        }

        public void OnMessage(string queueName, Message msg)
        {
            GameModel model = (GameModel)msg.Sender;
            Player me = model.PlayerManagerInstance.GetMyPlayer();
            ActionResolver resolver = model.ActionResolverInstance;
            // The first update of a combat comes before any action.
            // A node with no player of its own (a MasterClient master) has no side to count for.
            if (me != null && resolver.CurrentAction != null && resolver.ResultEvents != null && resolver.CurrentAction.Sender.Faction == me.Faction)
            {
                foreach (IResultEvent result in resolver.ResultEvents)
                {
                    UnitKilledEvent killed = result as UnitKilledEvent;
                    if (killed == null)
                        continue;
                    foreach (GameUnit unit in killed.GetUnits())
                    {
                        if (unit.Faction == me.Faction)
                            continue;
                        // A kill with no weapon (a cheat's) is keyed by the class alone.
                        StatsTracker.Instance.Track(me, KillStat, 1, killed.WeaponId == "" ? new[] { unit.Class } : new[] { unit.Class, killed.WeaponId });
                        MessageBroker.Instance.SendMessage(AchievementQueues.Events, this, AchievementEvents.EnemyKilled, killed.WeaponId);
                    }
                }
            }
            // A node with no player of its own has no stats to apply either.
            if (me != null && !applied && (model.State == CombatState.Finished || model.State == CombatState.Draw))
            {
                applied = true;
                StatsTracker.Instance.ApplyData();
            }
        }
    }
}
