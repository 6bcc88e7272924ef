/*
 * Singleton that loads unit definitions from XML, which the static DataSource supplies under the
 * name "Units". LoadInstances builds one GameUnit template for each Unit element, keyed by its
 * class attribute; GetUnitInstance and GetContainer return those templates, and GetStatsNode reads
 * the matching Stats element from the loaded document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;

namespace GarroTix.NetworkedCombatSystem
{
	public class UnitsStorage
	{
		public static readonly string DataSourceName = "Units";

		private static UnitsStorage instance = null;
		/// <summary>
		/// Must be assigned before Init, since LoadData reads it.
		/// </summary>
		private static IDataSource dataSource;

		private Dictionary<string, GameUnit> objectInstances = new Dictionary<string, GameUnit>();
		private XmlDocument doc;

		public Dictionary<string, GameUnit> ObjectInstances
		{
			get { return objectInstances; }
		}

		public static UnitsStorage Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new UnitsStorage();
				}
				return instance;
			}
		}

		public static IDataSource DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public void Init()
		{
			// The document is created only once; later calls return without reloading, so a
			// refresh needs LoadData.
			if(doc != null)
			{
				return;
			}

			doc = new XmlDocument();
			// With no resolver, external entities and DTDs referenced in the data are not fetched.
			doc.XmlResolver = null;
			LoadData();
		}

		/// <summary>
		/// Requires Init to have created doc first.
		/// </summary>
		public void LoadData()
		{
			doc.LoadXml(dataSource.LoadData(DataSourceName));
			LoadInstances();
		}

		private void LoadInstances()
		{
			// Rebuilds the dictionary from scratch; a class that appears twice keeps the later
			// element.
			objectInstances.Clear();

			XmlNodeList unitNodes = doc.SelectNodes("//Units/Unit");
			foreach(XmlNode unitNode in unitNodes)
			{
				try
				{
					objectInstances[unitNode.Attributes["class"].Value] = GetInstance(unitNode);

				}
				catch(Exception e)
				{
					// Wraps any failure, such as a missing class or prefab attribute, together
					// with the node's XML.
					throw new Exception("Error loading node: " + unitNode.OuterXml + unitNode.InnerXml, e);
				}
			}
		}

		private GameUnit GetInstance(XmlNode unitNode)
		{
			GameUnit unit = new GameUnit(unitNode.Attributes["class"].Value);

			ObjectContainer cont = new ObjectContainer();
			unit.LoadContainer(cont);
			unit.Prefabs = GetUnitPrefabs(unitNode.Attributes["prefab"].Value);

			// movementSpeed is optional and is parsed with Convert.ToSingle using the current
			// culture.
			if(unitNode.Attributes["movementSpeed"] != null)
			{
				unit.MovementSpeed = Convert.ToSingle(unitNode.Attributes["movementSpeed"].Value);
			}
			return unit;
		}

		private List<string> GetUnitPrefabs(string val)
		{
			// " a, b " splits into "a" and "b" once each piece is trimmed.
			string[] prefabArray = val.Trim().Split(',');
			List<string> prefabs = new List<string>();
			foreach(string prefab in prefabArray)
			{
				prefabs.Add(prefab.Trim());
			}
			return prefabs;
		}

		public ObjectContainer GetContainer(string className)
		{
			return GetUnitInstance(className).Container;
		}

		public GameUnit GetUnitInstance(string className)
		{
			if(objectInstances.ContainsKey(className))
			{
				return objectInstances[className];
			}
			else
			{
				throw new Exception("Unit class not found: " + className);
			}
		}

		public XmlNode GetStatsNode(string className)
		{
			XmlNode unitNode = null;
			// Takes the first Unit element whose class matches; when there is none, or it has no
			// Stats child, the method logs an error and returns null.
			foreach(XmlNode node in doc.SelectNodes("//Units/Unit"))
			{
				XmlAttribute classAttr = node.Attributes["class"];
				if(classAttr != null && classAttr.Value == className)
				{
					unitNode = node;
					break;
				}
			}
			if(unitNode == null)
			{
				Logging.Log(LogLevel.ERROR, "Unit not found with class: " + className);
				return null;
			}

			if(unitNode["Stats"] == null)
			{
				Logging.Log(LogLevel.ERROR, "Unit does not contain the stats node. Class: " + className);
				return null;
			}
			return unitNode["Stats"];
		}
	}
}
