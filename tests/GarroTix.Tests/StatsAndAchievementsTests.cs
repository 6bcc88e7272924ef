/*
 * Follows kills from combat into stats and achievements, then checks StatsTracker and the trackers
 * on their own. In the first test the local side kills a friend and then the last enemy. Only the
 * enemy kill must reach the stats, the levels, the console lines and the stored tracker values.
 * The second test feeds Track messages directly to show how ApplyData, LoadData, RecalculateData
 * and Clear set mission and total values. The third steps the kill trackers across their
 * thresholds and sends one kill event through MessageBroker.
 */
using System;
using System.IO;
using GarroTix.Achievements;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.GameActions;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Stats;
using Xunit;

namespace GarroTix.Tests
{
    public class StatsAndAchievementsTests
    {
        /// <summary>
        /// Moves the unit from its tile onto tileId and leaves it at 1 life, so one hit is enough
        /// to kill it.
        /// </summary>
        private static void Pose(GameModel model, GameUnit unit, int tileId)
        {
            unit.SafeTile.RemoveUnit(unit);
            model.GetTile(tileId).PoseUnit(unit);
            unit.Life = 1;
        }

        [Fact]
        public void EnemiesTheLocalSideKillsEndInTheStatsAndTheAchievements()
        {
            GameModel model = TestGame.Start();
            StatsTracker.Instance.Clear();
            AchievementRepository.Instance.Reset();
            Achievement kills = AchievementRepository.Instance.GetAchievement("ENEMY_KILLS");
            Achievement rifle = AchievementRepository.Instance.GetAchievement("RIFLE_KILL");
            model.AbsoluteAccuracy = true;
            // The first turn goes to either side.
            while (Combat.TurnController.GetCurrentUnit().Faction != UnitFaction.Faction1)
                Combat.ActionResolver.PerformAction(new NextTurnAction(Combat.TurnController.GetCurrentPlayer()));
            GameUnit shooter = Combat.TurnController.GetCurrentUnit();
            // The other of units 1 and 2, on the shooter's side; its kill must not be counted.
            GameUnit friend = model.GetUnit(shooter.Id == 1 ? 2 : 1);
            // The friend goes on the tile id just below the shooter and unit 3 just above, so both
            // targets sit next to it by id.
            Pose(model, friend, shooter.SafeTileId - 1);
            Pose(model, model.GetUnit(3), shooter.SafeTileId + 1);
            // The last enemy dies with this shot, so the combat ends.
            model.GetUnit(4).Life = 0;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Achievements announce their levels on the console; the output is captured for the
            // checks at the end.
            Console.SetOut(output);
            try
            {
                Weapon weapon = shooter.GetCurrentWeapon();
                Combat.ActionResolver.PerformAction(new ShotAction(shooter, friend.SafeTile, weapon));
                Assert.True(friend.IsDead());
                // Killing a friend leaves the kill achievement at "0".
                Assert.Equal("0", kills.GetCurrentScore());
                Combat.ActionResolver.PerformAction(new ShotAction(shooter, model.GetTile(shooter.SafeTileId + 1), weapon));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(CombatState.Finished, model.State);
            // Mission value and total both read 1, so the finished combat put its kill into the
            // totals, and the friend kill is absent.
            Assert.Equal(1, StatsTracker.Instance.GetMissionStatValue(KillStatsSubscriber.KillStat, "Rifleman", "Rifle"));
            Assert.Equal(1, StatsTracker.Instance.GetStatValue(KillStatsSubscriber.KillStat, "Rifleman", "Rifle"));
            Assert.Single(StatsTracker.Instance.Select(KillStatsSubscriber.KillStat));
            Assert.Equal(AchievementLevel.Bronze, kills.LevelReached);
            Assert.Equal("1", kills.GetCurrentScore());
            Assert.Equal(AchievementLevel.Reached, rifle.LevelReached);
            Assert.Equal("1", rifle.GetCurrentScore());
            Assert.Contains("Achievement Veteran: Bronze", output.ToString());
            Assert.Contains("Achievement Marksman: Reached", output.ToString());
            AchievementsDataSource saved = new AchievementsDataSource();
            // A new data source reads the stored tracker values, so both kill counts were saved,
            // not just held in memory.
            Assert.Equal(1, saved.GetInt("EnemyKillTracker", -1));
            Assert.Equal(1, saved.GetInt("RifleKillTracker", -1));
        }

        [Fact]
        public void StatsSumTheLocalPlayersMatchingMessagesPerMissionAndInTotal()
        {
            TestGame.Start();
            StatsTracker stats = StatsTracker.Instance;
            stats.Clear();
            Player me = Combat.PlayerManager.GetMyPlayer();
            stats.Track(me, "Kill", 1, "Rifleman", "Rifle");
            // A narrower message joins the total that holds all of its keys.
            stats.Track(me, "Kill", 2, "Rifleman");
            stats.Track(me, "Kill", 4, "Scout", "Rifle");
            // The enemy player's 8 must be ignored; only the local player's messages count.
            stats.Track(Combat.PlayerManager.GetEnemyPlayer(), "Kill", 8, "Scout", "Rifle");
            // Track only queues; totals stay at 0 until ApplyData.
            Assert.Equal(0, stats.GetStatValue("Kill", "Rifleman"));
            stats.ApplyData();

            // The Rifleman-only 2 joins the Rifleman/Rifle record, making 1 + 2 = 3, and the
            // enemy's 8 is left out, so Scout reads 4. Rifle reads 3 while two records hold it, so
            // the value is not 3 + 4.
            Assert.Equal(3, stats.GetStatValue("Kill", "Rifleman"));
            Assert.Equal(3, stats.GetStatValue("Kill", "Rifle"));
            Assert.Equal(4, stats.GetStatValue("Kill", "Scout"));
            Assert.Equal(0, stats.GetStatValue("Kill", "Grenade"));
            Assert.Equal(2, stats.Select("Kill", "Rifle").Count);
            // A record matches when it holds every key asked for: Scout/Rifle has Rifle but not
            // Rifleman.
            Assert.True(stats.Select("Kill", "Scout")[0].Matches("Kill", "Rifle"));
            Assert.False(stats.Select("Kill", "Scout")[0].Matches("Kill", "Rifleman"));

            stats.Track(me, "Kill", 16, "Scout", "Rifle");
            stats.ApplyData();
            // The total grows 4 + 16 = 20, while mission data holds only the last applied batch,
            // 16, and no Rifleman record.
            Assert.Equal(20, stats.GetStatValue("Kill", "Scout"));
            Assert.Equal(16, stats.GetMissionStatValue("Kill", "Scout"));
            Assert.Empty(stats.SelectMissionData("Kill", "Rifleman"));

            // The first commit added the reloaded history onto the reloaded totals.
            stats.LoadData();
            stats.RecalculateData();
            // Reloading then recalculating leaves 20 and 3 as they were, not doubled.
            Assert.Equal(20, stats.GetStatValue("Kill", "Scout"));
            Assert.Equal(3, stats.GetStatValue("Kill", "Rifleman"));

            stats.Clear();
            // After Clear the reload brings back no totals but still the mission value 16, which
            // RecalculateData does not turn back into totals.
            stats.LoadData();
            stats.RecalculateData();
            Assert.Empty(stats.Select("Kill"));
            Assert.Equal(16, stats.GetMissionStatValue("Kill", "Scout"));
        }

        [Fact]
        public void TrackersReachTheirLevelsAtTheirThresholds()
        {
            TestGame.Start();
            // Started again, as on a restart: the achievements stay as they are, each counted once.
            AchievementRepository.Instance.Init(typeof(GameStarter).Assembly);
            AchievementRepository.Instance.Reset();
            Achievement kills = AchievementRepository.Instance.GetAchievement("ENEMY_KILLS");
            Achievement rifle = AchievementRepository.Instance.GetAchievement("RIFLE_KILL");
            // Each step sets the kill count and expects the level, the next threshold and the
            // requirement text; the thresholds are 1, 10 and 50.
            int[] values = { 0, 1, 9, 10, 50 };
            AchievementLevel[] levels = { AchievementLevel.NotReached, AchievementLevel.Bronze, AchievementLevel.Bronze, AchievementLevel.Silver, AchievementLevel.Gold };
            int[] next = { 1, 10, 10, 50, -50 };
            string[] requirements = { "Bronze at 1", "Silver at 10", "Silver at 10", "Gold at 50", "" };
            for (int i = 0; i < values.Length; i++)
            {
                kills.Tracker.SetTrackerData(values[i]);
                Assert.Equal(levels[i], kills.LevelReached);
                Assert.Equal(next[i], kills.GetNextLevel());
                Assert.Equal(requirements[i], kills.GetNextLevelRequirement());
            }
            // Past the top threshold the achievement reports complete.
            Assert.Equal(1f, kills.GetPercentageComplete());
            Assert.Equal(AchievementLevel.NotReached, rifle.LevelReached);
            Assert.Equal(1, rifle.GetNextLevel());
            Assert.Equal("Reached at 1", rifle.GetNextLevelRequirement());
            // The rifle achievement has one level: at 1 it is Reached, with -1 next and no
            // requirement text.
            rifle.Tracker.SetTrackerData(1);
            Assert.Equal(AchievementLevel.Reached, rifle.LevelReached);
            Assert.Equal(-1, rifle.GetNextLevel());
            Assert.Equal("", rifle.GetNextLevelRequirement());

            // A kill with another weapon counts for the kill counter only.
            rifle.Tracker.SetTrackerData(0);
            kills.Tracker.SetTrackerData(9);
            // The event lifts the kill count from 9 to 10, which reaches Silver; the "Grenade"
            // argument leaves the rifle achievement at 0.
            MessageBroker.Instance.SendMessage(AchievementQueues.Events, this, AchievementEvents.EnemyKilled, "Grenade");
            Assert.Equal(AchievementLevel.Silver, kills.LevelReached);
            Assert.Equal("10", kills.GetCurrentScore());
            Assert.Equal(AchievementLevel.NotReached, rifle.LevelReached);
            Assert.Equal("0", rifle.GetCurrentScore());
            // Achievements are shared by the whole process, so they are reset again for the tests
            // that follow.
            AchievementRepository.Instance.Reset();
        }
    }
}
