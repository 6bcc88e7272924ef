/*
 * Enumerates tile kinds: Standard, Elevator and Water.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum TileType
    {
        Standard,
        Elevator,
        Water
    }
}
