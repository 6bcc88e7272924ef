namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Result event raised after a unit's inventory changes.
    /// </summary>
    public class UnitInventoryUpdatedEvent : BaseEvent, IResultEvent
    {

        public UnitInventoryUpdatedEvent() : base() { }

    }


}
