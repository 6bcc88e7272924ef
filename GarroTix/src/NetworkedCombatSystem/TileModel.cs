/*
 * Base for grid cells, holding position, list index Id, the occupying unit's id, a type code, a
 * tag and a back-link to the GridModel that subclasses use for distances and neighbours. A value
 * of -1 means unset, and a tile counts as empty only while unitId is -1.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

namespace GarroTix.NetworkedCombatSystem {

  [Serializable]
  public abstract class TileModel : ITile {

    protected GridModel gridModel;

    public abstract int Distance(TileModel tile);
    public abstract double PointDistance(TileModel tile);

    protected int iPos = -1;
    protected int jPos = -1;
    protected int id = -1;
    protected int unitId = -1;
    protected int type = 0;
    protected string tag = "";

    protected TileModel(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Deserialize(this, info, context);
    }

    public TileModel() { }

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Serialize(this, info, context);
    }

    public int IPos {
      get { return iPos; }
      set { iPos = value; }
    }

    public int JPos {
      get { return jPos; }
      set { jPos = value; }
    }

    public int Id {
      get { return id; }
      set { id = value; }
    }

    public int UnitId {
      get { return unitId; }
      set { unitId = value; }
    }

    public int Type {
      get { return type; }
      set { type = value; }
    }

    public string Tag {
      get { return tag; }
      set { tag = value; }
    }

    public GridModel GridModel {
      get { return gridModel; }
      set { gridModel = value; }
    }

    /// <summary>
    /// Links both ways: the unit stores this tile's id and the tile stores the unit's id, replacing
    /// any unitId already held.
    /// </summary>
    public void PoseUnit(IUnit unit) {
      unit.SetTileId(id);
      unitId = unit.Id;
    }

    /// <summary>
    /// Clears both sides whether or not this unit is the one stored.
    /// </summary>
    public void RemoveUnit(IUnit unit) {
      unit.SetTileId(-1);
      unitId = -1;
    }

    public bool IsEmpty() {
      return unitId == -1;
    }

    /// <summary>
    /// Returns null rather than an empty list; SquareTileModel does not override this, so square
    /// tiles return null here.
    /// </summary>
    public virtual ArrayList GetNeighbours() {
      return null;
    }
  }
}
