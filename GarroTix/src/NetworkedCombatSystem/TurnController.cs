using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
	/**
	 * Different combat systems can use different turn handling ways, for example:
	 * in the Civilization each player having the AP (action points), can
	 * move units and some actions with the units. When some player has the AP = 0,
	 * then the next player can go. When all players have the AP = 0, the new turn is started,
	 * and AP are reset to each player.
	 * The other type of combat mechanic can allow players to shoot only with some unit (in a turn)
	 * and the turn is finished with this shot. It is possible that some player has more than one unit,
	 * so when one unit finised the turn (shooted), then the next unit of the same player must be used.
	 * So in this case we need to know, which units the player has and mark each one as "finished the turn"
	 * After the last unit is also finished the turn, the new turn (for the first unit of the first player)
	 * should be started again.
	 */
    [Serializable()]
    public class TurnController : ISerializable
    {
		protected int turn = -1; // current turn, int value is an index for player in players list
        protected int unitTurn = 0; // current unit index for players' unit list
		protected int turnsCount = 0; // 0 - if new game has just started
		protected Player firstPlayer = null; // player to start first
		protected TurnMode mode = TurnMode.UnitByUnit;
		protected bool oneUnitPerTurn = false;
		
		[NonSerialized]
		protected Queue tcActionsQueue = new Queue();

		protected int previousPlayerId = -1;
		protected int previousUnitId = -1;
		
		//----------------------------------------------------------------------
		// Serialization code
		//----------------------------------------------------------------------
		
		protected TurnController(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
		}
		
		/** Make the default constructor public in this case to allow public instantiation */
		public TurnController() {}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
		}
		
		//----------------------------------------------------------------------
		// Public Code
		//----------------------------------------------------------------------
		
        public Player PreviousPlayer
        {
            get
            {
                if (previousPlayerId == -1)
                    return null;

                return GameModel.Instance.PlayerManagerInstance.GetPlayerById(previousPlayerId);
            }
        }

        public GameUnit PreviousUnit
        {
            get
            {
                if (previousUnitId == -1)
                    return null;

                return GameModel.Instance.GetUnit(previousUnitId);
            }
        }

        public List<Player> Players
        {
            get
            {
                return GameModel.Instance.PlayerManagerInstance.Players;
            }
        }

        public List<GameUnit> Units
        {
            get
            {
                return GameModel.Instance.Units;
            }
        }

        public GameUnit GetUnitById(int id)
        {
            foreach (GameUnit unit in Units)
            {
                if (unit.Id == id) return unit;
            }

            return null;
        }

		public int Turn {
			get {	return turn;		}
			set	{	turn = value;		}
		}

		public int TurnsCount {
			get {	return turnsCount;	}
		}

		public bool OneUnitPerTurn {
			get	{ return oneUnitPerTurn; }
			set { oneUnitPerTurn = value; }
		}

        public void Start(Player firstPlayer)
        {
            if (Players.Count == 0)
                throw new Exception("No players exist in model");

            if (Units.Count == 0)
                throw new Exception("No units exist in model");

			this.firstPlayer = firstPlayer;
			InitValues();

            Player player = GetCurrentPlayer();
            bool resetUnitsAP = true;
            ResetPlayerAP(player, false, resetUnitsAP);
			CallUnitTurnStarted();
        }
		
		public Player GetCurrentPlayer()
		{
			if (turn >= 0)
				return Players[turn];

			return null;
		}

        public bool PlayerCanGo(Player player)
        {
            return (GetCurrentPlayer() == player);
        }

        public bool IsNewPlayerTurn()
        {
            if (previousPlayerId == -1)
                return true;

            return (previousPlayerId != GetCurrentPlayer().Id);
        }

        // Returns an ArrayList of units which belong to the passed player.
        public ArrayList GetUnitsByPlayer(Player player)
        {
            ArrayList res = new ArrayList();

            for (int i = 0; i < Units.Count; ++i)
            {
                if (Units[i].OwnerPlayer == player)
                    res.Add(Units[i]);
            }
            return res;
        }

        public int GetAliveUnitsCount(Player pl)
        {
            int c = 0;
            
            for (int i = 0; i < Units.Count; ++i)
            {
                GameUnit u = Units[i];
                if (u.OwnerPlayer == pl && !u.IsDead()) 
                    c++;    // count alife units
            }

            return c;
        }

        public GameUnit GetCurrentUnit(Player pl)
        {
            ArrayList units = GetUnitsByPlayer(pl);
            if (unitTurn >= 0 && unitTurn < units.Count)
            {
                return (units[unitTurn] as GameUnit);
            }

            return null;
        }

        public GameUnit GetCurrentUnit()
        {
            return GetCurrentUnit(GetCurrentPlayer());
        }

		// This method is meant to be used in a case when the environment can't perform the actual unit's AP removal,
		// because the environment is busy with some other operation, so we queue the unit's AP removal but take
		// a note of the fact that it has been used.
		public void UnitRemoveAPQueued(GameUnit unit, int ap, bool removePlayerAP)
		{
			UnitRemoveAPData d = new UnitRemoveAPData(unit, ap, removePlayerAP);
			tcActionsQueue.Enqueue(d);
		}
		
		public void PlayerGivesTurnQueued(bool resetAP)
		{
			PlayerGivesTurnData d = new PlayerGivesTurnData(resetAP);
			tcActionsQueue.Enqueue(d);
		}

		public void UnitGivesTurnQueued()
		{
			UnitGivesTurnData d = new UnitGivesTurnData();
			tcActionsQueue.Enqueue(d);
		}
		
		public bool HasNextTurnQueued()
		{
			return tcActionsQueue.Count > 0;
		}
		
		public void ProcessQueues()
		{
			while (tcActionsQueue.Count > 0)
			{
				TCQueueData d = tcActionsQueue.Dequeue() as TCQueueData;
				d.Execute();
			}
		}

        public void CheckGameOverByPlayersDeadState()
        {
            CheckGameOverByPlayersDeadState(false, false);
        }

        public void CheckGameOverByPlayersDeadState(bool ignoreFaction1NoUnits, bool ignoreFaction2NoUnits)
        {
            int c = 0; // final count of units for faction 1
            int d = 0; // ... and for faction 2

            // Iterate through all units...
            foreach (GameUnit unit in Units)
            {
                if (unit.IsDead())
                    continue;

                if (unit.Faction == UnitFaction.Faction1)
                    c++;
                if (unit.Faction == UnitFaction.Faction2)
                    d++;
            }

            if (c == 0 && !ignoreFaction1NoUnits && d == 0 && !ignoreFaction2NoUnits)
            {
                GameModel.Instance.State = CombatState.Draw;
            }
            else if (c == 0 && !ignoreFaction1NoUnits)
            {
                GameModel.Instance.State = CombatState.Finished;

                foreach (Player pl in Players)
                {
                    if (pl.Faction == UnitFaction.Faction1)
                        Combat.PlayerManager.SetPlayerLost(pl);
                    else
                        Combat.PlayerManager.SetPlayerWon(pl);
                }
            }
            else if (d == 0 && !ignoreFaction2NoUnits)
            {
                GameModel.Instance.State = CombatState.Finished;

                foreach (Player pl in Players)
                {
                    if (pl.Faction == UnitFaction.Faction2)
                        Combat.PlayerManager.SetPlayerLost(pl);
                    else
                        Combat.PlayerManager.SetPlayerWon(pl);
                }
            }
        }

        public virtual bool UnitCanGo(GameUnit unit)
        {
            Player own = unit.OwnerPlayer;

            if (mode == TurnMode.PlayerAP)
                return !unit.IsDead() && own == GetCurrentPlayer() && own.AP > 0 && unit.AP > 0;
            else if (mode == TurnMode.UnitByUnit)
                return !unit.IsDead() && own == GetCurrentPlayer() && GetCurrentUnit(own) == unit && unit.AP > 0;

            return false;
        }

        protected virtual void InitValues()
        {
            turn = PickFirstTurnNumber();
            turnsCount = 0;
        }

        protected virtual void UnitRemoveAP(GameUnit unit, int ap, bool removePlayerAP)
        {
            if (ap <= 0)
                return;

            Player own = unit.OwnerPlayer;
            
            if (mode == TurnMode.PlayerAP)
            {
                if (removePlayerAP)
                    own.AP -= ap;

                // maybe we have a restriction for turns to be able
                // are disabled  and player can have 1 turn only,
                if (oneUnitPerTurn) own.AP = 0;
                if (own.AP <= 0)
                    FinishPlayerTurn(false, true);
            }
            else if (mode == TurnMode.UnitByUnit)
            {
                if (unit.AP <= 0)
                    FinishUnitTurnHandler();
            }
        }
        
        protected virtual void FinishPlayerTurn(bool forced, bool resetUnitsAP)
		{
            Player oldPlayer = GetCurrentPlayer();
            GameUnit oldUnit = GetCurrentUnit();

            SwitchToNextTurn();
            HandleFinishPlayerTurn(oldUnit, oldPlayer, forced, resetUnitsAP);
		}

        protected virtual void FinishUnitTurn()
        {
            GameUnit unit = GetCurrentUnit();
            int ap = unit.AP;
            unit.SetAP(0);
            UnitRemoveAP(unit, ap, false);
        }

        protected void HandleFinishPlayerTurn(GameUnit oldUnit, Player oldPlayer, bool forced, bool resetUnitsAP)
        {
            turnsCount++;
            Player newPlayer = GetCurrentPlayer();
            ResetPlayerAP(newPlayer, true, resetUnitsAP);
            this.previousPlayerId = oldPlayer.Id;

            if (oldUnit != null)
            {
                this.previousUnitId = oldUnit.Id;
            }
            else
            {
                this.previousUnitId = -1;
            }

            CallUnitTurnStarted();

            // Store a record about the player turn change
            Combat.ActionResolver.ResultEvents.Add(new NextTurnEvent(oldPlayer, newPlayer, forced));
        }

        // Resets AP by each unit to its default value.
        // Both player and units of which he's the owner have AP
        // default. The last can vary depending on unit's state.
        private void ResetPlayerAP(Player pl, bool nextTurn, bool resetUnitsAP)
        {
            pl.ResetAP();

            if (resetUnitsAP)
            {
                ArrayList units = GetUnitsByPlayer(pl);

                for (int i = 0; i < units.Count; i++)
                {
                    GameUnit u = units[i] as GameUnit;
                    if (u.IsDead())
                        continue;

                    u.ResetAP(nextTurn);
                }
            }
        }

        // Decides and sets a player (change turn valuable) as current turn
        // player that has to make turn before other players and units. Decreases
        // extra turns of the current player if he has some.
        private void SwitchToNextTurn()
        {
            Player pl = GetCurrentPlayer();

            if (pl.ExtraTurns > 0)
                pl.ExtraTurns--;
            else if (turn < (Players.Count - 1))
                turn++;
            else
                turn = 0;

            // The new player's first living unit goes.
            unitTurn = -1;
            SwitchToNextUnit();
        }

        // -per unit- mode
        // Changes current unit, making a player as environment owner,
        // and also, changes him (the player) to the next player :):) if 
        // his units are out of AP usage.
        private void FinishUnitTurnHandler()
        {
            if (!SwitchToNextUnit())
                FinishPlayerTurn(false, true);
        }

        // This method should be called when the current unit is changed
        private bool SwitchToNextUnit()
        {
            ArrayList units = GetUnitsByPlayer(GetCurrentPlayer());
            unitTurn++;
            while (unitTurn < units.Count)
            {
                GameUnit u = units[unitTurn] as GameUnit;
                if (u.IsDead())
                {
                    unitTurn++;
                    continue;
                }
                return true;
            }
            return false;
        }
				
        private void CallUnitTurnStarted()
        {
            GameUnit unit = GetCurrentUnit();
            if (unit != null && !unit.IsDead())
                unit.OnTurnStarted();
        }

        private int PickFirstTurnNumber()
        {
            if (firstPlayer == null)
                return 0;

            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].Id == firstPlayer.Id)
                {
                    firstPlayer = null;
                    return i;
                }
            }

            Core.Logging.Log(Core.LogLevel.Error, "Got a requirement for the first player with id " + firstPlayer.Id + 
                " but player with such id is not found in the players list !");
            return 0;
        }

        //-----------------------------------------------------------
        
		protected enum TurnMode
		{
			PlayerAP = 0,
			UnitByUnit = 1
		}

		protected abstract class TCQueueData
		{
			public abstract void Execute();
		}
		
		protected class PlayerGivesTurnData : TCQueueData
		{
			private bool resetAP;
			
			public PlayerGivesTurnData(bool resetAP) : base()
			{
				this.resetAP = resetAP;
			}
			
			public override void Execute()
			{
				Combat.TurnController.FinishPlayerTurn(true, resetAP);
			}
		}
		
		protected class UnitGivesTurnData : TCQueueData
		{
			public UnitGivesTurnData() : base()			{			}
			
			public override void Execute()
			{
				Combat.TurnController.FinishUnitTurn();
			}
		}

		protected class UnitRemoveAPData : TCQueueData
		{
			private GameUnit unit;
			private int ap;
			private bool removePlayerAP;
			
			public UnitRemoveAPData(GameUnit unit, int ap, bool removePlayerAP) : base()
			{
				this.unit = unit;
				this.ap = ap;
				this.removePlayerAP = removePlayerAP;
			}
			
			public override void Execute()
			{
				Combat.TurnController.UnitRemoveAP(unit, ap, removePlayerAP);
			}
		}
		
		// Custom comparer (nested type) for comparing units by player.
		protected class UnitPlayerComparer : IComparer
		{
			// Tells which unit should be sorted before player's another unit.
			public int Compare(object x, object y)
			{
				GameUnit ux = (GameUnit)x;
				GameUnit uy = (GameUnit)y;

				if (ux.OwnerId > uy.OwnerId)
					return 1;

				if (ux.OwnerId < uy.OwnerId)
					return -1;

				return (ux.Id - uy.Id);
			}
		}
    }
}
