/*
 * A serializable result event with no fields of its own; its protected constructor passes the
 * serialization data on to BaseEvent's matching constructor.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
    public class UnitInventoryUpdatedEvent : BaseEvent, IResultEvent
    {

        protected UnitInventoryUpdatedEvent(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public UnitInventoryUpdatedEvent() : base() { }

    }


}
