/*
 * Adds diagonals after the members of UnitDirections, keeping the first five values aligned with
 * it.
 */
namespace GarroTix.NetworkedCombatSystem
{
    [System.Serializable]
    public enum UnitDirections8
    {
        West,
        South,
        East,
        North,
        None,
        SW,
        SE,
        NE,
        NW
    }
}
