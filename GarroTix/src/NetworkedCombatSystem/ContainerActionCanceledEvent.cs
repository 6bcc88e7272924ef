/*
 * A result event with no data of its own, built through the parameterless BaseEvent constructor.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public class ContainerActionCanceledEvent : BaseEvent, IResultEvent
    {

        public ContainerActionCanceledEvent() : base() { }
    }
}
