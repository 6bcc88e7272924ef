/*
 * Collects statistic messages through the game model and folds them into running totals that are
 * stored as XML in the save directory. Track only hands a new message to the game model. ApplyData
 * later reads the local player's pending messages, merges them into the all-time totals and into
 * fresh mission totals, appends them to the history and then clears them from the model. Lookups
 * scan a totals list for entries matching a message name plus keys. LoadData fills the totals and,
 * when message saving is enabled, the history from the files that ApplyData and Clear write.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.SaveGameSystem;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem.Stats {
    public class StatsTracker {

        /// <summary>
        /// Created lazily by Instance on first access; the constructor is private, so this is the
        /// only instance.
        /// </summary>
        static StatsTracker instance = null;

        /// <summary>
        /// Every message applied so far; it is only read from or written to disk when
        /// Configuration.SaveStatisticsMessages is set.
        /// </summary>
        List<StatsMessage> messageHistory = new List<StatsMessage>();
        List<StatsMessage> aggregatedData = new List<StatsMessage>();
        /// <summary>
        /// Totals for the last applied batch only, rebuilt from scratch by every ApplyData and
        /// never saved or loaded.
        /// </summary>
        List<StatsMessage> missionAggregatedData = new List<StatsMessage>();


        StatsTracker() {

        }


        public static StatsTracker Instance {
            get {
                if (instance == null) {
                    instance = new StatsTracker();

                }
                return instance;
            }
        }



        /// <summary>
        /// Overwrites the files with an empty Statistics document, so a later LoadData also finds
        /// nothing; the history file is only written when message saving is enabled.
        /// </summary>
        public void Clear() {
            messageHistory.Clear();
            aggregatedData.Clear();
            if (Configuration.SaveStatisticsMessages) {
                SaveData(GetMessagesFilePath(), messageHistory);
            }
            SaveData(GetDataFilePath(), aggregatedData);
        }


        /// <summary>
        /// Nothing is aggregated here: the message waits in the game model under the player until
        /// ApplyData, which reads only the local player's messages.
        /// </summary>
        public void Track(Player pl, string messageName, int val, params string[] keys) {
            var message = new StatsMessage(messageName, val, keys);

            GameModel.Instance.AddStatMessage(pl, message);
        }


        public int GetStatValue(string messageName, params string[] keys) {
            return GetStatValue(messageName, aggregatedData, keys);
        }


        public int GetMissionStatValue(string messageName, params string[] keys) {
            return GetStatValue(messageName, missionAggregatedData, keys);
        }

        /// <summary>
        /// Returns the value assigned to a specific key
        /// </summary>
        public int GetStatValue(string messageName, List<StatsMessage> aggregatedList, params string[] keys) {
            // Only the first match in list order counts; no match yields 0, which cannot be told
            // apart from a stored zero.
            foreach (var entry in aggregatedList) {
                if (entry.Matches(messageName, keys)) {
                    return entry.StatsValue;
                }
            }
            return 0;
        }


        /// <summary>
        /// Selects all *aggregated* messages that match data
        /// This uses the in-memory aggregated data
        /// </summary>
        public List<StatsMessage> Select(string name, params string[] keys) {
            return Select(name, aggregatedData, keys);
        }


        public List<StatsMessage> SelectMissionData(string name, params string[] keys) {
            return Select(name, missionAggregatedData, keys);
        }

        /// <summary>
        /// Keeps every match in list order; the result is a new list, so changing its membership
        /// leaves the totals alone, though the entries are shared.
        /// </summary>
        public List<StatsMessage> Select(string name, List<StatsMessage> aggregatedList, params string[] keys) {
            List<StatsMessage> result = new List<StatsMessage>();
            foreach (var entry in aggregatedList) {
                if (entry.Matches(name, keys)) {
                    result.Add(entry);
                }
            }
            return result;



        }

        /// <summary>
        /// Order matters: both calculations read the game model's pending messages and SaveHistory
        /// clears them, so calling it first would leave nothing to aggregate.
        /// </summary>
        public void ApplyData() {

            CalculateData();
            CalculateMissionData();
            SaveHistory();
            SaveAggregatedData();
        }

        /// <summary>
        /// Each load clears its target list first, so a missing or unreadable file leaves it empty
        /// rather than keeping earlier contents.
        /// </summary>
        public void LoadData() {
            LoadAggregatedData();
            LoadHistory();
        }

        /// <summary>
        /// Drops the pending messages without adding them to any totals or history.
        /// </summary>
        public void ClearSessionData() {
            if (GameModel.Instance != null) {
                GameModel.Instance.ClearStatMessages();
            }
        }

        /// <summary>
        /// With message saving disabled the history holds only what ApplyData added during this
        /// run.
        /// </summary>
        public void RecalculateData() {
            // The totals are rebuilt from the whole history.
            aggregatedData.Clear();
            CalculateData(messageHistory, aggregatedData);
        }

        /// <summary>
        /// Saves the current history
        /// </summary>
        private void SaveHistory() {
            var currentMessageList = GameModel.Instance.GetStatMessages(Combat.PlayerManager.GetMyPlayer());
            foreach (var message in currentMessageList) {
                messageHistory.Add(message);
            }


            GameModel.Instance.ClearStatMessages();
            if (Configuration.SaveStatisticsMessages) {
                SaveData(GetMessagesFilePath(), messageHistory);
            }

        }

        private void SaveAggregatedData() {

            SaveData(GetDataFilePath(), aggregatedData);
        }

        private void LoadAggregatedData() {

            LoadData(GetDataFilePath(), aggregatedData);
        }

        private void LoadHistory() {
            if (Configuration.SaveStatisticsMessages) {
                LoadData(GetMessagesFilePath(), messageHistory);
            }
        }

        /// <summary>
        /// Builds a Statistics root with one Data child per message, filled by the message itself,
        /// and overwrites the file; an empty list writes an empty root.
        /// </summary>
        private void SaveData(string fileName, List<StatsMessage> data) {
            var xmlDoc = new XmlDocument();
            var docNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(docNode);

            var statisticsNode = xmlDoc.CreateElement("Statistics");
            xmlDoc.AppendChild(statisticsNode);

            foreach (var message in data) {
                var dataNode = xmlDoc.CreateElement("Data");
                message.ToXml(dataNode);
                statisticsNode.AppendChild(dataNode);
            }

            xmlDoc.Save(fileName);
        }

        private void LoadData(string fileName, List<StatsMessage> data) {

            // Clearing first and returning on any load failure means a missing file simply gives
            // an empty list.
            data.Clear();
            var xmlDoc = new XmlDocument();
            // With no resolver the parser does not fetch external resources the file refers to.
            xmlDoc.XmlResolver = null;
            try {
                xmlDoc.Load(fileName);
            } catch {
                return;
            }

            // The // path finds Data elements at any depth, not only directly under the root.
            var dataNodes = xmlDoc.SelectNodes("//Data");

            foreach (XmlNode dataNode in dataNodes) {
                var message = StatsMessage.FromXml(dataNode);
                data.Add(message);
            }


        }
        private string GetDataFilePath() {
            var directory = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
            return directory.FullName + "/StatsData.xml";
        }

        private string GetMessagesFilePath() {
            var directory = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
            return directory.FullName + "/StatsMessages.xml";
        }



        private void CalculateData() {
            var currentMessageList = GameModel.Instance.GetStatMessages(Combat.PlayerManager.GetMyPlayer());
            CalculateData(currentMessageList, aggregatedData);
        }

        /// <summary>
        /// Each message is merged into the first matching entry, or into a new empty one appended
        /// to the list; two messages with the same name and keys thus end up in a single entry.
        /// </summary>
        private void CalculateData(List<StatsMessage> dataList, List<StatsMessage> aggregatedList) {
            foreach (var message in dataList) {
                var aggregatedMessage = FindOrCreateMatchedMessage(message, aggregatedList);
                aggregatedMessage.Aggregate(message);
            }
        }

        private void CalculateMissionData() {
            // Cleared first so mission totals reflect only the messages pending in the game model
            // now.
            missionAggregatedData.Clear();

            var currentMessageList = GameModel.Instance.GetStatMessages(Combat.PlayerManager.GetMyPlayer());
            CalculateData(currentMessageList, missionAggregatedData);

        }


        private StatsMessage FindOrCreateMatchedMessage(StatsMessage message, List<StatsMessage> aggregatedList) {
            StatsMessage result = null;
            foreach (var matchMessage in aggregatedList) {
                if (matchMessage.Matches(message)) {
                    result = matchMessage;
                    break;
                }
            }
            if (result == null) {
                result = message.CreateEmpty();
                aggregatedList.Add(result);
            }
            return result;
        }
    }
}
