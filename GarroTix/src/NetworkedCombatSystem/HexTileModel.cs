/*
 * Hex tile whose distances use GridModel's hex helpers and whose neighbours follow a layout where
 * odd i rows are shifted toward higher j.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem {

  [Serializable]
  public class HexTileModel : TileModel, ITile {

    protected HexTileModel(SerializationInfo info, StreamingContext context) : base(info, context) {
    }

    public HexTileModel() { }

    public override int Distance(TileModel tile) {
      return GridModel.HexDistance(this, tile);
    }

    public override double PointDistance(TileModel tile) {
      return GridModel.HexPointDistance(this, tile);
    }

    public override ArrayList GetNeighbours() {
      ArrayList res = new ArrayList();
      AddNotNullTile(res, IPos, JPos - 1);
      AddNotNullTile(res, IPos, JPos + 1);

      // x is 1 on odd rows. Even tile (2,3) touches (1,2), (1,3), (3,2) and (3,3); odd tile (1,3)
      // touches (0,3), (0,4), (2,3) and (2,4).
      int x = IPos % 2;

      AddNotNullTile(res, IPos - 1, JPos - 1 + x);
      AddNotNullTile(res, IPos - 1, JPos + x);
      AddNotNullTile(res, IPos + 1, JPos - 1 + x);
      AddNotNullTile(res, IPos + 1, JPos + x);
      return res;
    }

    /// <summary>
    /// GetTile returns null off the grid, so edge tiles get fewer than six neighbours; tiles that
    /// are not HexTileModel are also dropped by the as cast.
    /// </summary>
    private void AddNotNullTile(ArrayList res, int i, int j) {
      HexTileModel tile = GridModel.GetTile(i, j) as HexTileModel;
      if(tile != null) {
        res.Add(tile);
      }
    }
  }
}
