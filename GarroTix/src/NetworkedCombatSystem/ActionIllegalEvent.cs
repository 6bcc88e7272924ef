using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.AI;

namespace GarroTix.NetworkedCombatSystem {

  //Action illegal by Game Master Server when it gets action request from user
  [Serializable]
  public class ActionIllegalEvent : BaseEvent, IResultEvent {

    /// <summary>
    /// Deserialization constructor; every field is restored by BaseEvent's constructor, so nothing
    /// else is read here.
    /// </summary>
    protected ActionIllegalEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ActionIllegalEvent() { }
  }
}
