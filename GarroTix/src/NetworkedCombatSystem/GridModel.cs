/*
 * Holds an m-by-n grid of tiles in one row-major list, so tile (i, j) sits at index n*i + j, which
 * is also the Id that Init gives it. Init, usually through InitHex or InitSquare, builds the list
 * and points each tile back at this grid; SetLinks sets that back-link again on every tile in the
 * list. Position lookups return null outside the grid, and the static distance helpers are what
 * hex and square tiles call from their Distance methods.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GarroTix.NetworkedCombatSystem {

  //Game grid data
  [Serializable]
  public class GridModel : IGridModel {

    /// <summary>
    /// Written and read by hand under the key "tiles" in GetObjectData and the deserializing
    /// constructor, next to the helper's generic pass.
    /// </summary>
    [CustomSerialized]
    protected List<TileModel> tiles = new List<TileModel>();
    /// <summary>
    /// m bounds the i index and n bounds the j index; both stay 0 until Init runs.
    /// </summary>
    protected int m = 0;
    protected int n = 0;

    protected GridModel(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Deserialize(this, info, context);
      tiles = SerializationHelper.DeserializeList<TileModel>(info, "tiles");
    }

    public GridModel() { }

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
      SerializationHelper.Serialize(this, info, context);
      SerializationHelper.SerializeList<TileModel>(info, "tiles", tiles);
    }

    public int M {
      get { return m; }
      set { m = value; }
    }

    public int N {
      get { return n; }
      set { n = value; }
    }

    /// <summary>
    /// Computed from the dimensions, not from tiles.Count, so it matches the list only while
    /// nothing but Init has filled it.
    /// </summary>
    public int Count {
      get { return m * n; }
    }

    public List<TileModel> Tiles {
      get { return tiles; }
      set { tiles = value; }
    }

    public ITile[] GetAllITiles() {
      ITile[] res = new ITile[tiles.Count];
      int count = 0;
      foreach (TileModel tile in tiles) {
        res[count++] = tile;
      }
      return res;
    }

    public void AddTile(TileModel tile) {
      tiles.Add(tile);
    }

    /// <summary>
    /// With n = 5, (2, 3) reads index 13. An out-of-range i or j returns null instead of wrapping
    /// into the next row, which is how GetLeft and the other edge lookups report a missing
    /// neighbour.
    /// </summary>
    public TileModel GetTile(int i, int j) {
      if (i >= 0 && i < m && j >= 0 && j < n) {
        return tiles[n * i + j];
      }
      return null;
    }

    public TileModel GetLeft(TileModel tile) {
      return GetTile(tile.IPos, tile.JPos - 1);
    }

    public TileModel GetRight(TileModel tile) {
      return GetTile(tile.IPos, tile.JPos + 1);
    }

    public TileModel GetTop(TileModel tile) {
      return GetTile(tile.IPos - 1, tile.JPos);
    }

    public TileModel GetBottom(TileModel tile) {
      return GetTile(tile.IPos + 1, tile.JPos);
    }

    public ITile GetITile(int i, int j) {
      return GetTile(i, j);
    }

    /// <summary>
    /// Indexes the list directly; an id outside it is logged as an error and returns null.
    /// </summary>
    public TileModel GetTile(int id) {
      if (id < 0 || id >= tiles.Count) {
        GarroTix.Core.Logging.Log(GarroTix.Core.LogLevel.ERROR, "Trying to get tile with wrong id: " + id);
        return null;
      }
      return tiles[id];
    }

    public ITile GetITile(int id) {
      return GetTile(id);
    }

    public void InitHex(int m, int n) {
      Init(m, n, typeof(HexTileModel));
    }

    public void InitSquare(int m, int n) {
      Init(m, n, typeof(SquareTileModel));
    }

    /// <summary>
    /// Clears old tiles first, then creates m*n instances of tileType through its parameterless
    /// constructor; a type not derived from TileModel makes the cast throw.
    /// </summary>
    public void Init(int m, int n, Type tileType) {
      tiles.Clear();
      this.m = m;
      this.n = n;
      for(int i=0; i<m; i++) {
        for(int j=0; j<n; j++) {
          TileModel tile = (TileModel)Activator.CreateInstance(tileType);
          tile.GridModel = this;
          tile.IPos = i;
          tile.JPos = j;
          tile.Id = i * n + j;
          tiles.Add(tile);
        }
      }
    }

    public void SetLinks() {
      foreach (TileModel tile in tiles) {
        tile.GridModel = this;
      }
    }

    /// <summary>
    /// Manhattan distance: (0,0) to (2,3) gives 5.
    /// </summary>
    public static int SquareDistance(TileModel t1, TileModel t2) {
      if(t1 == t2) {
        return 0;
      }
      int xi = t1.IPos;
      int yj = t1.JPos;
      int wi = t2.IPos;
      int wj = t2.JPos;
      int dist = Math.Abs(xi - wi) + Math.Abs(yj - wj);
      return dist;
    }

    /// <summary>
    /// On odd i rows j is bumped by one, which puts both tiles in one column frame. Moving di rows
    /// lets j drift over [minvj, maxvj], and only columns outside that range cost extra. Example:
    /// (1,0) to (0,0) gives yj = 1, di = 1, wstep = 1, range [0,1], so the result is 1; (0,0) to
    /// (2,3) gives range [-1,1], dj = 2, result 4.
    /// </summary>
    public static int HexDistance(TileModel t1, TileModel t2) {
      if(t1 == t2) {
        return 0;
      }
      int xi = t1.IPos;
      int yj = t1.JPos;
      int wi = t2.IPos;
      int wj = t2.JPos;
      if(xi % 2 != 0)
        yj++;
      if(wi % 2 != 0)
        wj++;

      int di = Math.Abs(xi - wi);
      int wstep = di / 2;
      if(xi % 2 == 1 && wi % 2 == 0)
        wstep++;   // first = odd
      int minvj = yj - wstep;
      int maxvj = minvj + di;
      int dj = 0;
      if(wj < minvj)
        dj = minvj - wj;

      if(wj > maxvj)
        dj = wj - maxvj;

      return di + dj;
    }

    public static double HexPointDistance(TileModel t1, TileModel t2) {
      if(t1 == t2) {
        return 0;
      }
      double xx, yx;
      GetHexPoint(t1, out xx, out yx);
      double xy, yy;
      GetHexPoint(t2, out xy, out yy);
      return Math.Sqrt(Math.Pow(xx - xy, 2) + Math.Pow(yx - yy, 2));
    }

    public static double SquarePointDistance(TileModel t1, TileModel t2) {
      if(t1 == t2) {
        return 0;
      }
      double xx, yx;
      GetSquarePoint(t1, out xx, out yx);
      double xy, yy;
      GetSquarePoint(t2, out xy, out yy);
      return Math.Sqrt(Math.Pow(xx - xy, 2) + Math.Pow(yx - yy, 2));
    }

    /// <summary>
    /// Rows are 1.5 apart in x and columns 1.732 apart in y, and odd rows are offset by 0.866 in y.
    /// </summary>
    private static void GetHexPoint(TileModel t, out double x, out double y) {
      int xx = t.IPos;
      int yx = t.JPos;
      int d = xx % 2 != 0 ? 1 : 0;
      x = xx * 1.5;
      y = yx * 1.732 + d * 0.866;
    }

    private static void GetSquarePoint(TileModel t, out double x, out double y) {
      int xx = t.IPos;
      int yx = t.JPos;
      x = xx;
      y = yx;
    }

    /// <summary>
    /// Keeps each cell whose Distance from gridTile is between 1 and range, so gridTile itself is
    /// never included and a range of 0 yields an empty array. The local list hides the tiles field.
    /// </summary>
    public TileModel[] FindTilesInRange(TileModel gridTile, int range) {
      ArrayList tiles = new ArrayList();
      for(int i=0; i<m; i++) {
        for(int j=0; j<n; j++) {
          int dist = GetTile(i, j).Distance(gridTile);
          if(dist > 0 && dist <= range) {
            tiles.Add(GetTile(i, j));
          }
        }
      }
      return (TileModel[])tiles.ToArray(typeof(TileModel));
    }
  }
}
