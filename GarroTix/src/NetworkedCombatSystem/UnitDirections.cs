/*
 * Four compass directions plus None; their declaration order fixes the integer values from 0 to 4.
 */
namespace GarroTix.NetworkedCombatSystem
{
    [System.Serializable]
    public enum UnitDirections
    {
        West,
        South,
        East,
        North,
        None
    }
}
