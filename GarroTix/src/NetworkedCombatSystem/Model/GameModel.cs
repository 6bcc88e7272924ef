/*
 * Holds the whole state of a combat (units, grid, level objects, players, turn controller, action
 * resolver, XP, camera start values, cheat flags, layers and per-player stat messages) and answers
 * queries over units, tiles and level objects by owner, faction, liveness, direction and range. On
 * the master, AfterUpdate runs the subclass hooks, checks for game over, posts ModelUpdated and
 * queues the model itself for network sync. ToByteArray serializes through GetObjectData, which
 * writes collections under named keys and level objects as save-game XML plus a parallel container
 * list. A receiving node calls FromByteArray, then LoadState, which installs the model as
 * Combat.Model and runs AfterSynchronization to rebuild the grid, pose units and restore level
 * objects. unitsHash is an id lookup built lazily from units, so every change to units must keep
 * it in step.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using GarroTix.AI;
using GarroTix.NetworkedCombatSystem.Stats;
using GarroTix.NetworkedCombatSystem.Networking;
using GarroTix.Core;
namespace GarroTix.NetworkedCombatSystem.Model
{
    [Serializable]
    public class GameModel : ISerializable
    {
        public static readonly string DefaultLayer = "Default";

        /// <summary>
        /// Not sent over the network; AfterSynchronization rebuilds it from the level this node has
        /// loaded.
        /// </summary>
        [NonSerialized]
        protected GridModel grid;
        /// <summary>
        /// Written by GetObjectData and read back by the deserialization constructor under the key
        /// "units".
        /// </summary>
        [CustomSerialized]
        protected List<GameUnit> units = new List<GameUnit>();
        /// <summary>
        /// Holds LevelObject instances, which later code casts to. They are not serialized
        /// directly: GetObjectData sends them as XML plus a list of containers in the same order.
        /// </summary>
        [NonSerialized]
        protected ArrayList levelObjects = new ArrayList();

        /// <summary>
        /// The public constructor creates it with a back reference to this model.
        /// </summary>
        protected MetaObjectsContainer meta;

        protected PlayerManager playerManager;
        protected TurnController turnController;
        protected ActionResolver actionResolver;
        /// <summary>
        /// CheckGameOver sets this to Finished when the win cheat is on.
        /// </summary>
        protected CombatState combatState = CombatState.Challenge;

        protected string levelName = "";
        protected string storyId = "";
        protected int teamXP = 0;
        protected int nextXP = 0;
        protected int sp = 0;

        protected float startZoom = -1f;
        protected float startHorRotation = 0f;
        protected float startVertRotation = 0f;
        protected bool defaultRotation = true;

        protected bool cheatWin = false;
        protected bool absoluteAccuracy = false;

        protected bool infiniteAmmo = false;

        protected bool tutorialMode = false;

        [CustomSerialized]
        protected List<GameUnit> startOrderList = null;

        /// <summary>
        /// Keyed by Player.Id; a player with no entry has no messages.
        /// </summary>
        [CustomSerialized]
        protected Dictionary<int, List<StatsMessage>> statsMessages = new Dictionary<int, List<StatsMessage>>();

        /// <summary>
        /// Layer name to active flag; IsLayerActive treats a missing name as inactive.
        /// </summary>
        [CustomSerialized]
        protected Dictionary<string, bool> layers = new Dictionary<string, bool>();

        /// <summary>
        /// Id lookup over units. Field initializers also run in the deserialization constructor, so
        /// a received model starts with this empty and GetUnit fills it on first use.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, GameUnit> unitsHash = new Dictionary<int, GameUnit>();
        /// <summary>
        /// The level objects of a received model, as the save game writes them.
        /// </summary>
        [NonSerialized]
        private string levelObjectsXml;
        /// <summary>
        /// Parallel to levelObjects by index: entry i is the personal container of levelObjects[i]
        /// at send time, restored in AfterSynchronization.
        /// </summary>
        [NonSerialized]
        private List<ObjectContainer> levelObjectContainers;

        /// <summary>
        /// Set by AfterUpdate from its argument, and picks which of the two after-update hooks
        /// runs.
        /// </summary>
        protected bool firstUpdate = false;

        /// <summary>
        /// Used by BinaryFormatter when FromByteArray runs. The keys read here must match those
        /// GetObjectData writes. The public constructor's body does not run, so the player manager,
        /// action resolver and turn controller are not created here.
        /// </summary>
        protected GameModel(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
            units = SerializationHelper.DeserializeList<GameUnit>(info, "units");
            startOrderList = SerializationHelper.DeserializeList<GameUnit>(info, "startOrderList");
            layers = SerializationHelper.DeserializeDictionary<string, bool>(info, "layers");
            statsMessages = SerializationHelper.DeserializeDictionaryList<int, StatsMessage>(info, "statsMessages");
            // Kept as text and parsed only in AfterSynchronization, once a grid exists to attach
            // objects to.
            levelObjectsXml = info.GetString("levelObjects");
            levelObjectContainers = SerializationHelper.DeserializeList<ObjectContainer>(info, "levelObjectContainers");

        }

        /// <summary>
        /// The turn controller type is found by name at run time. A configured name "Foo" resolves
        /// to "&lt;TurnController's namespace&gt;.Foo". If Type.GetType finds no such type, it
        /// returns null and Activator.CreateInstance throws. If the type does not derive from
        /// TurnController, the "as" cast leaves turnController null.
        /// </summary>
        public GameModel()
        {
            playerManager = new PlayerManager();
            actionResolver = new ActionResolver();
            Type TCType = Type.GetType(typeof(TurnController).Namespace + "." + Configuration.TurnControllerType);
            turnController = Activator.CreateInstance(TCType) as TurnController;
            meta = new MetaObjectsContainer(this);
        }

        /// <summary>
        /// Called by BinaryFormatter from ToByteArray. Any exception thrown here reaches
        /// ToByteArray's catch, so that method returns null.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
            SerializationHelper.SerializeList(info, "units", units);
            SerializationHelper.SerializeList(info, "startOrderList", startOrderList);
            SerializationHelper.SerializeDictionary(info, "layers", layers);
            SerializationHelper.SerializeDictionaryList(info, "statsMessages", statsMessages);
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("model"));
            // The save-game writer fills a throwaway "model" root element. Only the first
            // "objects" element anywhere under it (XPath //objects) is kept, as raw XML under
            // "levelObjects".
            LevelStorage.Instance.SaveGameState(this, doc.DocumentElement);
            info.AddValue("levelObjects", doc.SelectSingleNode("//objects").OuterXml);
            // The save game leaves the containers out: they go beside it, in the same order.
            List<ObjectContainer> containers = new List<ObjectContainer>();
            // Each element is cast to LevelObject, so the containers line up one-to-one with
            // levelObjects in list order.
            foreach (LevelObject levelObject in levelObjects)
                containers.Add(levelObject.GetPersonalContainer());
            SerializationHelper.SerializeList(info, "levelObjectContainers", containers);
        }

        public List<GameUnit> StartOrderList{
            get
            {
                return startOrderList;
            }
            set
            {
                startOrderList = value;
            }
        }

        /// <summary>
        /// The first message for a player creates the list. Storing it back under pl.Id is what
        /// records that new list; for a player who already has one, the store is a no-op.
        /// </summary>
        public void AddStatMessage(Player pl, StatsMessage message)
        {
            List<StatsMessage> msgs;
            if(!statsMessages.TryGetValue(pl.Id, out msgs))
            {
                msgs = new List<StatsMessage>();
            }
            msgs.Add(message);
            statsMessages[pl.Id] = msgs;
        }

        public void ClearStatMessages()
        {
            statsMessages.Clear();
        }

        /// <summary>
        /// A player with no messages gets a fresh empty list that is not stored, so adding to it
        /// records nothing. For a known player, the stored list itself is returned, and changes to
        /// it change the model.
        /// </summary>
        public List<StatsMessage> GetStatMessages(Player pl)
        {
            List<StatsMessage> msgs;
            if (!statsMessages.TryGetValue(pl.Id, out msgs))
            {
                msgs = new List<StatsMessage>();
            }
            return msgs;
        }

        public MetaObjectsContainer Meta
        {
            get
            {
                return meta;
            }
        }

        public Dictionary<int, GameUnit> UnitsHash
        {
            get
            {
                return unitsHash;
            }
        }

        public bool FirstUpdate
        {
            get
            {
                return firstUpdate;
            }
        }

        public CombatState State
        {
            get
            {
                return combatState;
            }
            set
            {
                combatState = value;
            }
        }

        /// <summary>
        /// Returns Combat.Model rather than a field, so after LoadState swaps in a received model,
        /// this points at the new one.
        /// </summary>
        public static GameModel Instance
        {
            get
            {
                return Combat.Model;
            }
        }

        public bool TutorialMode
        {
            get
            {
                return tutorialMode;
            }
            set
            {
                tutorialMode = value;
            }
        }

        public GridModel Grid
        {
            get
            {
                return grid;
            }
            set
            {
                grid = value;
            }
        }

        /// <summary>
        /// Replacing the list clears unitsHash so the next GetUnit rebuilds it. Adding to the
        /// returned list directly, instead of through AddUnit, leaves an already built unitsHash
        /// without the new unit.
        /// </summary>
        public List<GameUnit> Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
                unitsHash.Clear();
            }
        }

        public ArrayList LevelObjects
        {
            get
            {
                return levelObjects;
            }
        }

        public string LevelName
        {
            get
            {
                return levelName;
            }
            set
            {
                levelName = value;
            }
        }

        public PlayerManager PlayerManagerInstance
        {
            get
            {
                return playerManager;
            }
        }

        public ActionResolver ActionResolverInstance
        {
            get
            {
                return actionResolver;
            }
        }

        public TurnController TurnControllerInstance
        {
            get
            {
                return turnController;
            }
        }

        public string StoryId
        {
            get
            {
                return storyId;
            }
            set
            {
                storyId = value;
            }
        }

        public int TeamXP
        {
            get
            {
                return teamXP;
            }
            set
            {
                teamXP = value;
                // Negative totals clamp to zero: setting -5 stores 0.
                if(teamXP < 0) teamXP = 0;
            }
        }

        public int NextXP
        {
            get
            {
                return nextXP;
            }
            set
            {
                nextXP = value;
            }
        }

        public int SP
        {
            get
            {
                return sp;
            }
            set
            {
                sp = value;
            }
        }

        public float StartZoom
        {
            get
            {
                return startZoom;
            }
            set
            {
                startZoom = value;
            }
        }

        public float StartHorRotation
        {
            get
            {
                return startHorRotation;
            }
            set
            {
                startHorRotation = value;
            }
        }

        public float StartVertRotation
        {
            get
            {
                return startVertRotation;
            }
            set
            {
                startVertRotation = value;
            }
        }

        public bool DefaultRotation
        {
            get
            {
                return defaultRotation;
            }
            set
            {
                defaultRotation = value;
            }
        }

        public bool CheatWin
        {
            get
            {
                return cheatWin;
            }
            set
            {
                cheatWin = value;
            }
        }

        public bool AbsoluteAccuracy
        {
            get
            {
                return absoluteAccuracy;
            }
            set
            {
                absoluteAccuracy = value;
            }
        }

        public Dictionary<string, bool> Layers
        {
            get
            {
                return layers;
            }
        }

        public bool InfiniteAmmo
        {
            get
            {
                return infiniteAmmo;
            }
            set
            {
                infiniteAmmo = value;
            }
        }

        public bool IsLayerActive(string layer)
        {
            bool res;
            if (!layers.TryGetValue(layer, out res)) return false;
            return res;
        }

        /// <summary>
        /// Rebuilds the whole id lookup from units. If two units share an id, the later one in the
        /// list wins.
        /// </summary>
        private void PrecacheUnits()
        {
            unitsHash.Clear();
            foreach (GameUnit un in units)
            {
                unitsHash[un.Id] = un;
            }
        }

        public ArrayList GetUnitsByPlayer(Player pl)
        {
            ArrayList res = new ArrayList();

            foreach (GameUnit un in units)
            {
                if (un.OwnerId == pl.Id)
                {
                    res.Add(un);
                }
            }

            return res;
        }

        public ArrayList GetAliveUnitsByPlayer(Player pl)
        {
            return GetAliveUnitsByPlayer(pl, null);
        }

        /// <summary>
        /// A null controller means no filter. With a value, only living units of the player whose
        /// Controller equals it are returned.
        /// </summary>
        public ArrayList GetAliveUnitsByPlayer(Player pl, UnitControllerType? controller)
        {
            ArrayList res = new ArrayList();

            foreach (GameUnit un in units)
            {
                if (un.IsDead() == false && un.OwnerId == pl.Id)
                {
                    if(controller != null)
                    {
                        if(un.Controller != (UnitControllerType) controller || controller == null)continue;
                    }
                    res.Add(un);
                }
            }

            return res;
        }

        public ArrayList GetUnitsForFaction(UnitFaction faction)
        {
            ArrayList res = new ArrayList();

            foreach (GameUnit un in units)
            {
                if (un.Faction == faction)
                {
                    res.Add(un);
                }
            }

            return res;
        }

        public ArrayList GetAliveUnitsForFaction(UnitFaction faction)
        {
            ArrayList res = new ArrayList();

            foreach (GameUnit un in units)
            {
                if (un.IsDead() == false && un.Faction == faction)
                {
                    res.Add(un);
                }
            }

            return res;
        }

        public ArrayList GetAliveUnits()
        {
            ArrayList res = new ArrayList();

            foreach (GameUnit un in units)
            {
                if (un.IsDead() == false)
                {
                    res.Add(un);
                }
            }

            return res;
        }

        /// <summary>
        /// The lookup is rebuilt only when it is empty and units is not. An id absent from the
        /// lookup yields null, never an exception.
        /// </summary>
        public GameUnit GetUnit(int id)
        {
            if (unitsHash.Count == 0 && units.Count > 0)
            {
                PrecacheUnits();
            }
            GameUnit retval;
            if (!unitsHash.TryGetValue(id, out retval)) return null;
            else return retval;
        }

        /// <summary>
        /// Linear scan; returns the first unit in list order with that exact name, or null.
        /// FindUnits below returns all of them.
        /// </summary>
        public GameUnit FindUnit(string name)
        {
            foreach (GameUnit un in units)
            {
                if (un.Name == name)
                {
                    return un;
                }
            }

            return null;
        }

        public ArrayList FindUnits(string name)
        {
            ArrayList res = new ArrayList();
            foreach (GameUnit un in units)
            {
                if (un.Name == name)
                {
                    res.Add(un);
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the two players from Combat.PlayerManager, not from this model's playerManager.
        /// Any argument other than Players[0], including a player not in the list, gets Players[0]
        /// back; Players[0] gets Players[1].
        /// </summary>
        public Player GetOppositePlayer(Player pl)
        {
            Player a = Combat.PlayerManager.Players[0];
            Player b = Combat.PlayerManager.Players[1];
            if (a == pl)
            {
                return b;
            }
            else
            {
                return a;
            }
        }

        /// <summary>
        /// Maps an old tile id to its id in an m-by-n grid, numbered row by row. A tile at IPos 2,
        /// JPos 3 resized to m=4, n=5 becomes 5*2+3 = 13. A tile at IPos 4 with m=4 falls outside,
        /// so the method returns false with newId -1. An old id of -1 (no tile) stays -1 and counts
        /// as kept. It reads the current grid, so it must run before the grid is re-initialised.
        /// </summary>
        private bool UpdateTileId(int m, int n, int oldId, out int newId)
        {
            newId = -1;
            if (oldId == -1)
            {
                return true;
            }

            GameTileModel t = Grid.GetTile(oldId) as GameTileModel;

            if (t.IPos < m && t.JPos < n)
            {
                newId = n * t.IPos + t.JPos;
                return true;
            }

            return false;

        }

        /// <summary>
        /// Order matters: units and level objects are remapped while the old grid still answers
        /// GetTile. Then the grid is re-initialised with the type of its tile 0, and each new tile
        /// copies values from the old tile at the same position. Loops run over copies because
        /// units and levelObjects are edited inside them.
        /// </summary>
        public void ResizeGrid(int m, int n)
        {
            ArrayList tmpUnits = new ArrayList(units);
            foreach (GameUnit u in tmpUnits)
            {
                int newId;
                if (UpdateTileId(m, n, u.SafeTileId, out newId))
                {
                    // Living units are moved with SetTileId; dead units only have their old tile
                    // id updated.
                    if (!u.IsDead())
                    {
                        u.SetTileId(newId);
                    }
                    else
                    {
                        u.SetOldTileId(newId);
                    }
                }
                else
                {
                    // A unit left outside the new bounds is dropped from both units and the id
                    // lookup, keeping the two in step.
                    units.Remove(u);
                    unitsHash.Remove(u.Id);
                }
            }

            ArrayList lobjects = new ArrayList(levelObjects);
            foreach (LevelObject lo in lobjects)
            {
                int newId;
                if (UpdateTileId(m, n, lo.TileId, out newId))
                {
                    lo.TileId = newId;
                }
                else
                {
                    levelObjects.Remove(lo);
                    continue;
                }
                // The linked tile is remapped without checking the result; a linked tile outside
                // the new bounds becomes -1.
                UpdateTileId(m, n, lo.LinkedTileId, out newId);
                lo.LinkedTileId = newId;
            }


            // A snapshot of the old tiles taken before Init, so their values can still be copied
            // afterwards. New tiles with no old counterpart keep whatever Init gave them.
            ArrayList t = new ArrayList(grid.Tiles);
            grid.Init(m, n, grid.GetTile(0).GetType());

            foreach (GameTileModel newTile in grid.Tiles)
            {
                foreach (GameTileModel oldTile in t)
                {
                    if (oldTile.IPos == newTile.IPos && oldTile.JPos == newTile.JPos)
                    {
                        newTile.CopyValuesFrom(oldTile);
                    }
                }
            }




        }

        /// <summary>
        /// Rejects a duplicate id with an error log and leaves the model unchanged. Calling GetUnit
        /// first also builds the lookup, so the entry added here sits in a complete cache. The
        /// unit's Init runs only after it is in both collections.
        /// </summary>
        public void AddUnit(GameUnit unit)
        {
            if (GetUnit(unit.Id) != null)
            {
                Logging.Log(LogLevel.ERROR, "Model already has unit with this id: " + unit.Id);
                return;
            }
            Units.Add(unit);
            unitsHash[unit.Id] = unit;
            unit.Init();
        }

        /// <summary>
        /// Collects units on non-empty tiles in range that are enemies of the given unit. There is
        /// no IsDead check, so it returns whatever units the tiles hold.
        /// </summary>
        public ArrayList FindEnemiesInRange(GameUnit unit, int range)
        {
            TileModel[] checkTiles = Grid.FindTilesInRange(unit.SafeTile, range);
            ArrayList res = new ArrayList();

            foreach (GameTileModel tile in checkTiles)
            {
                if (!tile.IsEmpty() && tile.Unit.IsEnemy(unit))
                {
                    res.Add(tile.Unit);
                }
            }

            return res;
        }


        /// <summary>
        /// Same scan as FindEnemiesInRange with the enemy test inverted; any non-enemy unit counts
        /// as a friend.
        /// </summary>
        public ArrayList FindFriendsInRange(GameUnit unit, int range)
        {
            TileModel[] checkTiles = Grid.FindTilesInRange(unit.SafeTile, range);
            ArrayList res = new ArrayList();

            foreach (GameTileModel tile in checkTiles)
            {
                if (!tile.IsEmpty() && !tile.Unit.IsEnemy(unit))
                {
                    res.Add(tile.Unit);
                }
            }

            return res;
        }

        /// <summary>
        /// Looks exactly one step away. Off-grid, empty or friendly targets all give null.
        /// </summary>
        public GameUnit FindEnemyInDirection(GameUnit unit, UnitDirections dir)
        {
            GameTileModel tile = unit.SafeTile;

            int i = tile.IPos;
            int j = tile.JPos;

            StepInDirection(dir, ref i, ref j);

            GameTileModel target = GetTile(i, j);

            if (target == null)
            {
                return null;
            }

            if (!target.IsEmpty() && target.Unit.IsEnemy(unit))
            {
                return target.Unit;
            }

            return null;
        }

        private void StepInDirection(UnitDirections dir, ref int i, ref int j)
        {
            StepInDirection(GameUnit.DirToDir8(dir), ref i, ref j);
        }

        /// <summary>
        /// i is the row and j the column: North and South change i, East and West change j, and
        /// diagonals change both. Any other value, such as None, leaves i and j unchanged.
        /// </summary>
        private void StepInDirection(UnitDirections8 dir, ref int i, ref int j)
        {
            switch (dir)
            {
                case UnitDirections8.West:
                    j--;
                    break;

                case UnitDirections8.East:
                    j++;
                    break;

                case UnitDirections8.North:
                    i--;
                    break;

                case UnitDirections8.South:
                    i++;
                    break;

                case UnitDirections8.SE:
                    i++;
                    j++;
                    break;

                case UnitDirections8.NE:
                    i--;
                    j++;
                    break;

                case UnitDirections8.NW:
                    i--;
                    j--;
                    break;

                case UnitDirections8.SW:
                    i++;
                    j--;
                    break;
            }
        }

        public GameTileModel GetTileInDirection(GameUnit unit, UnitDirections dir)
        {
            return GetTileInDirection(unit, dir, 1);
        }

        public GameTileModel GetTileInDirection(GameUnit unit, UnitDirections8 dir)
        {
            return GetTileInDirection(unit, dir, 1);
        }

        public GameTileModel GetTileInDirection(GameUnit unit, UnitDirections dir, int range)
        {
            return GetTileInDirection(unit, GameUnit.DirToDir8(dir), range);
        }

        /// <summary>
        /// Walks up to range steps and stops at the first step that leaves the grid, returning the
        /// farthest tile reached. With range 3 and only one tile before the edge, that one tile is
        /// returned. If no step lands on a tile, or range is 0, the result is null. Only None
        /// returns the unit's own tile.
        /// </summary>
        public GameTileModel GetTileInDirection(GameUnit unit, UnitDirections8 dir, int range)
        {
            GameTileModel tile = unit.SafeTile;

            if (dir == UnitDirections8.None)
            {
                return tile;
            }

            int i = tile.IPos;
            int j = tile.JPos;

            int rangemod = 0;

            GameTileModel res = GetTile(i, j);
            while (rangemod < range)
            {
                StepInDirection(dir, ref i, ref j);

                GameTileModel target = GetTile(i, j);

                if (target == null)
                {
                    break;
                }
                else
                {
                    res = target;
                }

                rangemod++;
            }

            if (res == tile)
            {
                return null;
            }

            return res;
        }

        /// <summary>
        /// Returns the first object in levelObjects on that tile whose type is T or derives from
        /// it, or null.
        /// </summary>
        public T GetLevelObject<T>(GameTileModel tile) where T : LevelObject
        {
            return GetLevelObject<T>(tile.Id);
        }

        public T GetLevelObject<T>(int tileId) where T : LevelObject
        {
            foreach (LevelObject lobj in levelObjects)
            {
                if (lobj.TileId == tileId && lobj is T)
                {
                    return lobj as T;
                }
            }

            return null;
        }

        public LevelObject GetLevelObject(int tileId, string id)
        {
            foreach (LevelObject lobj in levelObjects)
            {
                if (lobj.TileId == tileId && lobj.Id == id)
                {
                    return lobj;
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts a copy of the level objects by LevelObject.PriorityComparer. It keeps the active
        /// ones usable either without a direction or in dir. tileId is not a filter: an object on
        /// that tile is preferred, otherwise the highest-priority usable object is returned. Null
        /// when none is usable.
        /// </summary>
        public LevelObject GetUsableLevelObject(GameUnit unit, UnitDirections dir, int tileId)
        {
            object[] loArr = levelObjects.ToArray();
            Array.Sort(loArr, new LevelObject.PriorityComparer());
            List<LevelObject> loList = new List<LevelObject>();
            foreach (LevelObject lo in loArr)
            {
                    if (lo.Active == true && (lo.CanBeUsed(unit, UnitDirections.None) || lo.CanBeUsed(unit, dir)))
                    {
                        loList.Add(lo);
                    }
            }
            if (loList.Count == 0) return null;

            foreach (LevelObject lo in loList)
            {
                if (lo.TileId == tileId) return lo;
            }

            return loList[0];
        }

        /// <summary>
        /// Tries the first five UnitDirections values for every active object and adds the tile in
        /// each usable direction. Tiles can repeat when several objects share a direction, and an
        /// off-grid direction adds null.
        /// </summary>
        public ArrayList GetUsableLevelObjectTiles(GameUnit unit)
        {
            ArrayList res = new ArrayList();
            foreach (LevelObject lobj in levelObjects)
            {
                for (int i = 0; i < 5; i++)
                {
                    UnitDirections dir = (UnitDirections)i;
                    if (lobj.Active == true && lobj.CanBeUsed(unit, dir))
                    {
                        res.Add(GetTileInDirection(unit, dir));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Scans the same five direction values as GetUsableLevelObjectTiles, skipping off-grid
        /// directions, and keeps tiles that hold an exchangeable friend.
        /// </summary>
        public ArrayList GetExchangeUnitTiles(GameUnit unit)
        {
            ArrayList res = new ArrayList();

            GameTileModel tile = unit.SafeTile;

            for (int i = 0; i < 5; i++)
            {
                UnitDirections dir = (UnitDirections)i;

                GameTileModel check_tile = GameModel.Instance.GetTileInDirection(unit, dir);

                if (check_tile != null && HasFriendToExchange(tile, check_tile))
                {
                    res.Add(check_tile);
                }

            }

            return res;
        }

        /// <summary>
        /// True when the tile holds another living unit of the side of the unit on unitTile, and
        /// that unit can reach it.
        /// </summary>
        public bool HasFriendToExchange(GameTileModel unitTile, GameTileModel tile)
        {
            // The tile != unitTile test drops the unit's own tile, which GetTileInDirection can
            // return.
            GameUnit friend = tile.Unit;
            return friend != null && tile != unitTile && !friend.IsDead() && !friend.IsEnemy(unitTile.Unit)
                && unitTile.IsAccessible(tile);
        }

        /// <summary>
        /// Any object on the tile counts, whether it is active or not.
        /// </summary>
        public bool TileHasLevelObject(GameTileModel tile)
        {
            foreach (LevelObject lo in levelObjects)
            {
                if (lo.TileId == tile.Id)
                {
                    return true;
                }
            }
            return false;
        }

        public GameTileModel GetTile(int i, int j)
        {
            return Grid.GetTile(i, j) as GameTileModel;
        }

        public GameTileModel GetTile(int id)
        {
            return Grid.GetTile(id) as GameTileModel;
        }

        public ArrayList GetTilesInRange(GameTileModel tile, int range)
        {
            return new ArrayList(Grid.FindTilesInRange(tile, range));
        }

        /// <summary>
        /// Scans every tile of the grid; the distance bound is inclusive.
        /// </summary>
        public ArrayList GetTilesInRealRange(GameTileModel tile, double range)
        {
            ArrayList tileList = new ArrayList();

            foreach (GameTileModel t in Grid.Tiles)
            {
                if (t.GetRealDistance(tile) <= range)
                {
                    tileList.Add(t);
                }
            }

            return tileList;
        }

        /// <summary>
        /// Like GetTilesInRealRange, but uses GetBoxDistance with an integer bound.
        /// </summary>
        public ArrayList GetTilesInBoxRange(GameTileModel tile, int range)
        {
            ArrayList tileList = new ArrayList();

            foreach (GameTileModel t in Grid.Tiles)
            {
                if (t.GetBoxDistance(tile) <= range)
                {
                    tileList.Add(t);
                }
            }

            return tileList;
        }

        /// <summary>
        /// Always false in this model.
        /// </summary>
        public bool FreeSelectionMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Refused on a MasterClient slave, since only the master may advance the model. The steps
        /// run in order: the hook, the game-over check, the ModelUpdated message, then Send.
        /// Running CheckGameOver before the message and send means listeners and peers already see
        /// a Finished state.
        /// </summary>
        public void AfterUpdate(bool firstUpdate)
        {
            if (Combat.CombatType == CombatTypes.MasterClient && !Combat.Master)
            {
                Logging.Log(LogLevel.ERROR, "Called GameModel:AfterUpdate in Multiplayer slave mode!");
                return;
            }
            this.firstUpdate = firstUpdate;

            if (!firstUpdate)
            {
                AfterUpdateActions();
            }
            else
            {
                AfterInitActions();
            }

            CheckGameOver();
            SendModelAfterUpdateMessages();
            Send();
        }

        public virtual void BeforeAction()
        {
        }

        public virtual void AfterAction()
        {
        }

        /// <summary>
        /// In Multiplayer every node sends; otherwise only the master does. The model itself is the
        /// payload on the NetworkMessages queue.
        /// </summary>
        public void Send()
        {
            if (Combat.CombatType == CombatTypes.Multiplayer || Combat.Master)
            {
                MessageBroker.Instance.SendMessage(SystemQueues.NetworkMessages, this, NetworkMessages.SendSyncModel, this);
            }
        }

        /// <summary>
        /// Any serialization failure is logged and turned into a null return, so callers must check
        /// for null.
        /// </summary>
        public byte[] ToByteArray()
        {
            BinaryFormatter bf;
            MemoryStream ms;
            try
            {
                bf = new BinaryFormatter();
                ms = new MemoryStream();
                bf.Serialize(ms, this);
                byte[] arr = ms.ToArray();
                ms.Close();
                Logging.Log(LogLevel.DEBUG, "Model serialized. Size: " + arr.Length);
                return arr;
            }
            catch (Exception ex)
            {
                Debug.LogError("Model serialization error: " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Unlike ToByteArray, this lets deserialization exceptions propagate. The binder is set
        /// before Deserialize so that it decides the types the stream is read into. A stream that
        /// does not hold a GameModel yields null.
        /// </summary>
        public static GameModel FromByteArray(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            ms.Position = 0;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new NetworkTypesBinder();
            GameModel m = bf.Deserialize(ms) as GameModel;
            ms.Close();
            return m;
        }

        /// <summary>
        /// Only non-master nodes outside Single mode accept a received model. The model is
        /// installed as Combat.Model before AfterSynchronization, so Instance already points at it
        /// while it rebuilds. It does not run CheckGameOver or Send.
        /// </summary>
        public static void LoadState(GameModel model)
        {
            if (Combat.CombatType == CombatTypes.Single || Combat.Master)
            {
                Logging.Log(LogLevel.DEBUG, "Called model LoadState in Master or Single mode !");
                return;
            }
            Combat.Model = model;
            Combat.Model.AfterSynchronization();
            Combat.Model.SendModelAfterUpdateMessages();
        }

        private void SendModelAfterUpdateMessages()
        {
            Hashtable aiState = new Hashtable();
            // The payload is always a new, empty Hashtable.
            MessageBroker.Instance.SendMessage(SystemQueues.CombatMessages, this, CombatMessages.ModelUpdated, aiState);
        }

        /// <summary>
        /// Runs instead of AfterUpdateActions when AfterUpdate is passed true.
        /// </summary>
        protected virtual void AfterInitActions()
        {
        }
        protected virtual void AfterUpdateActions()
        {
        }
        /// <summary>
        /// The grid is not sent: it is rebuilt from the level this node has loaded
        /// (LevelStorage.LoadData), the living units are posed on their tiles, and the level
        /// objects are rebuilt from the state the model carries, as a saved game's are, with their
        /// containers.
        /// </summary>
        protected virtual void AfterSynchronization()
        {
            LevelStorage.Instance.DeserializeGrid(this);
            // Units are posed only after the grid exists, since their tiles come from it. Dead
            // units are not placed on any tile.
            foreach (GameUnit unit in GetAliveUnits())
            {
                GetTile(unit.SafeTileId).PoseUnit(unit);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(levelObjectsXml);
            LevelStorage.Instance.LoadLevelObjects(this, false, doc.DocumentElement);
            // Container i goes to levelObjects[i], so this relies on levelObjects holding the
            // rebuilt objects in the order GetObjectData listed them. Fewer objects than
            // containers makes the index run out of range.
            for (int i = 0; i < levelObjectContainers.Count; i++)
                ((LevelObject)levelObjects[i]).LoadPersonalContainer(levelObjectContainers[i]);
        }
        /// <summary>
        /// The win cheat ends the combat with the local side as the winner, or on a node with no
        /// player of its own (a MasterClient master) the side of the cheat's sender.
        /// </summary>
        protected virtual void CheckGameOver()
        {
            if (cheatWin)
            {
                State = CombatState.Finished;
                // On a node with a player of its own, that player wins; otherwise the sender of
                // the current action wins. The return skips the turn controller's dead-players
                // check.
                Player me = playerManager.GetMyPlayer() ?? actionResolver.CurrentAction.Sender;
                playerManager.SetPlayerWon(me);
                playerManager.SetPlayerLost(GetOppositePlayer(me));
                return;
            }
            // Without the cheat, deciding the end of combat is left entirely to the turn
            // controller.
            TurnControllerInstance.CheckGameOverByPlayersDeadState();
        }
        /// <summary>
        /// The base model returns -1; this method is virtual so subclasses can return their own
        /// value.
        /// </summary>
        public virtual int GetNetworkClientId()
        {
            return -1;
        }

        public virtual void BeforeStart()
        {
        }
    }
}
