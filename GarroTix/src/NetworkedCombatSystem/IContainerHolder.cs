/*
 * Contract for anything that exposes an ObjectContainer together with a name.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public interface IContainerHolder
    {
        ObjectContainer Container { get; }
        string Name { get; }
    }

}
