/*
 * Unit contract with an id, a name, life, a death check, and a tile-id setter paired with
 * SafeTileId.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public interface IUnit
    {
        int Id { get; set; }
        int SafeTileId { get; }

        string Name { get; set; }
        int Life { get; set; }

        bool IsDead();
        void SetTileId(int id);
    }
}
