/*
 * Models an object placed on a map tile that units can use, open with a key or link to another
 * object. Pose and Move place it, marking the tile busy according to the block flag. Its container
 * is either its own or, when linkedTileId is set, the one reached by following links from tile to
 * tile. GetAttributes and SetAttributes convert its state to and from string-keyed tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class LevelObject : IContainerHolder, IEditorObjectAttributes
	{
		public static readonly string Invisible = "Invisible";
		public static readonly string InvisibleNonBlocking = "InvisibleNB";
		public static readonly string Mega = "Mega";
		public static readonly string DeadBody = "DeadBody";
		public static readonly string BlockedDeadBody = "BlockedDeadBody";

		protected string id = "";
		protected int priority = 0;
		protected string prefabName = "";
		protected bool block = false;
		protected ObjectContainer container = null;
		protected int tileId = -1;
		protected bool active = true;
		protected int direction = 0;
		protected string keyId = "";
		protected string roomGroup = "";
		protected string name = "";

		/// <summary>
		/// -1 means no link; any other value sends Container and LoadObjectContainer to the object
		/// on that tile.
		/// </summary>
		protected int linkedTileId = -1;

		public LevelObject()
		{
		}

		public LevelObject(GameTileModel tile)
		{
			Pose(tile);
		}

		/// <summary>
		/// Looks className up inside LevelObject's namespace, so "OneDoor" becomes
		/// GarroTix.NetworkedCombatSystem.OneDoor; the type needs a public parameterless
		/// constructor, and a type that is not a LevelObject comes back null from the as cast.
		/// </summary>
		public static LevelObject CreateClassInstance(string className)
		{
			Type levelType = typeof(LevelObject);
			string fullName = levelType.Namespace + "." + className;
			Type t = Type.GetType(fullName);

			if(t == null)
			{
				throw new Exception("Cannot find type: " + fullName);
			}

			return Activator.CreateInstance(t) as LevelObject;
		}

		/// <summary>
		/// Builds a new instance of the same runtime type and lets the virtual Copy fill it, so
		/// subclasses that override Copy carry their own fields across.
		/// </summary>
		public static LevelObject CreateCopy(LevelObject obj)
		{
			Type t = obj.GetType();
			LevelObject newObj = (Activator.CreateInstance(t) as LevelObject);
			obj.Copy(newObj);
			return newObj;
		}

		/// <summary>
		/// Copies only the id, priority, prefab name and block flag; the tile, key, container, link
		/// and direction keep the target's defaults.
		/// </summary>
		public virtual void Copy(LevelObject newObj)
		{
			newObj.id = id;
			newObj.priority = priority;
			newObj.prefabName = prefabName;
			newObj.block = block;
		}

		public int LinkedTileId
		{
			get { return linkedTileId; }
			set { linkedTileId = value; }
		}

		public void Link(LevelObject obj)
		{
			linkedTileId = obj.TileId;
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public virtual bool CustomUse
		{
			get { return false; }
		}

		public bool Block
		{
			get { return block; }
			set { block = value; }
		}

		public int Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public string InternalName
		{
			get { return name; }
			set { name = value; }
		}

		public string PrefabName
		{
			get { return prefabName; }
			set { prefabName = value; }
		}

		/// <summary>
		/// Returns false when a key is required and the unit's container does not hold it, and
		/// true otherwise, including when no key is set.
		/// </summary>
		public bool CanBeOpened(GameUnit unit)
		{
			if(KeyId != "" && unit.Container.GetObject(keyId) == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Takes the key out of the unit's container and clears keyId, after which CanBeOpened
		/// returns true for every unit.
		/// </summary>
		public void Unlock(GameUnit unit)
		{
			if(KeyId != "")
			{
				unit.Container.Remove(keyId);
				keyId = "";
			}
		}

		public GameTileModel Tile
		{
			get
			{
				return Combat.Model.GetTile(tileId);
			}
		}

		public int TileId
		{
			get { return tileId; }
			set { tileId = value; }
		}

		public UnitDirections Direction
		{
			get
			{
				return (UnitDirections)direction;
			}
			set
			{
				direction = (int)value;
			}
		}

		public string KeyId
		{
			get { return keyId; }
			set { keyId = value; }
		}

		public string RoomGroup
		{
			get { return roomGroup; }
			set { roomGroup = value; }
		}

		public virtual bool Use(GameUnit unit, List<IResultEvent> resultEvents)
		{
			return false;
		}

		public virtual bool Reset(GameUnit unit, List<IResultEvent> resultEvents)
		{
			return false;
		}

		/// <summary>
		/// The tile's busy flag takes this object's block value, so a non-blocking object leaves
		/// the tile free.
		/// </summary>
		public void Pose(GameTileModel tile)
		{
			tileId = tile.Id;
			tile.Busy = block;
		}

		public void Move(GameTileModel tile)
		{
			// The old tile must be freed before Pose changes tileId, because Tile reads tileId and
			// would otherwise point at the new tile.
			Tile.Busy = false;
			Pose(tile);
		}

		/// <summary>
		/// Returns false for inactive objects. With no direction, the unit must stand on this
		/// object's tile; otherwise the tile next to the unit in dir must be this tile and
		/// reachable from the unit's safe tile.
		/// </summary>
		public virtual bool CanBeUsed(GameUnit unit, UnitDirections dir)
		{
			if(active == false)
			{
				return false;
			}

			GameModel m = Combat.Model;

			if(dir == UnitDirections.None)
			{
				return unit.SafeTileId == tileId;
			}

			GameTileModel t = m.GetTileInDirection(unit, dir);
			return t != null && t.Id == tileId && t.IsAccessible(unit.SafeTile);
		}

		public bool CanBeUsed(GameUnit unit)
		{
			return CanBeUsed(unit, unit.Direction);
		}

		public void LoadPersonalContainer(ObjectContainer cont)
		{
			container = cont;
			container.Assign(this);
		}

		/// <summary>
		/// Follows the chain of links and hands the container to the last object in it, the one
		/// with no link.
		/// </summary>
		public void LoadObjectContainer(ObjectContainer cont)
		{
			if(linkedTileId != -1)
			{
				LevelObject linkedObject = Combat.Model.GetLevelObject<LevelObject>(linkedTileId);
				linkedObject.LoadObjectContainer(cont);
			}
			else
			{
				LoadPersonalContainer(cont);
			}
		}

		public ObjectContainer Container
		{
			get
			{
				if(linkedTileId != -1)
				{
					LevelObject linkedObject = Combat.Model.GetLevelObject<LevelObject>(linkedTileId);
					if(linkedObject != null)
					{
						return linkedObject.Container;
					}
					else
					{
						// A broken link is logged and returns null; it does not fall back to the
						// personal container.
						Logging.Log(LogLevel.ERROR, "Linked object not found for tile: " + linkedTileId + " [this tid: ]" + tileId);
						return null;
					}
				}
				return container;
			}
		}

		public string Name
		{
			get { return name; }
		}

		public ObjectContainer GetPersonalContainer()
		{
			return container;
		}

		public virtual Hashtable GetAttributes()
		{
			Hashtable data = new Hashtable();
			data["tid"] = TileId.ToString();
			data["key"] = keyId;
			data["room"] = roomGroup;
			data["name"] = name;
			data["active"] = active.ToString();
			data["dir"] = direction.ToString();
			data["linked_tid"] = linkedTileId.ToString();
			return data;
		}

		/// <summary>
		/// Applies only the keys present in data. Setting "tid" places the object again, so the
		/// tile's busy flag uses whatever block value is held at that moment.
		/// </summary>
		public virtual void SetAttributes(Hashtable data, bool editorMode)
		{
			if(data["key"] != null) keyId = (string)data["key"]; 
			if(data["room"] != null) roomGroup = (string)data["room"]; 
			if(data["tid"] != null)
			{
				tileId = Convert.ToInt32((string)data["tid"]);
				Pose(Tile);
			}
			if(data["name"] != null) name = (string)data["name"];
			if(data["active"] != null) active = Convert.ToBoolean((string)data["active"]);
			if(data["dir"] != null)
			{
				direction = Convert.ToInt32((string)data["dir"]);
			}
			else
			{
				// Without "dir", the "wall" key is read instead; if that is missing too,
				// Convert.ToInt32 of a null string gives 0.
				direction = Convert.ToInt32((string)data["wall"]);
			}

			if(data["linked_tid"] != null)
			{
				linkedTileId = Convert.ToInt32((string)data["linked_tid"]);
			}
		}

		public class PriorityComparer : IComparer
		{
			public PriorityComparer()
			{
			}

			public int Compare(object x, object y)
			{
				LevelObject xl = (x as LevelObject);
				LevelObject yl = (y as LevelObject);

				return xl.Priority - yl.Priority;
			}
		}
	}
}
