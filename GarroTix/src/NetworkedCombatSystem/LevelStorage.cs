/*
 * Reads level XML through a static data source into GameModel grids, units, level objects and
 * camera settings, and builds level or saved-game XML back from a model. One LevelStorage instance
 * holds the loaded XmlDocument, the level name, a save counter and a binary copy of the parsed
 * grid. LoadData must run first, after DataSource is set, because UpdateModel, AddLevelUnits,
 * LoadLevelObjects and the camera methods all read that document. SaveLevel rebuilds the same
 * document, and SaveData then writes it out. CameraData carries one camera's rotation and zoom
 * between the XML and callers, and flags whether anything was ever set.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;
using System.Runtime.Serialization.Formatters.Binary;

namespace GarroTix.NetworkedCombatSystem
{
	/// <summary>
	/// Rotation and zoom of one camera preset, with a flag that stays true until a node is read or
	/// a property is set; SaveLevel skips presets that are still empty.
	/// </summary>
	public class CameraData
	{
		private UnityEngine.Vector2 rotation = UnityEngine.Vector2.zero;
		private float zoom = 0.0f;
		
		private bool empty = true;
		
		public CameraData(XmlNode cameraNode)
		{
		    // A null node leaves zero rotation and zoom and the preset empty.
		    if (cameraNode == null) return;
			empty = false;
			// Zoom is required once the node exists; "rot" is optional and holds "x_y", e.g.
			// "30_45" gives Vector2(30, 45). Both this parse and Save use the current culture's
			// number format.
			zoom = Convert.ToSingle(cameraNode.Attributes["zoom"].Value);
		    if (cameraNode.Attributes["rot"] != null)
		    {
		        string[] data = cameraNode.Attributes["rot"].Value.Split('_');
		        rotation = new Vector2(Convert.ToSingle(data[0]), Convert.ToSingle(data[1]));
		    }
		}
		
		/// <summary>
		/// Always writes both attributes, so a preset with zero rotation still gets "rot" as "0_0".
		/// </summary>
		public void Save(XmlNode node)
		{
		    XmlDocument doc = node.OwnerDocument;
		    XmlAttribute attr = doc.CreateAttribute("rot");
	        attr.Value = String.Join("_", new string[] { Convert.ToString(rotation.x), Convert.ToString(rotation.y) });
		    node.Attributes.Append(attr);
		    attr = doc.CreateAttribute("zoom");
		    attr.Value = Convert.ToString(zoom);
		    node.Attributes.Append(attr);
		}
		public Vector2 Rotation { get { return rotation; } set { empty = false; rotation = value; } }
		public float Zoom { get { return zoom; } set { empty = false; zoom = value; } }
		
		public bool IsEmpty()
		{
			return empty;
		}
		
	}

    public class LevelStorage
    {
        /// <summary>
        /// Must be assigned before LoadData or SaveData, which call it without a null check.
        /// </summary>
        static private IDataSource dataSource = null;
        /// <summary>
        /// Relative folder that GetExistingCampaignLevels scans and SaveData writes the XML file
        /// into.
        /// </summary>
        public static readonly string filePath = "Assets/Resources/Data/Levels";
        public static readonly string DataSourceName = "Level";

        private XmlDocument doc = null;
        
        /// <summary>
        /// Not read from a loaded level; it starts at 0 and only SaveLevel raises it, so the first
        /// save in a session writes version 1.
        /// </summary>
        private int version = 0;
        private string levelName = "";

        /// <summary>
        /// Filled by PreserializeGrid during LoadData and read by DeserializeGrid; it stays null
        /// until a load asks for it.
        /// </summary>
        private byte[] preserializedGrid = null;

        // singleton
        static private LevelStorage instance = null;
        static public LevelStorage Instance
        {
            get
            {
                if (instance == null) instance = new LevelStorage();
                return instance;
            }
        }

        public static IDataSource DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        #region Get/Data

        public string LevelName
        {
            get { return levelName; }
        }

        /// <summary>
        /// Each subfolder of filePath is a campaign keyed by its last path segment, and its levels
        /// are the files matching "Level_*.xml" with that prefix and the extension removed; e.g.
        /// "Main/Level_Intro.xml" gives key "Main" and level "Intro".
        /// </summary>
        public Dictionary<string, List<string>> GetExistingCampaignLevels()
        {
            Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();
            string[] campaigns = Directory.GetDirectories(filePath + "/");
            foreach (string cFile in campaigns)
            {
                List<string> campaignLevels = new List<string>();
                string[] levels = Directory.GetFiles(cFile + "/", LevelStorage.DataSourceName + "_*.xml");
                string[] tokens = cFile.Split('/');
                foreach (string lFile in levels)
                {
                    string[] dt = lFile.Split('/');
                    // Skips the data source name plus the underscore, i.e. the "Level_" prefix.
                    string lName = dt[dt.Length - 1].Substring(DataSourceName.Length + 1);
                    lName = lName.Replace(".xml", "");
                    campaignLevels.Add(lName);
                }
                ret.Add(tokens[tokens.Length - 1], campaignLevels);
            }
            return ret;
        }
        
		public bool LoadData(string campaignName, string levelName)
		{
			return LoadData(campaignName, levelName, true);
		}
		
        /// <summary>
        /// The document and name are reset before the read, so when the source returns an empty
        /// string the old level is gone, the name is "" and the method returns false.
        /// </summary>
        public bool LoadData(string campaignName, string levelName, bool preserializeGrid)
        {
            this.levelName = "";
            doc = new XmlDocument();
            // The data key is "<campaign>/Level_<level>", without an extension.
            string data = dataSource.LoadData(campaignName + "/" + LevelStorage.DataSourceName + "_" + levelName);
            if (data != "")
            {
                doc.LoadXml(data);
                this.levelName = levelName;
                if (preserializeGrid)
                {
                    PreserializeGrid();
                }
                return true;
            }
            return false;
        }

        public byte[] PreserializedGrid
        {
            get { return preserializedGrid; }
        }

        /// <summary>
        /// Parses the tiles into a throwaway model and keeps the grid as BinaryFormatter bytes, so
        /// each later model can get its own grid copy through DeserializeGrid without reading the
        /// XML again.
        /// </summary>
        private void PreserializeGrid()
        {
            GameModel model = new GameModel();
            UpdateGrid(model);
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, model.Grid);
            byte[] data = ms.ToArray();
            ms.Close();
            preserializedGrid = data;
        }

        public void DeserializeGrid(GameModel model)
        {
            // Needs a previous LoadData with preserialization on; otherwise preserializedGrid is
            // null.
            MemoryStream ms = new MemoryStream(preserializedGrid);
            ms.Position = 0;
            BinaryFormatter bf = new BinaryFormatter();
            GridModel g = bf.Deserialize(ms) as GridModel;
            ms.Close();
            model.Grid = g;
        }

        private void UpdateGrid(GameModel model)
        {
            XmlNode tilesNode = doc.SelectSingleNode("//tiles");
            LoadGrid(model, tilesNode);
        }

        /// <summary>
        /// Replaces the model's grid and sets its camera and model-level metadata; units and level
        /// objects are added separately by AddLevelUnits and LoadLevelObjects.
        /// </summary>
        public void UpdateModel(GameModel model)
        {
            XmlNode tilesNode = doc.SelectSingleNode("//tiles");
            model.LevelName = levelName;
            LoadGrid(model, tilesNode);
            LoadCamera(model);
            LoadModelMeta(model);
        }

        private void LoadModelMeta(GameModel model)
        {
            XmlNode objectNode = doc.SelectSingleNode("//objects");
            // The objects element is required here, while its metadata child is optional.
            if (objectNode[MetaObjectsContainer.MetaObjectsNodeName] != null)
                model.Meta.MetaObjectsFromXml(objectNode[MetaObjectsContainer.MetaObjectsNodeName]);
        }
        
        /// <summary>
        /// Clears the dictionary and always adds both keys; a missing camera node yields an empty
        /// CameraData for that key.
        /// </summary>
        public void LoadCameraData(Dictionary<CameraPositionType, CameraData> data)
        {
            XmlNode camIphone = doc.SelectSingleNode("//camera");
            XmlNode camPad = doc.SelectSingleNode("//cameraPad");
            data.Clear();
            data.Add(CameraPositionType.iPhone, new CameraData(camIphone));
            data.Add(CameraPositionType.Other, new CameraData(camPad));
        }

        private void LoadCamera(GameModel model)
        {
            LoadCamera(model, null);
        }

        /// <summary>
        /// An explicit node is used as given; without one the "cameraPad" node is preferred and
        /// "camera" is the fallback.
        /// </summary>
        private void LoadCamera(GameModel model, XmlNode node)
        {
            string pad = "cameraPad";
            XmlNode camera = node != null ? node : doc.SelectSingleNode("//" + pad);
            if (camera == null && node == null)
            {
                camera = doc.SelectSingleNode("//camera");
            }
            if (camera != null)
            {
                model.StartZoom = Convert.ToSingle(camera.Attributes["zoom"].Value);
                if (camera.Attributes["rot"] != null)
                {
                    string[] rot = camera.Attributes["rot"].Value.Split('_');
                    model.StartHorRotation = Convert.ToSingle(rot[0]);
                    model.StartVertRotation = Convert.ToSingle(rot[1]);
                    // Only a "rot" attribute turns off the default rotation; zoom alone keeps it.
                    model.DefaultRotation = false;
                }
            }
        }

        /// <summary>
        /// The tiles element needs "m" and "n", and a fresh grid replaces any previous one; each
        /// child needs "id", "b" and "w0" to "w3".
        /// </summary>
        private void LoadGrid(GameModel model, XmlNode tilesNode)
        {
            int m = Convert.ToInt32(tilesNode.Attributes["m"].Value);
            int n = Convert.ToInt32(tilesNode.Attributes["n"].Value);
            model.Grid = new GridModel();
            model.Grid.Init(m, n, typeof(GameTileModel));
            foreach (XmlNode node in tilesNode.ChildNodes)
            {
                int tileId = Convert.ToInt32(node.Attributes["id"].Value);
                GameTileModel tile = model.GetTile(tileId);
                tile.Busy = Convert.ToBoolean(node.Attributes["b"].Value);
                for (int i = 0; i < 4; ++i)
                {
                    string wAttrName = "w" + i;
                    string cAttrName = "c" + i;
                    string wallValue = node.Attributes[wAttrName].Value;
                    // old data format: true/false, then cover
                    if (wallValue.ToLower() == "true" || wallValue.ToLower() == "false")
                    {
                        bool isWall = Convert.ToBoolean(wallValue);
                        if (isWall)
                        {
                            tile.Walls[i].WallType = TileWallType.Solid;
                        }
                        else // !isWall
                        {
                            tile.Walls[i].WallType = TileWallType.None;
                        }
                        // now load cover attribute (if any)
                        if (node.Attributes[cAttrName] != null)
                        {
                            bool isCover = Convert.ToBoolean(node.Attributes[cAttrName].Value);
                            if (isCover)
                            {
                                tile.Walls[i].WallType = TileWallType.LowCover;
                            }
                        }
                    }
                    else // try to load parameters according to new format
                    {
                        // Any other value is parsed by the wall itself; SaveTiles writes walls
                        // with ToSerializedString, so levels saved here always take this branch.
                        tile.Walls[i].FromSerializedString(node.Attributes[wAttrName].Value);
                    }
                }
                if (node[MetaObjectsContainer.MetaObjectsNodeName] != null)
                    tile.Meta.MetaObjectsFromXml(node[MetaObjectsContainer.MetaObjectsNodeName]);
                // Runs after walls and metadata are set, so the baked data sees the final tile.
                tile.BakeMetadata();
            }
        }

        /// <summary>
        /// Editor placeholders: units with an empty class whose id is the tile id, added straight
        /// to Units and UnitsHash instead of through AddUnit, with attributes applied in editor
        /// mode.
        /// </summary>
        public void LoadUnitsForEditor(GameModel model)
        {
            XmlNode unitsNode = doc.SelectSingleNode("//units");
            foreach (XmlNode node in unitsNode.ChildNodes)
            {
                int tileId = Convert.ToInt32(node.Attributes["tid"].Value);
                GameUnit unit = new GameUnit("");
                unit.Id = tileId;
                model.Units.Add(unit);
                model.UnitsHash[unit.Id] = unit;
                IEditorObjectAttributes iUnitAttrs = unit as IEditorObjectAttributes;
                if (iUnitAttrs != null) iUnitAttrs.SetAttributes(DataHelper.GetAttributesHash(node), true);
                GameTileModel tile = model.GetTile(tileId);
                tile.PoseUnit(unit);
            }
        }

        public void AddLevelUnits(GameModel model)
        {
            AddLevelUnits(model, null);
        }

        /// <summary>
        /// Adds the units of the given "units" node, or of the loaded level when it is null: each is
        /// built from its class template, given its attributes and posed on its tile "tid".
        /// </summary>
        public void AddLevelUnits(GameModel model, XmlNode unitsNode)
        {
            // Each unit node needs "class" and "tid"; "life" is optional and is applied after
            // AddUnit, so it overrides the life the class and attributes gave.
            if (unitsNode == null) unitsNode = doc.SelectSingleNode("//units");
            foreach (XmlNode node in unitsNode.ChildNodes)
            {
                Hashtable attributes = DataHelper.GetAttributesHash(node);
                GameUnit unit = new GameUnit((string)attributes["class"]);
                // The class template's container is loaded before the node's attributes are
                // applied.
                unit.LoadContainer(UnitsStorage.Instance.GetContainer(unit.Class));
                unit.SetAttributes(attributes, false);
                model.AddUnit(unit);
                if (attributes["life"] != null) unit.Life = Convert.ToInt32((string)attributes["life"]);
                model.GetTile(Convert.ToInt32((string)attributes["tid"])).PoseUnit(unit);
            }
        }

        /// <summary>
        /// Appends to the caller's root node and leaves the loaded level document untouched.
        /// </summary>
        public void SaveGameState(GameModel model, XmlNode rootNode)
        {
            rootNode.Attributes.Append(rootNode.OwnerDocument.CreateAttribute("levelName"));
            rootNode.Attributes["levelName"].Value = model.LevelName;
            SaveCommon(model, rootNode);
            SaveTiles(model, rootNode);
            SaveUnits(model, rootNode);
            SaveObjects(model, rootNode);
        }

        private void SaveCommon(GameModel model, XmlNode rootNode)
        {
            XmlDocument doc = rootNode.OwnerDocument;
            XmlNode node = doc.CreateElement("model_stats");
            
            node.Attributes.Append(doc.CreateAttribute("xp"));
            node.Attributes["xp"].Value = model.TeamXP.ToString();
            
            node.Attributes.Append(doc.CreateAttribute("next_xp"));
            node.Attributes["next_xp"].Value = model.NextXP.ToString();

            node.Attributes.Append(doc.CreateAttribute("sp"));
            node.Attributes["sp"].Value = model.SP.ToString();
            
            rootNode.AppendChild(node);
        }

        private void SaveTiles(GameModel model, XmlNode rootNode)
        {
            XmlDocument doc = rootNode.OwnerDocument;
            XmlNode tilesNode = doc.CreateElement("tiles");
            tilesNode.Attributes.Append(doc.CreateAttribute("m"));
            tilesNode.Attributes["m"].Value = model.Grid.M.ToString();
            tilesNode.Attributes.Append(doc.CreateAttribute("n"));
            tilesNode.Attributes["n"].Value = model.Grid.N.ToString();
            foreach (GameTileModel t in model.Grid.Tiles)
            {
                XmlNode tileNode = doc.CreateElement("t");
                tileNode.Attributes.Append(doc.CreateAttribute("id"));
                tileNode.Attributes["id"].Value = t.Id.ToString();
                tileNode.Attributes.Append(doc.CreateAttribute("b"));
                tileNode.Attributes["b"].Value = t.Busy.ToString();
                for (int i = 0; i < 4; ++i)
                {
                    string attr = "w" + i;
                    tileNode.Attributes.Append(doc.CreateAttribute(attr));
                    tileNode.Attributes[attr].Value = t.Walls[i].ToSerializedString();
                }
                if (t.Meta.FullMetaObjectsList.Count > 0)
                {
                    XmlNode metaObjectsNode = t.Meta.MetaObjectsToXml(doc);
                    tileNode.AppendChild(metaObjectsNode);
                }
                tilesNode.AppendChild(tileNode);
            }
            rootNode.AppendChild(tilesNode);
        }

        private void SaveUnits(GameModel model, XmlNode rootNode)
        {
            XmlDocument doc = rootNode.OwnerDocument;
            XmlNode unitsNode = doc.CreateElement("units");
            foreach (GameUnit unit in model.Units)
            {
                // Dead units are left out only while the combat is in the Game state; in any other
                // state every unit is written.
                if (Combat.State == CombatState.Game && unit.IsDead())
				{
				    continue;
				}
                {
                    XmlNode unitNode = doc.CreateElement("u");
                    unitNode.Attributes.Append(doc.CreateAttribute("tid"));
                    unitNode.Attributes["tid"].Value = unit.SafeTileId.ToString();
                    // Units that do not implement the editor attributes interface keep only "tid";
                    // the Container child is appended empty either way.
                    IEditorObjectAttributes iUnitAttributes = unit as IEditorObjectAttributes;
                    if (iUnitAttributes != null) DataHelper.AddAttributesHash(unitNode, iUnitAttributes.GetAttributes());
                    XmlNode personalContainerNode = doc.CreateElement("Container");
                    unitNode.AppendChild(personalContainerNode);
                    unitsNode.AppendChild(unitNode);
                }
            }
            rootNode.AppendChild(unitsNode);
        }

        private void SaveObjects(GameModel model, XmlNode rootNode)
        {
            XmlDocument doc = rootNode.OwnerDocument;
            XmlNode levelObjectsNode = doc.CreateElement("objects");
            foreach (LevelObject levelObject in model.LevelObjects)
            {
                XmlNode objectNode = doc.CreateElement("o");
                objectNode.Attributes.Append(doc.CreateAttribute("id"));
                objectNode.Attributes["id"].Value = levelObject.Id;
                DataHelper.AddAttributesHash(objectNode, levelObject.GetAttributes());
                levelObjectsNode.AppendChild(objectNode);
            }
            // Model-level metadata is nested inside the objects element, which is where
            // LoadModelMeta reads it back.
            if (model.Meta.FullMetaObjectsList.Count > 0)
            {
                XmlNode metaObjectsNode = model.Meta.MetaObjectsToXml(doc);
                levelObjectsNode.AppendChild(metaObjectsNode);
            }
            rootNode.AppendChild(levelObjectsNode);
        }

        /// <summary>
        /// Rebuilds the whole document from the model, so anything not written here, such as an
        /// earlier finish element, is dropped; nothing reaches disk until SaveData runs.
        /// </summary>
        public void SaveLevel(GameModel model, Dictionary<CameraPositionType, CameraData> cameraData)
        {
            XmlNode camIphone = null;
            XmlNode camPad = null;
            // The stored level name is cleared as well, so LevelName reads "" after a save.
            levelName = "";
            if (doc == null) doc = new XmlDocument();
            else doc.RemoveAll();
            
            XmlNode levelNode = doc.CreateElement("level");
            doc.AppendChild(levelNode);
			
			// A missing key or an empty preset writes no camera element for that device.
			if (cameraData.ContainsKey(CameraPositionType.iPhone) && !cameraData[CameraPositionType.iPhone].IsEmpty())
			{
				camIphone = doc.CreateElement("camera");
	            levelNode.AppendChild(camIphone);
				cameraData[CameraPositionType.iPhone].Save(camIphone);
			}
			
			if (cameraData.ContainsKey(CameraPositionType.Other) && !cameraData[CameraPositionType.Other].IsEmpty())
			{
				camPad = doc.CreateElement("cameraPad");
            	levelNode.AppendChild(camPad);
				cameraData[CameraPositionType.Other].Save(camPad);
			}

            version++;
            XmlAttribute attr = doc.CreateAttribute("version");
            attr.Value = version.ToString();
            levelNode.Attributes.Append(attr);
            
            SaveTiles(model, levelNode);
            SaveUnits(model, levelNode);
            SaveObjects(model, levelNode);
        }

        /// <summary>
        /// Needs a level element in the document; the finish element is created or emptied, and
        /// each true condition becomes an empty child named by its key, e.g. {killAll: true,
        /// escape: false} gives only a killAll child.
        /// </summary>
        public void SaveFinishConditions(IDictionary<string, bool> conditions)
        {
            XmlNode finishNode = doc.SelectSingleNode("//level/finish");
            if (finishNode == null)
            {
                finishNode = doc.CreateElement("finish");
                doc.SelectSingleNode("//level").AppendChild(finishNode);
            }
            else
            {
                finishNode.RemoveAll();
            }
            foreach (KeyValuePair<string, bool> kv in conditions)
            {
                if (kv.Value)
                {
                    XmlNode condNode = doc.CreateElement(kv.Key);
                    finishNode.AppendChild(condNode);
                }
            }
        }

        public void LoadLevelObjects(GameModel model, bool editorMode)
        {
            LoadLevelObjects(model, editorMode, null);
        }

        public void LoadLevelObjects(GameModel model, bool editorMode, XmlNode objectsNode)
        {
            // With an explicit node only its direct "o" children are read; otherwise every "o"
            // under any objects element.
            XmlNodeList objectNodes = objectsNode != null ? objectsNode.SelectNodes("./o") : doc.SelectNodes("//objects/o");
            foreach (XmlNode node in objectNodes)
            {
                string id = LevelObjectsStorage.Instance.GetId(node);
                LevelObject levelObject = LevelObjectsStorage.Instance.Create(id);
                IEditorObjectAttributes iObject = levelObject;
                iObject.SetAttributes(DataHelper.GetAttributesHash(node), editorMode);
                // Every loaded object gets a new empty personal container.
                ObjectContainer personalContainer = new ObjectContainer();
                levelObject.LoadPersonalContainer(personalContainer);
                model.LevelObjects.Add(levelObject);                
            }
        }

        public XmlNode GetCameraNodeIPhone()
        {
            return GetCameraNode(true);
        }
        
        public XmlNode GetCameraNodeIPad()
        {
            return GetCameraNode(false);
        }
        
        /// <summary>
        /// Creates and appends the camera element under the level element when it is missing, so
        /// even a read through this method can change the document.
        /// </summary>
        private XmlNode GetCameraNode(bool iPhone)
        {
            XmlNode levelNode = doc.SelectSingleNode("//level");
            XmlNode camNode = doc.SelectSingleNode(iPhone ? "//level/camera" : "//level/cameraPad");
            if (camNode == null)
            {
                camNode = doc.CreateElement(iPhone ? "camera" : "cameraPad");
                levelNode.AppendChild(camNode);
            }
            return camNode;
        }

        /// <summary>
        /// Writes the same XML twice: to the data source under the current model's StoryId, and to
        /// a file under campaignName in filePath.
        /// </summary>
        public void SaveData(string campaignName, string levelName)
        {
            dataSource.SaveData(Combat.Model.StoryId + "/" + LevelStorage.DataSourceName + "_" + levelName, doc.InnerXml);
            StreamWriter sw = File.CreateText(filePath + "/" + campaignName + "/" + LevelStorage.DataSourceName + "_" + levelName + ".xml");
            doc.Save(sw);
            sw.Flush();
            sw.Close();
        }
        #endregion        

    }
}
