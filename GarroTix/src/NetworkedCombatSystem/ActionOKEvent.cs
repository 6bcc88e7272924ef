using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.AI;

namespace GarroTix.NetworkedCombatSystem {

  //Action OK by Game Master Server when it gets action request from user
  [Serializable]
  public class ActionOKEvent : BaseEvent, IResultEvent {

    /// <summary>
    /// Deserialization constructor; every field is restored by BaseEvent's constructor, so nothing
    /// else is read here.
    /// </summary>
    protected ActionOKEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ActionOKEvent() { }
  }
}
