/*
 * Square tile whose distances use GridModel's Manhattan and centre-to-centre helpers.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem {

  [Serializable]
  public class SquareTileModel : TileModel, ITile {

    protected SquareTileModel(SerializationInfo info, StreamingContext context) : base(info, context) {
    }

    public SquareTileModel() { }
   
    public override int Distance(TileModel tile) {
      return GridModel.SquareDistance(this, tile);
    }

    public override double PointDistance(TileModel tile) {
      return GridModel.SquarePointDistance(this, tile);
    }

    /// <summary>
    /// Copies position, Id, UnitId, Type and Tag but not GridModel, so the copy has no grid link
    /// until one is assigned.
    /// </summary>
    public SquareTileModel CloneVirtual() {
      SquareTileModel tile = new SquareTileModel();
      tile.IPos = IPos;
      tile.JPos = JPos;
      tile.Id = Id;
      tile.UnitId = UnitId;
      tile.Type = Type;
      tile.Tag = Tag;
      return tile;
    }
  }
}
