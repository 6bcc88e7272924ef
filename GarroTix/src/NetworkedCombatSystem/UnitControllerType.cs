/*
 * Says what controls a unit: nothing, a player or AI.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum UnitControllerType
    {
        None,
        Player,
        AI,
    }
}
