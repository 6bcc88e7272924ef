using System;
using System.Xml;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.SaveGameSystem
{
    /// <summary>
    /// The game's slot data: one "game" element with the campaign and the level's name, and after a
    /// save the combat's state (model_stats, tiles, units, objects). Nothing is kept per slot.
    /// </summary>
    public class SaveGameController : ISaveGameController
    {

        public void Init(int maxSlotNums)
        {
        }

        /// <summary>
        /// The default campaign and its first level, with no units or objects of its own.
        /// </summary>
        public string New()
        {
            XmlElement game = CreateGame(GameStarter.DefaultCampaign);
            game.SetAttribute("levelName", GameStarter.DefaultLevel);
            return game.OuterXml;
        }

        public string Save()
        {
            XmlElement game = CreateGame(Combat.Model.StoryId);
            LevelStorage.Instance.SaveGameState(Combat.Model, game);
            return game.OuterXml;
        }

        /// <summary>
        /// Takes the "game" element whether it comes alone or inside its GameData element, and
        /// starts its level with its objects, units and team stats where it has them.
        /// </summary>
        public void Load(string gameData)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(gameData);
            XmlElement game = (XmlElement)doc.SelectSingleNode("//game");
            GameModel model = new GameStarter().StartCombat(game.GetAttribute("campaign"), game.GetAttribute("levelName"), game["objects"], game["units"]);
            XmlElement stats = game["model_stats"];
            if (stats == null) return;
            model.TeamXP = Convert.ToInt32(stats.GetAttribute("xp"));
            model.NextXP = Convert.ToInt32(stats.GetAttribute("next_xp"));
            model.SP = Convert.ToInt32(stats.GetAttribute("sp"));
        }

        public void Delete(int slotNum)
        {
        }

        private static XmlElement CreateGame(string campaign)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement game = doc.CreateElement("game");
            doc.AppendChild(game);
            game.SetAttribute("campaign", campaign);
            return game;
        }

    }

}
