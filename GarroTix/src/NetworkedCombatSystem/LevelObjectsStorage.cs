using System;
using System.Xml;
using System.Collections.Generic;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Class holds LevelObject instances for comfortable LevelObject creation during the level loading.
    /// You have to setup the LevelObjectsStorage.DataSource property once at start.
    /// LevelObjectsStorage is loaded from the xml file withe the name LevelObjectsStorage.DataSourceName (specified by static variable).
    /// </summary>
    public class LevelObjectsStorage
    {
        /// <summary>
        /// The name of the data source.
        /// </summary>
        public static readonly string DataSourceName = "LevelObjects";
        /// <summary>
        /// A lazily created shared instance. DataSource is static, so every user reads from the
        /// same source.
        /// </summary>
        private static LevelObjectsStorage instance = null;
        private static IDataSource dataSource;
        private XmlDocument doc;

        private Dictionary<string, LevelObject> objectInstances = new Dictionary<string, LevelObject>();

        /// <summary>
        /// Gets the object instances.
        /// </summary>
        /// <value>The level object instances.</value>
        public Dictionary<string, LevelObject> ObjectInstances
        {
            get
            {
                return objectInstances;
            }
        }

        /// <summary>
        /// Gets the shared instance of <see cref="GarroTix.NetworkedCombatSystem.LevelObjectsStorage"/>.
        /// </summary>
        /// <value>The instance.</value>
        public static LevelObjectsStorage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LevelObjectsStorage();
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// The property is required to be set before using LevelObjectsStorage.
        /// </summary>
        /// <value>Data source.</value>
        public static IDataSource DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
            }
        }

        /// <summary>
        /// Init this instance and loads the level objects.
        /// Does nothing when the storage has already been initialized.
        /// </summary>
        public void Init()
        {
            // doc is only created here, so LoadData must not run before Init. Repeated Init calls
            // keep the templates already loaded.
            if (doc != null) return; //already inited
            doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched.
            doc.XmlResolver = null;
            LoadData();
        }

        /// <summary>
        /// Can be called after Init to reload. Existing templates are cleared first, so ids missing
        /// from the new data disappear.
        /// </summary>
        public void LoadData()
        {
            objectInstances.Clear();
            doc.LoadXml(dataSource.LoadData(DataSourceName));
            // Matches LevelObject elements under a LevelObjects element at any depth.
            XmlNodeList nodes = doc.SelectNodes("//LevelObjects/LevelObject");

            LoadInstances(nodes);
        }

        private void LoadInstances(XmlNodeList nodes)
        {
            foreach (XmlNode objectNode in nodes)
            {
                try
                {
                    // Assigning by key means a later node with the same id replaces an earlier
                    // one.
                    objectInstances[GetId(objectNode)] = GetInstance(objectNode);
                }
                catch (Exception e)
                {
                    // A failure on any one node aborts the whole load, with that node's XML in the
                    // message.
                    throw new Exception("Error loading node: " + objectNode.OuterXml + objectNode.InnerXml, e);
                }
            }
        }

        /// <summary>
        /// Returns the lavel object key, id or t if not exists
        /// </summary>
        /// <returns>The identifier.</returns>
        /// <param name="node">Node.</param>
        public string GetId(XmlNode node)
        {
            // "id" wins over "t". A node with neither makes the "t" lookup throw.
            if (node.Attributes["id"] != null)
                return node.Attributes["id"].Value;
            return node.Attributes["t"].Value;
        }

        /// <summary>
        /// Creates LevelObject copy.
        /// </summary>
        /// <returns>The create.</returns>
        /// <param name="id">Identifier.</param>
        public LevelObject Create(string id)
        {
            if (!objectInstances.ContainsKey(id))
                throw new Exception("LevelObject not found with id: " + id);
            // Callers get what LevelObject.CreateCopy returns rather than the stored template.
            return LevelObject.CreateCopy(objectInstances[id]);
        }

        private LevelObject GetInstance(XmlNode objectNode)
        {
            LevelObject obj;
            string classType = objectNode.Attributes["classtype"].Value;
            obj = LevelObject.CreateClassInstance(classType);

            LoadValues(obj, objectNode);
            return obj;
        }

        private void LoadValues(LevelObject obj, XmlNode objectNode)
        {
            obj.Id = GetId(objectNode);
            // prefab and priority are required, and priority must parse as an integer. block is
            // optional and keeps the object's default when absent.
            obj.PrefabName = objectNode.Attributes["prefab"].Value;
            obj.Priority = Convert.ToInt32(objectNode.Attributes["priority"].Value);
            if (objectNode.Attributes["block"] != null)
            {
                obj.Block = Convert.ToBoolean(objectNode.Attributes["block"].Value);
            }
        }
    }
}
