/*
 * Tile contract: a grid position (IPos, JPos), an id and an integer type.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public interface ITile
    {
        int IPos { get; set; }
        int JPos { get; set; }
        int Id { get; set; }
        int Type { get; set; }
    }
}
