/*
 * Declares a predicate that answers true or false for a given game tile.
 */
namespace GarroTix.NetworkedCombatSystem.GameActions
{
    public delegate bool TileAvailabilityDelegate(GameTileModel tile);
}
