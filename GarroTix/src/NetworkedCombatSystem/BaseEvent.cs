/*
 * Root of the serializable events: the deserializing constructor and GetObjectData pass all field
 * copying to SerializationHelper, and subclasses reach it by chaining their constructors to base.
 */
using System;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.AI;

namespace GarroTix.NetworkedCombatSystem {

  //Base event
  [Serializable]
  public class BaseEvent : IResultEvent {

    protected BaseEvent(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Deserialize(this, info, context);
    }

    public BaseEvent() { }

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Serialize(this, info, context);
    }
  }
}
