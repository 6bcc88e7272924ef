using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.AI;

namespace GarroTix.NetworkedCombatSystem {

  //NextTurnOnlyEvent: when no need to change status, only time action
  [Serializable]
  public class NextTurnOnlyEvent : BaseEvent, IResultEvent {

    /// <summary>
    /// Has no fields of its own; the event type itself is the whole message.
    /// </summary>
    protected NextTurnOnlyEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public NextTurnOnlyEvent() { }
  }
}
