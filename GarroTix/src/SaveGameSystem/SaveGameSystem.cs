/*
 * Keeps a fixed number of save slots in one Slots file in a per-platform save directory; each slot
 * holds metadata plus the game's own XML data, and the file is read and written through
 * CryptoHelper. Init must run first: it fixes the game acronym that names the directory, creates
 * an empty slot file if none exists, and reads it into saveSlots. Every change to a slot reloads
 * the file, replaces only that slot's element, backs up the previous .ft file, writes the result
 * and rereads everything. A read that fails falls back to the backup. The game supplies and
 * consumes slot content through ISaveGameController.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using GarroTix.Core;

namespace GarroTix.SaveGameSystem {

    public class SaveGameSystem {

        /// <summary>
        /// Created eagerly; GetSaveDirectory reads the acronym from this instance, so it must be
        /// set through Init or GameAcronym before any path is built.
        /// </summary>
        static SaveGameSystem instance = new SaveGameSystem();
        string gameAcronym = "TOBECHANGED";


        /// <summary>
        /// Slot number to metadata, replaced wholesale on every read; the key comes from each
        /// slot's Num element, not its position.
        /// </summary>
        Dictionary<int, MetaDataWrapper> saveSlots;

        ISaveGameController saveGameController;
        readonly int NUMSLOTS = 3;

        /// <summary>
        /// Stays -1 until SelectForLoad or Load(int) runs; the parameterless Load and Save index
        /// saveSlots with it and throw KeyNotFoundException unless a slot with that number was
        /// read.
        /// </summary>
        int selectedSlotForLoad = -1;
        bool isInitialized = false;

        public string GameAcronym {
            get {
		return this.gameAcronym;
	    }
            set {
		this.gameAcronym = value;
	    }
        }

        public static SaveGameSystem Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// File.Delete does not fail when one form is absent; the backup and the in-memory slots
        /// are left as they are.
        /// </summary>
        public void ClearSaveState() {
            var filePath = GetSaveFilePath();
            File.Delete(filePath + ".xml");
            File.Delete(filePath + ".ft");
        }

        public DirectoryInfo GetSaveDirectory() {
            string destinationFolder = "";
            // Desktop platforms use the user's application data folder plus a fixed studio folder
            // and the game acronym. iOS uses the Documents folder two levels above the data path.
            // Any other platform throws, and so does every caller that builds a file path.
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                     Application.platform == RuntimePlatform.WindowsPlayer ||
                     Application.platform == RuntimePlatform.WindowsWebPlayer ||
                     Application.platform == RuntimePlatform.OSXEditor ||
                     Application.platform == RuntimePlatform.OSXPlayer ||
                     Application.platform == RuntimePlatform.OSXWebPlayer ||
                     Application.platform == RuntimePlatform.OSXDashboardPlayer) {

                destinationFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create) + "/Example Studio/" + SaveGameSystem.Instance.gameAcronym;

            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                destinationFolder = Application.dataPath + "/../../Documents";
            } else {
                throw new Exception("The platform is not supported: " + Application.platform);
            }


            if (!Directory.Exists(destinationFolder)) {
                Directory.CreateDirectory(destinationFolder);
            }

            return new DirectoryInfo(destinationFolder);
        }

        /// <summary>
        /// No extension: callers here add .xml or .ft, and the backup sits beside it as Slots.bk.
        /// </summary>
        private string GetSaveFilePath() {
            var directory = GetSaveDirectory();
            return directory.FullName + "/Slots";
        }

        private string GetBackupFilePath() {
            var directory = GetSaveDirectory();
            return directory.FullName + "/Slots.bk";
        }

        /// <summary>
        /// Only the first call has effect; later calls return at once, even with another controller
        /// or acronym. The acronym is stored before any path is built because the directory name
        /// depends on it.
        /// </summary>
        public void Init(ISaveGameController controller, string gameAcronym) {
            if (isInitialized) {
                return;
            }
            isInitialized = true;
            this.gameAcronym = gameAcronym;
            this.saveGameController = controller;
            this.saveGameController.Init(NUMSLOTS);

            // With encrypted saves either file form counts as an existing save; otherwise only the
            // .xml form does, and an empty file is created whenever it is missing.
            if (Configuration.USE_ENCRYPTED_SAVE) {
                if (!File.Exists(GetSaveFilePath() + ".xml") && !File.Exists(GetSaveFilePath() + ".ft")) {
                    CreateEmptySaveFile();
                }
            } else {
                if (!File.Exists(GetSaveFilePath() + ".xml")) {
                    CreateEmptySaveFile();
                }
            }

            ReadSaveFile();
        }

        /// <summary>
        /// Creates an empty save game file. This empty file contains the
        /// Meta-Data definition for all the save slots, but the Game-Data part
        /// is empty for each slot. This is clearly identified in the MetaData section,
        /// as each slot is clearly marked as Empty.
        /// 
        /// </summary>
        private void CreateEmptySaveFile() {
            var xmlDoc = new XmlDocument();
            var docNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(docNode);

            var saveSlots = xmlDoc.CreateElement("SaveSlots");
            saveSlots.SetAttribute("totalSlots", NUMSLOTS.ToString());
            xmlDoc.AppendChild(saveSlots);
            // Slots are numbered from 1, so a fresh file holds slots 1, 2 and 3, each with empty
            // metadata and a GameData element carrying only default dates.
            for (int i = 1; i <= NUMSLOTS; i++) {
                var saveSlot = xmlDoc.CreateElement("Slot");
                var meta = new MetaDataWrapper(i);
                saveSlot.AppendChild(meta.ToXml(xmlDoc));

                var game = new GameDataWrapper();
                saveSlot.AppendChild(game.ToXml(xmlDoc));


                saveSlots.AppendChild(saveSlot);
            }

            CryptoHelper.Instance.Save(xmlDoc, GetSaveFilePath());

        }

        /// <summary>
        /// If the main file cannot be read for any reason, the backup is copied over it and read
        /// again. When that also fails the error is only logged, and saveSlots keeps whatever the
        /// failed attempt added before throwing, possibly nothing.
        /// </summary>
        private void ReadSaveFile() {
            bool attemptRestore = false;

            //-----------------------------------------------
            // Attempt to read original save game file
            //-----------------------------------------------
            try {
                ReadSaveFileOriginal();
            } catch (Exception e) {
                Logging.Log(LogLevel.ERROR, "Error loading Slots file ! " + e.Message + " " + e.StackTrace);
                Logging.Log(LogLevel.WARN, "Trying to load backup file");
                attemptRestore = true;
            }

            //-----------------------------------------------
            // Attept to read back up save game file
            //-----------------------------------------------
            if (attemptRestore) {
                try {
                    RestoreFromBackup();
                    ReadSaveFileOriginal();
                } catch (Exception e) {
                    Logging.Log(LogLevel.ERROR, "FATAL ERROR: cannot load backup file. " + e.Message + " " + e.StackTrace);
                }
            }
        }

        private void ReadSaveFileOriginal() {
            this.saveSlots = new Dictionary<int, MetaDataWrapper>();

            var xmlDoc = CryptoHelper.Instance.Load(GetSaveFilePath());
            var root = xmlDoc.DocumentElement;
            // A mismatch with NUMSLOTS is only logged; every Slot element found is still read, so
            // the dictionary can hold more or fewer than three slots.
            int saveSlotsNum = int.Parse(root.Attributes["totalSlots"].InnerText);
            if (NUMSLOTS != saveSlotsNum) {
                Logging.Log(LogLevel.ERROR, "Save slot file contains different num of slots than defined in save game system:" + saveSlotsNum + "!=" + NUMSLOTS);
            }

            var slotNodes = root.SelectNodes("Slot");
            foreach (System.Xml.XmlNode node in slotNodes) {
                var gameXml = node["GameData"];
                var gameData = GameDataWrapper.FromXml(gameXml);
                var metaXml = node["MetaData"];
                var metaData = MetaDataWrapper.FromXml(metaXml, gameData);
                // Add throws on a repeated slot number, which sends ReadSaveFile to the backup.
                saveSlots.Add(metaData.SlotNumber, metaData);

            }

        }

        /// <summary>
        /// Reloads the file from disk and rebuilds only the changed slot; other slots are written
        /// back as stored. With onlyUpdateMetaData the stored GameData node is kept and the
        /// controller is not asked; an emptied slot gets empty game data.
        /// </summary>
        private void Save(int changedSlotNum, bool onlyUpdateMetaData, bool isCreate) {
            // The match compares the Num text with the slot number as a string, so a slot number
            // absent from the file changes nothing on disk.
            var xmlDoc = CryptoHelper.Instance.Load(GetSaveFilePath());
            var root = xmlDoc.DocumentElement;
            var slotNodes = root.SelectNodes("Slot");
            foreach (System.Xml.XmlNode node in slotNodes) {
                var metaDataNode = node["MetaData"];
                var slotNum = metaDataNode["Num"].InnerText;
                if (slotNum == changedSlotNum.ToString()) {
                    var saveSlot = xmlDoc.CreateElement("Slot");
                    saveSlot.AppendChild(saveSlots[changedSlotNum].ToXml(xmlDoc));
                    if (onlyUpdateMetaData) {
                        // AppendChild moves the stored GameData element out of the old slot node,
                        // which the replace below drops.
                        saveSlot.AppendChild(node["GameData"]);
                    } else if (saveSlots[changedSlotNum].IsEmpty) {
                        saveSlot.AppendChild(new GameDataWrapper().ToXml(xmlDoc));
                    } else {
                        // Only here is the controller asked for content: New when creating, Save
                        // otherwise; lastSaved becomes the current time.
                        saveSlot.AppendChild(saveSlots[changedSlotNum].GameData.ToXml(xmlDoc, saveGameController, isCreate));

                    }
                    root.ReplaceChild(saveSlot, node);
                }
            }

            // The file is written only after the previous .ft was copied to the backup. If that
            // copy fails nothing is written, and the reread below discards the in-memory change
            // too.
            var success = MakeBackup();
            if (success) {
                try {
                    CryptoHelper.Instance.Save(xmlDoc, GetSaveFilePath());
                } catch (Exception e) {

                    Logging.Log(LogLevel.ERROR, "Exception saving the Slots file!: " + e.Message + " " + e.StackTrace);
                }
            }


            // Rereading builds new metadata objects from disk, so objects obtained from GetSlot
            // earlier no longer reflect the saved state.
            ReadSaveFile();
        }

        private bool MakeBackup() {
            var origFilePath = GetSaveFilePath() + ".ft";

            if (!File.Exists(origFilePath)) {
                Logging.Log(LogLevel.WARN, "Original Slots file does not exist yet. Not making any backup.");
                return true;
            }

            try {
                File.Copy(origFilePath, GetBackupFilePath(), true);
            } catch (Exception e) {
                Logging.Log(LogLevel.ERROR, "Exception making backup Slots file ! " + e.Message + " " + e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws when there is no backup, which ReadSaveFile logs as fatal. The damaged .ft is
        /// first copied aside to Slots.err, a step whose failure is only logged; then the backup
        /// overwrites it.
        /// </summary>
        private void RestoreFromBackup() {
            var filePath = GetSaveFilePath() + ".ft";
            var errFilePath = GetSaveFilePath() + ".err";
            var backupFilePath = GetBackupFilePath();

            if (!File.Exists(backupFilePath)) {
                throw new Exception("Backup file does not exist !");

            }

            try {
                File.Copy(filePath, errFilePath, true);
            } catch (Exception e) {
                Logging.Log(LogLevel.ERROR, "Cannot make a rserve copy of the corrupted slots file. " + e.Message + " " + e.StackTrace);
            }

            File.Copy(backupFilePath, filePath, true);



        }

        public MetaDataWrapper GetSlot(int slotNum) {
            return saveSlots[slotNum];
        }

        /// <summary>
        /// Marks the slot in use and stamps its dates, then saves with isCreate so the controller's
        /// New supplies the content.
        /// </summary>
        public void CreateNew(int slotNum) {
            saveSlots[slotNum].GameDataUpdated();
            Save(slotNum, false, true);
        }

        public void Delete(int slotNum) {
            var dataWrapper = saveSlots[slotNum];
            // Only the empty flag changes; the created and last-accessed dates stay. The slot is
            // written back with empty game data.
            dataWrapper.Reset();

            Save(slotNum, false, false);
        }

        public void SelectForLoad(int slotNum) {
            selectedSlotForLoad = slotNum;
        }

        /// <summary>
        /// The controller receives the GameData element's full outer XML as read from disk. The
        /// save that follows only rewrites metadata, and nothing here marks the slot updated, so
        /// its dates stay the same.
        /// </summary>
        public void Load() {
            var valueWrapper = saveSlots[selectedSlotForLoad];

            saveGameController.Load(valueWrapper.GameData.Data);

            Save(selectedSlotForLoad, true, false);

        }

        public void Load(int slotNum) {
            selectedSlotForLoad = slotNum;
            Load();
        }


        /// <summary>
        /// Stamps the last-accessed date, or both dates for an empty slot, then asks the
        /// controller's Save for the content.
        /// </summary>
        public void Save() {
            saveSlots[selectedSlotForLoad].GameDataUpdated();
            Save(selectedSlotForLoad, false, false);
        }
    }

    /// <summary>
    /// Per-slot bookkeeping written as the MetaData element; the dates stay at DateTime's default
    /// until the first GameDataUpdated.
    /// </summary>
    public class MetaDataWrapper {
        int slotNumber;
        DateTime createdDate;
        DateTime lastAccessedDate;
        bool isEmpty;
        GameDataWrapper gameData;

        private MetaDataWrapper() {

        }

        public MetaDataWrapper(int slotNumber) {
            this.slotNumber = slotNumber;
            gameData = new GameDataWrapper();
            isEmpty = true;
        }
        public XmlElement ToXml(XmlDocument doc) {


            var xml = doc.CreateElement("MetaData");


            var numNode = doc.CreateElement("Num");
            numNode.InnerText = slotNumber.ToString();
            xml.AppendChild(numNode);

            var isEmptyNode = doc.CreateElement("IsEmpty");
            isEmptyNode.InnerText = isEmpty.ToString();
            xml.AppendChild(isEmptyNode);

            // Dates are written with the default ToString and read back with DateTime.Parse, so
            // the text follows the current culture and reading needs compatible culture settings.
            var createdDateNode = doc.CreateElement("CreatedDate");
            createdDateNode.InnerText = createdDate.ToString();
            xml.AppendChild(createdDateNode);

            var lastAccessedDateNode = doc.CreateElement("LastAccessedDate");
            lastAccessedDateNode.InnerText = lastAccessedDate.ToString();
            xml.AppendChild(lastAccessedDateNode);

            return xml;
        }



        /// <summary>
        /// Expects Num, IsEmpty, CreatedDate and LastAccessedDate children; a missing one throws,
        /// which during a read triggers the backup restore.
        /// </summary>
        public static MetaDataWrapper FromXml(XmlElement xml, GameDataWrapper gameData) {
            MetaDataWrapper s = new MetaDataWrapper();
            s.slotNumber = int.Parse(xml["Num"].InnerText);
            s.isEmpty = bool.Parse(xml["IsEmpty"].InnerText);
            s.createdDate = DateTime.Parse(xml["CreatedDate"].InnerText);
            s.lastAccessedDate = DateTime.Parse(xml["LastAccessedDate"].InnerText);
            s.gameData = gameData;


            return s;
        }

        public int SlotNumber {
            get {
                return slotNumber;
            }
        }

        public bool IsEmpty {
            get {
                return isEmpty;
            }
        }

        public GameDataWrapper GameData {
            get {
                return gameData;
            }
            set {
                gameData = value;
            }
        }

        /// <summary>
        /// For example, the first save into an empty slot sets created and last-accessed to the
        /// same instant; later saves move only last-accessed.
        /// </summary>
        public void GameDataUpdated() {
            if (IsEmpty) {
                isEmpty = false;
                this.createdDate = this.lastAccessedDate = DateTime.Now;
            } else {
                this.lastAccessedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Keeps the dates and the GameData object; the following Save writes empty game data
        /// because the flag is set.
        /// </summary>
        public void Reset() {
            isEmpty = true;
        }

        public DateTime LastAccess {
            get {
                return this.lastAccessedDate;
            }
        }
    }

    public class GameDataWrapper {
        DateTime lastLoadedDate;
        DateTime lastSavedDate;


        string data;

        public GameDataWrapper() {

        }

        /// <summary>
        /// Used for empty slots: the element carries only the two date attributes and no content.
        /// </summary>
        public XmlElement ToXml(XmlDocument doc) {


            var gameDataNode = doc.CreateElement("GameData");
            gameDataNode.SetAttribute("lastLoaded", lastLoadedDate.ToString());
            gameDataNode.SetAttribute("lastSaved", lastSavedDate.ToString());


            return gameDataNode;
        }


        /// <summary>
        /// The controller's string becomes InnerXml, so it must be well-formed XML content or an
        /// XmlException is thrown; the same string is kept in data.
        /// </summary>
        public XmlElement ToXml(XmlDocument doc, ISaveGameController controller, bool isCreate) {

            this.lastSavedDate = DateTime.Now;
            var gameDataNode = doc.CreateElement("GameData");
            gameDataNode.SetAttribute("lastLoaded", lastLoadedDate.ToString());
            gameDataNode.SetAttribute("lastSaved", lastSavedDate.ToString());

            if (isCreate) {
                data = controller.New();
                gameDataNode.InnerXml = data;
            } else {
                data = controller.Save();
                gameDataNode.InnerXml = data;
            }

            return gameDataNode;
        }

        /// <summary>
        /// The stored lastLoaded attribute is ignored and set to now on every read. Data becomes
        /// the whole element including its attributes, unlike the inner content kept by the
        /// controller overload.
        /// </summary>
        public static GameDataWrapper FromXml(XmlElement xml) {
            GameDataWrapper s = new GameDataWrapper();
            s.lastLoadedDate = DateTime.Now;
            s.lastSavedDate = DateTime.Parse(xml.Attributes["lastSaved"].InnerText);
            s.data = xml.OuterXml;

            return s;
        }

        public string Data {
            get {
                return data;
            }
        }
    }
}
