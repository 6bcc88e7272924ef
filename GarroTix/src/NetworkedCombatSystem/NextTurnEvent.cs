/*
 * Records a turn change as player ids, not Player objects; OldPlayer and NewPlayer look the
 * players up again through Combat.PlayerManager each time they are read.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.AI;

namespace GarroTix.NetworkedCombatSystem {

  //NextTurnEvent: turn transition event
  [Serializable]
  public class NextTurnEvent : BaseEvent, IResultEvent {

    /// <summary>
    /// -1 marks no player, which is what the parameterless constructor leaves until deserialization
    /// or the setters fill the ids in.
    /// </summary>
    protected int oldPlayerId = -1;
    protected int newPlayerId = -1;
    protected bool forced = false;

    protected NextTurnEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public NextTurnEvent() { }

    /// <summary>
    /// Reads Id from both players at once, so neither argument may be null.
    /// </summary>
    public NextTurnEvent(Player oldPlayer, Player newPlayer, bool forced) {
      this.oldPlayerId = oldPlayer.Id;
      this.newPlayerId = newPlayer.Id;
      this.forced = forced;
    }
    
    public int OldPlayerId {
      get { return oldPlayerId; }
      set { oldPlayerId = value; }
    }

    public int NewPlayerId {
      get { return newPlayerId; }
      set { newPlayerId = value; }
    }

    public bool Forced {
      get { return forced; }
      set { forced = value; }
    }

    /// <summary>
    /// Resolved on every access, so the result reflects the player manager at read time rather than
    /// when the event was created.
    /// </summary>
    public Player OldPlayer {
      get { return Combat.PlayerManager.GetPlayerById(oldPlayerId); }
    }

    public Player NewPlayer {
      get { return Combat.PlayerManager.GetPlayerById(newPlayerId); }
    }
  }
}
