/*
 * Holds a combat unit's state: identity, owner and faction, health, action points, initiative
 * scheduling, tile position, facing, and an item container it owns. Much of it reads shared
 * singletons: Combat supplies the player manager, turn controller and random source, GameModel
 * resolves tile ids, and UnitsStorage holds per-class templates for prefabs and movement speed. AP
 * can only be lowered through its setters, and each drop is queued to the turn controller. A unit
 * is dead at life zero or below, and ProcessDeath then puts a dead body holding a copy of its
 * items on its tile. GetAttributes and SetAttributes carry the unit as strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Networking;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
	public class GameUnit: IContainerHolder, ISerializable, IUnit, IEditorObjectAttributes
	{
		/// <summary>
		/// -1 marks an unset value here and in playerId and tileId; a tileId of -1 means the unit
		/// stands on no tile, as IsFree checks.
		/// </summary>
		protected int id = -1;
		protected string name = "";
		protected int playerId = -1;
		protected int life = 0;
		protected int ap = 0;
		protected int nextInitiativeTurn = 0;
		protected int tileId = -1;
		/// <summary>
		/// The last tile id other than -1, so a dead or removed unit can still be traced to where
		/// it stood.
		/// </summary>
		protected int oldTileId = -1;
		protected int direction = 0;
		protected double angle = 0;
		protected bool skipped = false;
		protected bool active = true;
		protected string unitClass = "";
		protected UnitControllerType controller = UnitControllerType.None;
		protected UnitFaction faction = UnitFaction.None;
		protected int minHealth = 0;
		protected ObjectContainer container = null;
		protected string restrictedTileLabel = "";
		protected string lastChoosenTaskName = "";
		protected bool attackable = true;

		/// <summary>
		/// Not serialized, so it is null after a binary round trip until it is set again.
		/// </summary>
		[NonSerialized]
		protected List<string> prefabs = null;
		
		protected string idleAnimation = "";
		protected string prefab = "";
		protected float movementSpeed = -1;
	
		 #region ==================================================== SERIALIZATION ==========================================================
		
		/// <summary>
		/// Leaves container null; only the class-name constructor creates one.
		/// </summary>
		public GameUnit()
		{
		}

		protected GameUnit(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
		}
		
		public GameUnit(string unitClass)
		{
			// Assign(this) ties the new container to this unit; CloneContainer and LoadContainer
			// do the same for their copies.
			container = new ObjectContainer();
			container.Assign(this);
			this.unitClass = unitClass;
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
		}
		#endregion ==================================================== SERIALIZATION ==========================================================		
		
        public virtual int MaxAP
        {
            get
            {
                return 10;
            }
        }

        public virtual int MaxHealth
        {
            get
            {
				return 80;
            }
        }

        public virtual int Initiative
        {
            get
            {
                return 2;
            }
        }		
		
		/// <summary>
		/// A dead unit reports oldTileId, so its last position can still be found after it leaves
		/// the tile.
		/// </summary>
		public int SafeTileId
		{
			get
			{
				if(IsDead())
					return oldTileId;
				
				return tileId;
			}
		}
		
		/// <summary>
		/// Null when SafeTileId is -1; otherwise the tile that GameModel.Instance holds for that
		/// id.
		/// </summary>
		public GameTileModel SafeTile
		{
			get
			{
				int tid = SafeTileId;
				
				if(tid == -1)
					return null;
				
				return GameModel.Instance.GetTile(tid);
			}
		}
		
		public string Name 
		{
			get
			{
				return this.name;
			}
			
			set
			{
				this.name = value;
			}
		}

		public int Life 
		{
			get
			{
				return this.life;
			}
			
			set
			{
				this.life = value;
			}
		}		

		public int Id 
		{
			get
			{
				return this.id;
			}
			
			set
			{
				this.id = value;
			}
		}

		public int NextInitiativeTurn
		{
			get
			{
				return nextInitiativeTurn;
			}
			set
			{
				nextInitiativeTurn = value;
			}
		}

		public bool Skipped
		{
			get
			{
				return skipped;	
			}
		}
	
		public UnitFaction Faction
		{
			get
			{
				return this.faction;	
			}
			set
			{
				this.faction = value;
			}
		}
		
		public UnitControllerType Controller
		{
			get
			{
				return this.controller;	
			}
			set
			{
				this.controller = value;
				// A unit with no controller is marked skipped, and assigning any other controller
				// clears the mark.
				if (value == UnitControllerType.None)
					skipped = true;
				else
					skipped = false;
			}
		}

        public int AP
        {
            get
            {
                // Capped by the owning player's AP: with ap 10 and player AP 6 this returns 6. The
                // owner must be found by the player manager for this read to work.
                return Math.Min(ap, OwnerPlayer.AP); 
            }
            set
            {
				// Setting can only lower AP; see APSetter. This setter passes removePlayerAP as
				// true to the queued removal, and PersonalAP passes false.
				APSetter(value, true);
            }
        }
		
        public int PersonalAP
        {
            get
            {
                return AP; 
            }
            set
            {
				APSetter(value, false);
            }
        }
		
		public Player OwnerPlayer
		{
			get
			{
				// Looked up by id on every read, so a change to OwnerId takes effect at once.
				return Combat.PlayerManager.GetPlayerById(playerId);
			}
		}
		
		public int OwnerId
		{
			get
			{
				return playerId;
			}
			set
			{
				playerId = value;
			}
		}
		
		public string IdleAnimation
		{
			get
			{
				return this.idleAnimation;
			}
			set
			{
				this.idleAnimation = value;
			}
		}
		
		public string Prefab
		{
			get
			{
				return prefab;
			}
		}
		
		public float MovementSpeed
		{
			get
			{
				return UnitsStorage.Instance.GetUnitInstance(this.Class).movementSpeed;
			}
			set
			{
				movementSpeed = value;
			}
		}

		public bool Attackable
		{
			get
			{
				return attackable;
			}
			set
			{
				attackable = value;
			}
		}		

		public string LastChoosenTaskName
		{
			get
			{
				return lastChoosenTaskName;
			}
			
			set
			{
				lastChoosenTaskName = value;
			}
		}

        public List<string> Prefabs
        {
            get
            {
                return this.prefabs;
            }

			set
			{
				this.prefabs = value;
			}
        }
		
		public ObjectContainer Container
		{
			get
			{
				return container;
			}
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
				// The angle is recomputed from the direction. Setting Angle afterwards overrides
				// it but leaves the direction as it is.
				angle = GameTileModel.GetDirectionAngle(value);
			}
		}
		
		public double Angle
		{
			get
			{
				return angle; 
			}
			
			set
			{
				angle = value;
			}
		}
		
		public string Class
		{
			get
			{
				return unitClass;
			}
		}
		
		public string RestrictedTileLabel
		{
			get
			{
				return restrictedTileLabel;
			}
			set
			{
				restrictedTileLabel = value;
			}
		}
		
		public bool Active
		{
			get
			{
				return active;
			}
			
			set
			{
				active = value;
			}
		}
		
		public void CalculateNewUnitInitiativeTurn()
		{
			InitiativeTurnController itc = Combat.TurnController as InitiativeTurnController;
			// Schedules from the controller's current count: a count of 12 with Initiative 2 gives
			// 14. The turn controller must be an InitiativeTurnController here.
			nextInitiativeTurn = itc.InitiativeTurnsCount + Initiative;
		}

		public void CalculateNextInitiativeTurn(bool first)
		{
			if(InitiativeTurnController.DebugMode)
	            Logging.Log(LogLevel.Bug, "Calculating next initiative turn for unit: " + Dump() + " current nit: " + nextInitiativeTurn);
			
			// Advances by one Initiative step. On the first call, a random offset from
			// Combat.Random.Next(Initiative) is added: with Initiative 2, turn 5 becomes 7 plus
			// that offset.
			nextInitiativeTurn = CalculateNextInitiativeTurnInternal(nextInitiativeTurn);
            if (first)
                nextInitiativeTurn += Combat.Random.Next(Initiative);

			if(InitiativeTurnController.DebugMode)
	            Logging.Log(LogLevel.Bug, "Calculated nit: " + nextInitiativeTurn);
		}
		
	    public int CalculateNextInitiativeTurnInternal(int currentTurn)
		{
			return currentTurn + Initiative;	
		}

		public void ModifyNextInitiativeTurn(int mod)
		{
			InitiativeTurnController itc = Combat.TurnController as InitiativeTurnController;
			// The change goes through the controller instead of being written to
			// nextInitiativeTurn here.
			itc.UnitNextTurnChanged(this, mod);
		}
		
		public void SetTileId(int tileId)
		{
			// -1 clears the current tile but leaves oldTileId, which SafeTileId falls back to.
			if(tileId != -1)
				oldTileId = tileId;
			this.tileId = tileId;
		}

		public void SetOldTileId(int tileId)
		{
			oldTileId = tileId;
		}

		public bool IsEnemy(GameUnit unit)
		{
			return this.faction != unit.faction;	
		}

		public PlayerRelation GetUnitRelation()
		{
			return OwnerPlayer.GetRelation();
		}	
	    #region Direction
		public static UnitDirections RandomDirection
		{
	        get
	        {
	            return (UnitDirections)Combat.Random.Next(0, 4);
	        }
		}
		
		public static UnitDirections Dir8ToDir(UnitDirections8 dir8)
		{
			int i = (int) dir8;
			// Values below SW are cast straight across, so the leading entries of UnitDirections8
			// must share their numbers with UnitDirections. Each diagonal folds onto one axis, for
			// example SW to South and NE to North. Anything else gives None.
			if(i < (int)UnitDirections8.SW) return (UnitDirections)i;
			if(i == (int)UnitDirections8.SW) return UnitDirections.South;
			if(i == (int)UnitDirections8.SE) return UnitDirections.East;
			if(i == (int)UnitDirections8.NE) return UnitDirections.North;
			if(i == (int)UnitDirections8.NW) return UnitDirections.West;
			return UnitDirections.None;
		}
		
		public static UnitDirections8 DirToDir8(UnitDirections dir)
		{
			// A plain cast, the inverse of the first branch of Dir8ToDir.
			return (UnitDirections8) dir; 
		}
		
		#endregion		
        #region Life
		public void SetMinHealth(int minHealth)
		{
			this.minHealth = minHealth;
		}

        public float GetLifeAmount()
        {
            return this.GetLifeAmount(this.life);
        }
        
        public float GetLifeAmount(int customLife)
        {
            // Convert.ToSingle forces float division: life 40 with MaxHealth 80 gives 0.5 instead
            // of 0.
            return customLife / Convert.ToSingle(this.MaxHealth);
        }
		#endregion		
        #region AP
        public float GetAPAmount()
        {
            // Uses AP, the value capped by the player, not the raw ap field.
            return this.AP / Convert.ToSingle(this.MaxAP);
        }
		#endregion
		 
		public bool IsWounded()
		{
			// Compares raw life, so a dead unit also counts as wounded.
			return life < MaxHealth;
		}

        // Handles removing the unit from tiles when the unit dies, leaving its dead body there
        // Returns true if the unit was killed
		public virtual bool ProcessDeath(List<IResultEvent> resultEvents)
		{
			// A dead unit that is on no tile gets no body. It still passes the turn if it holds
			// it, and still returns true.
			if(IsDead())
			{
	            GameTileModel tile = this.SafeTile;
	            if (tile != null)
				{
					tile.RemoveUnit(this);
					// The body stays on the tile, a container of the unit's items.
					DeadBodyObject body = (DeadBodyObject)LevelObjectsStorage.Instance.Create(LevelObject.DeadBody);
					body.UnitClass = Class;
					body.UnitPrefab = prefab;
					body.Pose(tile);
					body.LoadPersonalContainer(container.Clone());
					Combat.Model.LevelObjects.Add(body);
					resultEvents.Add(new UnitBecomesContainerEvent(this, tile));
				}
				
				// If the dying unit holds the turn, the turn is handed on through the controller's
				// queue.
				if(this == Combat.TurnController.GetCurrentUnit())
				{
					Combat.TurnController.PlayerGivesTurnQueued(true);
				}
				return true;
			}
			return false;
		}

		public bool CanGo()
		{
			return Combat.TurnController.UnitCanGo(this);
		}
		
		public UnitDirections GetDirection(GameTileModel tile)
		{
			GameTileModel curTile = SafeTile;
			// Falls back to the current facing when the tile comparison gives None. SafeTile must
			// not be null, so the unit needs a current or last tile.
			UnitDirections dir = curTile.GetDirection(tile);
			
			if(dir != UnitDirections.None)
				return dir;
			
			return Direction;

		}
		
		public UnitDirections8 GetDirection8(GameTileModel tile)
		{
			GameTileModel curTile = SafeTile;
			UnitDirections8 dir = curTile.GetDirection8(tile);
			
			if(dir != UnitDirections8.None)
				return dir;
			
			return DirToDir8(Direction);
		}

		public UnitFaction GetEnemyFaction()
		{
			// Only the two named factions have an opposite; any other faction returns None.
			if(faction == UnitFaction.Faction1)
				return UnitFaction.Faction2;
			else if(faction == UnitFaction.Faction2)
				return UnitFaction.Faction1;
			return UnitFaction.None;
		}
		
		public ObjectContainer CloneContainer()
		{
			// The copy is tied to this unit again.
			ObjectContainer cnt = container.Clone();
			cnt.Assign(this);
		
			return cnt;
		}
		
		public void LoadContainer(ObjectContainer cont)
		{
			// Stores a clone of cont, not cont itself, and ties it to this unit.
			container = cont.Clone();	
			container.Assign(this);
		}
		
		public string Dump()
		{
			return String.Format("Id: {0}; Class: {1}; Name: {2}; Tile: {3}; IsDead: {4}; Life: {5}; SafeTileId: {6}", 
				this.Id,
				this.Class,
				this.Name,
				tileId,
				IsDead(),
				this.life,
                this.SafeTileId);
		}
		
		public void RandomizePrefab()
		{
			// A prefab that is already chosen is kept. Otherwise one is drawn with Combat.Random
			// from the class template in UnitsStorage, whose Prefabs list must not be empty.
			if(prefab != "")
				return;
			
			List<string> prefabs = UnitsStorage.Instance.GetUnitInstance(Class).Prefabs;
			prefab = prefabs[Combat.Random.Next(prefabs.Count)]; 
		}

		public bool IsDead()
        {
			// Zero counts as dead, so with minHealth 0 any hit that brings life to 0 kills the
			// unit.
			return life <= 0; 
		}
		
		public bool IsFree()
		{
			return tileId == -1;
		}
		
		public void KillUnit()
		{
			life = 0;
		}

		public void SetAP(int ap)
		{
			this.ap = ap;
		}
		
		/// <summary>
		/// Writes MaxAP straight into ap, bypassing APSetter's no-increase rule and the queued
		/// removal, then runs the OnAPReset hook.
		/// </summary>
		public void ResetAP(bool nextTurn)
		{
			ap = MaxAP;
			OnAPReset(nextTurn);
		}

		public Weapon GetCurrentWeapon()
		{
			// Returns the first item in container order that is a Weapon without GrenadeDamage, or
			// null if there is none.
			foreach(UnitItem unitItem in container.Objects)
			{
				Weapon weapon = unitItem as Weapon;
				if(weapon != null && ! weapon.GrenadeDamage)
					return weapon;
			}
			return null;
		}

		public virtual void Init()
		{
			life = MaxHealth;
		}

		public virtual void OnAPReset(bool nextTurn)
		{
		}

		public virtual void OnTurnStarted()
		{
		}
		
		#region ========================================= ACTIONS ==========================================================

		public virtual int Hit(int hp, GameUnit attacker, List<IResultEvent> resultEvents)
		{
			int damage = hp;
			// Life drops by the full hp and is then raised back to minHealth if needed: life 30,
			// minHealth 1 and hp 50 leave life at 1. The return value is hp as given, not the
			// change in life.
			life -= damage;
			
			if(life < minHealth)
				life = minHealth;	
			
			return damage;
		}
		
		public virtual int Heal(int hp, GameUnit healer, List<IResultEvent> resultEvents)
		{
			int delta = 0;
			
			// A dead unit gains nothing. Otherwise healing stops at MaxHealth: life 70, MaxHealth
			// 80 and hp 25 give a delta of 10 and life 80.
			if(! IsDead())
			{
				delta = Math.Min(MaxHealth - life, hp);	
				this.life += delta;
			}
			
			return delta;
		}
		
		public virtual bool IsInvisibleForPath()
		{
			return false;
		}
		#endregion	

		/// <summary>
		/// What a unit needs to be rebuilt from a level or a saved game, as strings. Life is left
		/// out while the unit has none, so a level saved from the editor keeps its units alive.
		/// </summary>
		public virtual Hashtable GetAttributes()
		{
			Hashtable data = new Hashtable();
			data["id"] = id.ToString();
			data["class"] = unitClass;
			data["name"] = name;
			data["owner"] = playerId.ToString();
			data["faction"] = faction.ToString();
			data["controller"] = controller.ToString();
			data["dir"] = direction.ToString();
			if(life > 0) data["life"] = life.ToString();
			return data;
		}

		/// <summary>
		/// In editor mode the id stays the one the editor gave the unit.
		/// </summary>
		public virtual void SetAttributes(Hashtable data, bool editorMode)
		{
			// A key missing from data leaves the current value. Controller and Direction go
			// through their setters, so skipped and angle are updated too.
			if(!editorMode && data["id"] != null) id = Convert.ToInt32((string)data["id"]);
			if(data["class"] != null) unitClass = (string)data["class"];
			if(data["name"] != null) name = (string)data["name"];
			if(data["owner"] != null) playerId = Convert.ToInt32((string)data["owner"]);
			if(data["faction"] != null) faction = (UnitFaction)Enum.Parse(typeof(UnitFaction), (string)data["faction"]);
			if(data["controller"] != null) Controller = (UnitControllerType)Enum.Parse(typeof(UnitControllerType), (string)data["controller"]);
			if(data["dir"] != null) Direction = (UnitDirections)Convert.ToInt32((string)data["dir"]);
			if(data["life"] != null) life = Convert.ToInt32((string)data["life"]);
		}
		
		private void APSetter(int val, bool removePlayerAP)
		{
			// AP changes on a dead unit are ignored without error.
			if(IsDead())
				return;
			
			// Compared against the AP capped by the player: with ap 10, player AP 6 and val 4, ap
			// becomes 4 and a loss of 2 is queued. Any val above the current AP throws.
			int oldAP = AP;
			
			if(val <= oldAP)
			{
				ap = val;
				int delta = oldAP - val;
				ProcessAPLoss(delta, removePlayerAP);
			}
			else
			{
				throw new Exception("You cannot increase the AP of units!");
			}
		}
		
		private void ProcessAPLoss(int count, bool removePlayerAP)
		{
			// The removal is queued on the turn controller, not applied at once.
			Combat.TurnController.UnitRemoveAPQueued(this, count, removePlayerAP);
		}
	}
}
