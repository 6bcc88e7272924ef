using System.Collections.Generic;
using System.Xml;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Stats;
using GarroTix.Achievements;

namespace GarroTix
{
    /// <summary>
    /// What the host calls when the game starts: sets up the data and starts a combat on a level.
    /// </summary>
    public class GameStarter
    {
        public static readonly string DefaultCampaign = "Skirmish";
        public static readonly string DefaultLevel = "Warehouse";
        /// <summary>
        /// Names the save folder: Example Studio/&lt;acronym&gt; under the user's application data.
        /// </summary>
        public static readonly string SaveAcronym = "GTX";

        /// <summary>
        /// The network ids of the two players, set before a networked combat starts.
        /// </summary>
        public string[] NetworkIds = { "", "" };

        /// <summary>
        /// Points the storages at the game's data and arms every unit class.
        /// </summary>
        public void Init()
        {
            // The save slots first, so their folder and Slots file exist before any combat.
            SaveGameSystem.SaveGameSystem.Instance.Init(new SaveGameSystem.SaveGameController(), SaveAcronym);
            GameDataSource dataSource = new GameDataSource();
            LevelStorage.DataSource = dataSource;
            UnitsStorage.DataSource = dataSource;
            LevelObjectsStorage.DataSource = dataSource;
            UnitsStorage.Instance.Init();
            LevelObjectsStorage.Instance.Init();
            foreach (string unitClass in UnitsStorage.Instance.ObjectInstances.Keys)
            {
                ObjectContainer container = UnitsStorage.Instance.GetContainer(unitClass);
                if (container.GetObject("Rifle") == null)
                {
                    container.Add(CreateRifle());
                    container.Add(CreateGrenade());
                }
            }
            StatsTracker.Instance.LoadData();
            // The level report is subscribed once, with the repository's first Init.
            if (AchievementRepository.Instance.Achievements == null)
            {
                AchievementRepository.Instance.Init(typeof(GameStarter).Assembly);
                AchievementRepository.Instance.AchievementLevelReached += ReportLevelReached;
            }
        }

        private static void ReportLevelReached(Achievement achievement, AchievementLevel currentLevel, AchievementLevel newLevel)
        {
            System.Console.WriteLine("Achievement " + achievement.Name + ": " + newLevel);
        }

        private static Weapon CreateRifle()
        {
            Weapon rifle = new Weapon();
            rifle.Id = "Rifle";
            rifle.Name = "Rifle";
            rifle.AmmoRequired = true;
            rifle.DefaultAmmo = 30;
            rifle.SlotSize = 10;
            rifle.AmmoPerShot = 1;
            rifle.MinDamage = 20;
            rifle.MaxDamage = 35;
            rifle.APCost = 4;
            rifle.AccuracyReduce = 0.05;
            rifle.DamageSector = new WeaponSector(0);
            Dictionary<int, int> shotRanges = new Dictionary<int, int>();
            for (int range = 1; range <= 8; range++)
                shotRanges[range] = 100 - 5 * range;
            rifle.SetShotRanges(shotRanges);
            rifle.ResetAmmo();
            return rifle;
        }

        private static Weapon CreateGrenade()
        {
            Weapon grenade = new Weapon();
            grenade.Id = "Grenade";
            grenade.Name = "Grenade";
            grenade.GrenadeDamage = true;
            grenade.MultipleDamage = true;
            grenade.AmmoRequired = true;
            grenade.DefaultAmmo = 1;
            grenade.SlotSize = 1;
            grenade.AmmoPerShot = 1;
            grenade.MinDamage = 30;
            grenade.MaxDamage = 50;
            grenade.MultipleDamageReduce = 10;
            grenade.Range = 2;
            grenade.APCost = 5;
            grenade.AccuracyReduce = 0.1;
            grenade.DamageSector = new WeaponSector(0);
            grenade.ResetAmmo();
            return grenade;
        }

        /// <summary>
        /// Builds the combat of a level with its two sides and starts it, with the objects and units
        /// of a saved game where given, else the level's own.
        /// </summary>
        public GameModel StartCombat(string campaign, string level, XmlNode objectsNode = null, XmlNode unitsNode = null)
        {
            Combat.Reset();
            GameModel model = new GameModel();
            Combat.Model = model;
            if (!LevelStorage.Instance.LoadData(campaign, level))
                throw new System.IO.FileNotFoundException("Level not found: " + campaign + "/" + level);
            LevelStorage.Instance.UpdateModel(model);
            LevelStorage.Instance.LoadLevelObjects(model, false, objectsNode);
            TeamStorage.Instance.Clear();
            TeamStorage.Instance.AddPlayer("Faction1", UnitFaction.Faction1, UnitControllerType.Player, "Faction1", NetworkIds[0]);
            TeamStorage.Instance.AddPlayer("Faction2", UnitFaction.Faction2, UnitControllerType.Player, "Faction2", NetworkIds[1]);
            model.PlayerManagerInstance.SetPlayers(TeamStorage.Instance.Players);
            LevelStorage.Instance.AddLevelUnits(model, unitsNode);
            model.StoryId = campaign;
            new KillStatsSubscriber().Subscribe();
            Combat.Start();
            // A MasterClient client starts nothing: its model comes from the master.
            if (model.State == CombatState.Game)
                model.StartOrderList = ((InitiativeTurnController)Combat.TurnController).GetUnitsInOrder(6);
            return model;
        }

        /// <summary>
        /// Init, then the combat of that level.
        /// </summary>
        public GameModel Start(string campaign, string level)
        {
            Init();
            return StartCombat(campaign, level);
        }
    }
}
