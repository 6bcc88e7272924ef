/*
 * Grid contract with M by N dimensions, a tile count, and tile lookup by coordinates, by id or all
 * at once.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public interface IGridModel
    {
        int M { get; set; }
        int N { get; set; }

        int Count { get; }
        ITile GetITile(int i, int j);
        ITile GetITile(int id);

        ITile[] GetAllITiles();
    }

}
