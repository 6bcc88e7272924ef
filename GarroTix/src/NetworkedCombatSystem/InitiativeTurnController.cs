/*
 * Turn controller that orders units by initiative ticks. Each living unit carries a
 * NextInitiativeTurn, and it acts when initiativeTurnsCount reaches that value. GatherUnitsForTurn
 * collects the units due at the current tick into unitsForTurn. TryPickNextUnit pops them through
 * PickUnit, skipping dead units, units of excluded players and, while firstPlayer is set, units of
 * other owners. When the list runs dry it advances the tick through NextInitiativeTurn,
 * ResetInitiativeData and GatherUnitsForTurn, then tries again. Ending a turn recomputes the old
 * unit's tick before picking. GetUnitsInOrder forecasts the order on copies, and
 * CheckInitiativeUpdates compares that forecast with the model's StartOrderList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarroTix.Core;
using UnityEngine;
using GarroTix.NetworkedCombatSystem.Model;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
  [Serializable()]
  public class InitiativeTurnController : TurnController, ISerializable
  {
    /// <summary>
    /// Units due at the current tick that have not been picked yet, in the order of Units; PickUnit
    /// always takes index 0.
    /// </summary>
    [CustomSerialized()]
    protected List<GameUnit> unitsForTurn;
    /// <summary>
    /// Current initiative tick; it only grows, by one per exhausted tick.
    /// </summary>
    protected int initiativeTurnsCount = 0;
    /// <summary>
    /// Cleared only at construction, so the first-tick calculation in ResetInitiativeData runs once
    /// per controller.
    /// </summary>
    protected bool started = false;
    /// <summary>
    /// Counts ticks advanced in a row without a successful pick; PickUnit resets it to zero.
    /// </summary>
    protected int safetyCounter = 0;
    public static bool DebugMode = false;

    public InitiativeTurnController()
    {
    }

    protected InitiativeTurnController(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // ancestor ich nepozna
      this.unitsForTurn = SerializationHelper.DeserializeList<GameUnit>(info, "unitsForTurn");      
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      // The key "unitsForTurn" must match the one read in the deserialization constructor.
      SerializationHelper.SerializeList<GameUnit>(info, "unitsForTurn", this.unitsForTurn);
    }

    public int InitiativeTurnsCount
    {
      get
      {
        return this.initiativeTurnsCount;
      }
    }    

    
    /// <summary>
    /// Diffs the first count entries of the stored order against a fresh forecast. Each old
    /// position is paired with the lowest unpaired new position of the same unit Id. A pair at the
    /// same index is ignored, a pair at another index is recorded as a move (old, new), and an old
    /// entry with no pair is recorded as (old, -1). Each new position left unpaired becomes (-1,
    /// new). Example: old [A,B,C] and new [B,A,C] give (A,0,1) and (B,1,0). StartOrderList is
    /// replaced, and an event is returned, only when something was recorded; otherwise the result
    /// is null. Both lists must hold at least count entries.
    /// </summary>
    public OrderListChangedEvent CheckInitiativeUpdates(int count, GameUnit unit)
    {
      List<GameUnit> oldOrderList = new List<GameUnit>(GameModel.Instance.StartOrderList);
      // nove poradie
      List<GameUnit> newOrderList = this.GetUnitsInOrder(count);

      List<UnitsMatchData> matchList = new List<UnitsMatchData>();
      Dictionary<int, bool> matchMarks = new Dictionary<int, bool>();

      for (int i = 0; i < count; i++)
      {
        GameUnit u = oldOrderList[i];
        int matchIndex;
        bool hasMatch = this.FindNextMatchedUnit(newOrderList, count, u, matchList, matchMarks, out matchIndex);
        if (hasMatch)
        {
          if (i == matchIndex)
            continue;
          // otestovat zmenu polohy
          UnitsMatchData match = new UnitsMatchData(u, i, matchIndex);
          matchList.Add(match);
        }
        else
        {
          UnitsMatchData match = new UnitsMatchData(u, i, -1);
          matchList.Add(match);
        }
      }

      // zvysne jednotky ktore tu nemalu staru matchujucu jednotku      
      for (int i = 0; i < count; i++)
      {
        GameUnit u = newOrderList[i];        
        if (this.HasMatch(i, matchMarks))
          continue;

        UnitsMatchData match = new UnitsMatchData(u, -1, i);
        matchList.Add(match);
      }
        

      if (matchList.Count > 0)
      {
        GameModel.Instance.StartOrderList = newOrderList;
        return new OrderListChangedEvent(unit, oldOrderList, newOrderList, matchList);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Marks the match it returns, so a unit listed twice pairs occurrence by occurrence from the
    /// front.
    /// </summary>
    private bool FindNextMatchedUnit(List<GameUnit> newOrderList, 
      int count, 
      GameUnit unit,
      List<UnitsMatchData> matchList,
      Dictionary<int, bool> matchMarks,
      out int matchIndex)
    {
      matchIndex = -1;
      for (int i = 0; i < count; i++)
      {
        if (this.HasMatch(i, matchMarks))
          continue;
        // vsetko je jedno - porovnat id jednotiek
        if (newOrderList[i].Id == unit.Id)
        {
          matchMarks[i] = true;
          matchIndex = i;
          return true;
        }
      }
      return false;
    }

    // poradie count jednotiek dopredu
    // kvoli vkladaniu novych jednotiek sa z tohto stava dost problematicka metoda
    public List<GameUnit> GetUnitsInOrder(int n)
    {
      

      // The result starts with the current unit and then all living units still waiting this tick,
      // even beyond n. Because whole ticks are appended, it can exceed n. Example: with n=3,
      // current A and waiting [B,C], used reaches 3 and no simulation runs.
      List<GameUnit> result = new List<GameUnit>();
      Hashtable usedMarks = new Hashtable();            
      int used = 0;      

      // najprv pridam aktualnu jednotku
      GameUnit currentUnit = this.GetCurrentUnit();
      result.Add(currentUnit);      
      usedMarks[currentUnit.Id] = currentUnit;
      used++;

      // pridavat uz teraz jednotky z unitsForTurn
      // ukladat si pouzite jednotky, ktore tam budu do indexu currentInitiativeTurn
      // tie nebudem brat      

      foreach (GameUnit u in this.unitsForTurn)
      {
        if (u.IsDead())
          continue;

        result.Add(u);
        usedMarks[u.Id] = u;
        used++;
      }

      if (used >= n)
      {        
        // uz je hotove
        return result;
      }

      // pre indexy bude vzdy platit nejakJ.currentSubtu >= InitiativeTurnsCount
      // iterujem teda az odtial dokial to nebudem mat pokryte

      // pre tie na ktore je treba nieco pripocitat si vyrobim kvazi pole hodnot

      List<UnitWrapper> recalc = new List<UnitWrapper>();
      // Wrappers copy each unit's tick, so the simulation below advances the copies and leaves
      // units' own NextInitiativeTurn values unchanged.
      foreach (GameUnit u in this.Units)
      {
        if (u.IsDead())
          continue;
        UnitWrapper w = new UnitWrapper();
        w.unit = u;
        w.nextInitiativeTurn = u.NextInitiativeTurn;
        // A unit already placed in the result must not be listed again at its current tick, so its
        // copy is moved on first.
        if (usedMarks[u.Id] != null)
        {
          // uz je obsadeny v tomto kole, treba mu spocitat dalsi
          w.CalculateNextInitiativeTurn();
        }
        recalc.Add(w);
      }

      // Simulation starts one tick after the current one, because the current tick is already
      // covered by the result.
      int currentSubt = this.initiativeTurnsCount + 1;
      while (true)
      {
        foreach (UnitWrapper t in recalc)
        {
          // An overdue copy is lifted to the simulated tick, matching how GatherUnitsForTurn pulls
          // stale ticks up to the current one.
          if (t.nextInitiativeTurn < currentSubt)
          {
            t.nextInitiativeTurn = currentSubt;                       
          }

          if (currentSubt == t.nextInitiativeTurn)
          {
            result.Add(t.unit);
            used++;
            t.CalculateNextInitiativeTurn();
          }
        }

        currentSubt++;

        if (used >= n)
        {
          return result;
        }

      }
    }

    /// <summary>
    /// Shifts a unit's tick by mod. For the acting unit a negative shift has no floor, a positive
    /// one is floored at the current tick, and unitsForTurn is left alone. For any other unit the
    /// new tick is floored at the current one. Example: tick 10, unit at 12, mod -5 gives
    /// max(10,7)=10, so the unit joins unitsForTurn once and acts in this tick. Any other result
    /// drops it from the list.
    /// </summary>
    public void UnitNextTurnChanged(GameUnit unit, int mod)
    {      
      int currentSubt = this.initiativeTurnsCount;
  
      if (unit == this.GetCurrentUnit())
      {
        // tazkopadny pripad
        if (mod < 0)
        {
          // zmensovat  
          unit.NextInitiativeTurn += mod;
        }
        else
        {
          unit.NextInitiativeTurn = Math.Max(currentSubt, unit.NextInitiativeTurn + mod);          
        }
      }
      else
      {
        unit.NextInitiativeTurn = Math.Max(currentSubt, unit.NextInitiativeTurn + mod);
        
        // aj na popredie ak zavrie tik, ak je to aktualny inicativ turn, pridat ho do pola teraz
        if (unit.NextInitiativeTurn == currentSubt)
        {
          if (!this.unitsForTurn.Contains(unit))
            this.unitsForTurn.Add(unit);
        }
        else
        {
          this.unitsForTurn.Remove(unit);
        }
      }
      
    }

    /// <summary>
    /// Only key presence counts; every stored value is true.
    /// </summary>
    private bool HasMatch(int index, Dictionary<int, bool> matchMarks)
    {
      return matchMarks.ContainsKey(index);

    }

    /// <summary>
    /// Because started stays set after the first run, a later call keeps the units' existing ticks
    /// and only regathers from tick 0.
    /// </summary>
    protected override void InitValues()
    {
      this.turn = 0;
      this.turnsCount = 0;
      this.initiativeTurnsCount = 0;
      this.safetyCounter = 0;
      this.ResetInitiativeData();      
    }

    /// <summary>
    /// Nothing is subtracted here, and removePlayerAP is not used; a positive cost ends the turn
    /// only when the unit's AP is already zero or less.
    /// </summary>
    protected override void UnitRemoveAP(GameUnit unit, int ap, bool removePlayerAP)
    {
      // docasne - pri iniciative nechame cele AP, konci sa to tt ako tak at ten
      // hrac nepouzije viac jednotiek v jednom tahu (!)
      if (ap <= 0)      
        return;
      
      if (unit.AP <= 0)
      {
        this.FinishPlayerTurn(false, true);
      }
    }

    protected override void FinishPlayerTurn(bool forced, bool resetUnitsAP)
    {
      // Old player and unit are read before picking, because SetTurnValuesForUnit moves the
      // current indexes to the new unit.
      Player oldPlayer = this.GetCurrentPlayer();
      GameUnit oldUnit = this.GetCurrentUnit();

      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "FINISH TURN CALLED. Old unit: " + oldUnit.Dump());
            
      // Recomputing first keeps the old unit out of the next gather; without it, its used tick
      // would be lifted to the current one and it would act again.
      oldUnit.CalculateNextInitiativeTurn(false);
      this.TryPickNextUnit();
      this.HandleFinishPlayerTurn(oldUnit, oldPlayer, forced, resetUnitsAP);

    }

    /// <summary>
    /// Like FinishPlayerTurn, but the old player is added to the skip list so its units due this
    /// tick are passed over; those units lose this tick and are moved to their next one. The switch
    /// is never forced and always resets unit AP.
    /// </summary>
    private void SwitchToNextPlayer(List<Player> skipPlayers)
    {
      Player oldPlayer = this.GetCurrentPlayer();
      GameUnit oldUnit = this.GetCurrentUnit();

      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "SWITCH CALLED. Old unit: " + oldUnit.Dump() + "; OLD PLAYER " + oldPlayer.Name);

      oldUnit.CalculateNextInitiativeTurn(false);
      
      if (!skipPlayers.Contains(oldPlayer))
        skipPlayers.Add(oldPlayer);

      this.TryPickNextUnit(skipPlayers.ToArray());
      this.HandleFinishPlayerTurn(oldUnit, oldPlayer, false, true);
    }
    
    private void ResetInitiativeData(params Player[] exceptPlayers)
    {
      if (!this.started)
      {
        // Computes every living unit's first tick, and runs only before the controller has
        // started.
        foreach (GameUnit gu in this.Units)
        {
          if (gu.IsDead())
            continue;
          gu.CalculateNextInitiativeTurn(true);
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "Calculated first initiative turn for unit: " + gu.Dump() + "; INI: " + gu.Initiative 
              + "; TURN: " + gu.NextInitiativeTurn);
        }        
      }

      this.started = true;      
      this.GatherUnitsForTurn();
      this.TryPickNextUnit(exceptPlayers);                
        
    }

    /// <summary>
    /// Rebuilds unitsForTurn without dead units, keeping the order of the rest.
    /// </summary>
    private void RemoveDeadUnits()
    {
      List<GameUnit> newUnits = new List<GameUnit>();
      foreach (GameUnit u in this.unitsForTurn)
      {
        if (u.IsDead())
          continue;
        newUnits.Add(u);
      }

      this.unitsForTurn = newUnits;
    }

    
    /// <summary>
    /// Each PickUnit call removes one entry, so the loop ends once a unit is accepted or the list
    /// is empty. If no unit fits, the tick advances, and that path calls back into this method.
    /// Each consecutive empty tick therefore adds one call level, bounded by safetyCounter.
    /// </summary>
    private void TryPickNextUnit(params Player[] exceptPlayers)
    {
      if (InitiativeTurnController.DebugMode)
      {
        Logging.Log(LogLevel.Debug, "Picking NEXT UNIT");
        if (exceptPlayers != null)
        {
          foreach (Player p in exceptPlayers)
          {
            Logging.Log(LogLevel.Debug, "EXCEPT PLAYER: " + p.Name);
          }
        }
      }
      
      RemoveDeadUnits();

      while (this.unitsForTurn.Count > 0)
      {
        if (InitiativeTurnController.DebugMode)
          Logging.Log(LogLevel.Debug, "SOME UNITS ARE THERE");

        bool success = this.PickUnit(exceptPlayers);
        if (success)
          return;
        else
        {
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "Failed to pick next unit due to conditions !");
        }
      }

      // not picked, try next turn

      // With no living unit left (one blast killed them all) no tick brings one: the combat ends
      // in a draw instead.
      if (GameModel.Instance.GetAliveUnits().Count == 0)
        return;

      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "CANNOT PICK UNIT FOR THIS TURN: " + this.initiativeTurnsCount + " - GO TO NEXT TURN");
      safetyCounter++;
      // The limit is reached only after more than 1000 consecutive ticks with no accepted unit.
      if (safetyCounter > 1000)
      {
        throw new System.Exception("FATAL ITC ERROR: cannot pick any initiative unit during more than 1000 turns ! Some units have wrong NextTurnInitiative value");
        
      }
      this.NextInitiativeTurn(exceptPlayers);
      
    }
    
    /// <summary>
    /// Builds a new list of living units whose tick equals the current one, in Units order.
    /// </summary>
    private void GatherUnitsForTurn()
    {
      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "Gathering units for turn: " + this.initiativeTurnsCount);

      this.unitsForTurn = new List<GameUnit>();
            
      foreach (GameUnit u in this.Units)
      {
        if (u.IsDead())
          continue;
        if (InitiativeTurnController.DebugMode)
          Logging.Log(LogLevel.Debug, "Checking unit: " + u.Dump() + " " + u.NextInitiativeTurn);

        // fix diry turn variables
        if (u.NextInitiativeTurn < this.initiativeTurnsCount)
        {
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "Correcting initiative for unit: " + u.Dump() + "; Was: " + u.NextInitiativeTurn);
          u.NextInitiativeTurn = this.initiativeTurnsCount;
        }

        if (this.initiativeTurnsCount == u.NextInitiativeTurn)
        {
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "Adding unit: " + u.Dump() + "; NIT: " + u.NextInitiativeTurn);
          this.unitsForTurn.Add(u);
          
        }
      }
    }
    
    /// <summary>
    /// The started flag is already set here, so ResetInitiativeData only regathers and picks for
    /// the new tick.
    /// </summary>
    private void NextInitiativeTurn(params Player[] exceptPlayers)
    {            
      initiativeTurnsCount++;
      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "TURN IS NOW: " + this.initiativeTurnsCount);
      this.ResetInitiativeData(exceptPlayers);      
    }

    
    /// <summary>
    /// Matches by Id; a null array or an empty params array excludes nobody.
    /// </summary>
    private bool HasPlayerId(int id, params Player[] exceptPlayers)
    {
      if (exceptPlayers == null)
        return false;

      foreach (Player pl in exceptPlayers)
      {
        if (pl.Id == id)
          return true;
      }

      return false;

    }

    private bool PickUnit(params Player[] exceptPlayers)
    {            

      // Needs a non-empty unitsForTurn, which the loop in TryPickNextUnit guarantees; the unit is
      // removed whether or not it is accepted.
      GameUnit chosenUnit = this.unitsForTurn[0];
      this.unitsForTurn.Remove(chosenUnit);

      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "CHOOSEN UNIT: " + chosenUnit.Dump());

      // not matching onlyplayer, select next
      if (HasPlayerId(chosenUnit.OwnerId, exceptPlayers))
      {
        if (InitiativeTurnController.DebugMode)
          Logging.Log(LogLevel.Debug, "Skipping due to except player");
        // A skipped unit is moved to its next tick, so it will not be gathered again for this one.
        chosenUnit.CalculateNextInitiativeTurn(false);
        return false;
      }
      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "Not skipping due to exceptPlayer");


      // if firstPlayer is not null - require from each unit to belong to this player
      // used for delayed actions
      if (this.firstPlayer != null)
      {
        if (InitiativeTurnController.DebugMode)
          Logging.Log(LogLevel.Debug, "FIRST PLAYER REQUIREMENT SET: " + this.firstPlayer.Name);

        if (chosenUnit.OwnerId != this.firstPlayer.Id)
        {
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "This unit is not the required one - skipping");
          chosenUnit.CalculateNextInitiativeTurn(false);
          return false;
        }
        else
        {
          if (InitiativeTurnController.DebugMode)
            Logging.Log(LogLevel.Debug, "This unit is the needed one");
          // The requirement is cleared on the first match, so it applies to a single pick only.
          this.firstPlayer = null;
        }
      }

      if (InitiativeTurnController.DebugMode)
        Logging.Log(LogLevel.Debug, "Setting turn values for unit !");
            

      // ok the unit is fine, continue
      this.safetyCounter = 0;
      this.SetTurnValuesForUnit(chosenUnit);
      
      return true;

    }

    /// <summary>
    /// Turns the chosen unit into indexes: turn is the owner's position in Players, found by
    /// reference, and unitTurn is the unit's position in that player's unit list. If either is not
    /// found, the previous value stays.
    /// </summary>
    private void SetTurnValuesForUnit(GameUnit chosenUnit)
    {
      Player pl = chosenUnit.OwnerPlayer;
      int i;
      for (i = 0; i < this.Players.Count; i++)
      {
        if (this.Players[i] == pl)
        {
          this.turn = i;
          break;
        }
      }
      ArrayList units = this.GetUnitsByPlayer(pl);
      for (i = 0; i < units.Count; i++)
      {
        if (units[i] == chosenUnit)
        {
          this.unitTurn = i;
          break;
        }
      }
      
    }


    /// <summary>
    /// Deferred switch request: the skip players are copied into a list, and a null array gives an
    /// empty list. Execute reaches the active controller through Combat.TurnController.
    /// </summary>
    private class SwitchInitiativePlayerData : TCQueueData
    {
      List<Player> skipPlayers;

      public SwitchInitiativePlayerData(params Player[] skip)
      {
        this.skipPlayers = new List<Player>();
        if (skip == null)
          return;

        foreach (Player p in skip)
        {
          this.skipPlayers.Add(p);
        }
      }
      
      public override void Execute()
      {
        (Combat.TurnController as InitiativeTurnController).SwitchToNextPlayer(this.skipPlayers);
      }
    }
    
    /// <summary>
    /// Scratch copy of one unit's tick for the forecast in GetUnitsInOrder.
    /// </summary>
    private class UnitWrapper
    {
      public GameUnit unit = null;      
      public int nextInitiativeTurn = 0;


      public UnitWrapper()
      {
        
      }

      public void CalculateNextInitiativeTurn()
      {
        // The wrapper's own tick is passed to the unit's calculation, and the result is stored
        // back in the wrapper only.
        this.nextInitiativeTurn = this.unit.CalculateNextInitiativeTurnInternal(this.nextInitiativeTurn);
      }
      

    }
  

    public void SwitchPlayerQueued(params Player[] skipPlayers)
    {
      // mozem dostat null or an array of players

      SwitchInitiativePlayerData data = new SwitchInitiativePlayerData(skipPlayers);
      // The switch happens when the queued item's Execute runs, not during this call.
      this.tcActionsQueue.Enqueue(data);

    }
    
  }

}
