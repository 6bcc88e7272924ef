/*
 * Enumerates the wall kinds on a tile: None, Solid, LowCover and HighCover.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum TileWallType
    {
        None,
        Solid,
        LowCover,
        HighCover,
    }
}
