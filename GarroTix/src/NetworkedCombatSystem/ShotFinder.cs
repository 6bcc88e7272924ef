/*
 * Decides line of sight between two cells of GameModel.Instance by following the straight line
 * between cell centres and checking for walls where it crosses cell borders. MayIShoot checks
 * vertical borders, then horizontal borders, then crossings that fall exactly on grid points, then
 * corner walls at the two end cells, and returns false at the first blocked check. GetI and GetJ
 * find each crossing and flag the ones on grid points, which are left out of the border checks and
 * handled by TestIntersectionPoints. A cell outside the model counts as a wall.
 */
using System;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem {
  public class ShotFinder {

    /// <summary>
    /// Created on first read of Instance; the class holds no other state.
    /// </summary>
    private static ShotFinder instance;

    public ShotFinder() {
    }

    public static ShotFinder Instance {
      get {
        if(instance == null) {
          instance = new ShotFinder();
        }
        return instance;
      }
    }

    public bool MayIShoot(int i1, int j1, int i2, int j2) {

      GameModel model = GameModel.Instance;

      int temp;
      // After the swap j1 <= j2, so the vertical pass and TestIntersectionPoints always step j
      // upward, while i may run either way.
      if(j1 > j2) {
        //swap points
        temp = i1;
        i1 = i2;
        i2 = temp;

        temp = j1;
        j1 = j2;
        j2 = temp;
      }

      bool intersectInPoint;

      //test vertical
      for(int j = j1; j < j2; j++) {
        // GetI gives the row where the line crosses the border after column j, and the wall on the
        // dj = 1 side of that cell is checked.
        int i = GetI(i1, j1, i2, j2, j, out intersectInPoint);
        if(!intersectInPoint) {
          if(GetVerticalWall(i, j, 1, model)) {
            return false;
          }
        }
      }

      //test horizontal
      //shoot  left-right
      if(i2 > i1 ) {
        // Rising i checks each row's border with di = 1, and falling i checks it with di = -1;
        // when i1 == i2 neither loop runs.
        for(int i = i1; i < i2; i++) {
          int j = GetJ(i1, j1, i2, j2, i, out intersectInPoint);
          if(!intersectInPoint) {
            if(GetHorizontalWall(i, j, 1, model)) {
              return false;
            }
          }
        }
      }
      else {
        for(int i = i1; i > i2; i--) {
          int j = GetJ(i1, j1, i2, j2, i, out intersectInPoint);
          if(!intersectInPoint) {
            if(GetHorizontalWall(i, j, -1, model)) {
              return false;
            }
          }
        }
      }

      if(!TestIntersectionPoints(i1, j1, i2, j2, model)) {
        return false;
      }

      if(!TestCorner(i1, j1, i2, j2, model)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// A grid-point crossing found at column border j is passed on as point (i, j+1), meaning grid
    /// line i and grid line j+1.
    /// </summary>
    public bool TestIntersectionPoints(int i1, int j1, int i2, int j2, GameModel model) {
      bool intersectInPoint;
      for(int j=j1; j<j2; j++) {
        int i = GetI(i1, j1, i2, j2, j, out intersectInPoint);
        if(intersectInPoint && !TestIntersectionOnePoint(i1, j1, i2, j2, i, j+1, model)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Counts the walls meeting at the point: zero or one never block, and three or four always do.
    /// With two walls, the straight pairs wl+wr and wt+wb block; of the bent pairs, wl+wb and wt+wr
    /// block when i rises, and wl+wt and wb+wr block otherwise.
    /// </summary>
    public bool TestIntersectionOnePoint(int i1, int j1, int i2, int j2, int point_i, int point_j, GameModel model) {
      bool wl = GetWallInPoint(point_i, point_j, 0, model);
      bool wt = GetWallInPoint(point_i, point_j, 1, model);
      bool wr = GetWallInPoint(point_i, point_j, 2, model);
      bool wb = GetWallInPoint(point_i, point_j, 3, model);

      int n = (wl ? 1 : 0) + (wt ? 1 : 0) + (wr ? 1 : 0) + (wb ? 1 : 0);

      if(n == 0) {
        return true;
      }
      if(n == 1) {
        return true;
      }
      if(n == 3) {
        return false;
      }
      if(n == 4) {
        return false;
      }

      if(wl && wr) {
        return false;
      }
      if(wt && wb) {
        return false;
      }

      if(i2 > i1) {
        if(wl && wb) {
          return false;
        }
        if(wt && wr) {
          return false;
        }
      }
      else {
        if(wl && wt) {
          return false;
        }
        if(wb && wr) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Side 0 reads the vertical wall of cell (k-1, p-1) and side 2 that of cell (k, p-1); side 1
    /// reads the horizontal wall of cell (k-1, p) and side 3 that of cell (k-1, p-1); any other
    /// number gives false.
    /// </summary>
    public bool GetWallInPoint(int k, int p, int number, GameModel model) {
      if(number == 0) {
        return GetVerticalWall(k-1, p-1, 1, model); 
      }
      if(number == 2) {
        return GetVerticalWall(k, p-1, 1, model);
      }
      if(number == 1) {
        return GetHorizontalWall(k-1, p, 1, model);
      }
      if(number == 3) {
        return GetHorizontalWall(k-1, p-1, 1, model);
      }
      return false;
    }

    /// <summary>
    /// Blocks when an end cell has both a vertical and a horizontal wall on the side the line
    /// passes. Because j1 &lt;= j2, the target is tested with dj = -1 and the shooter with dj = 1,
    /// and the horizontal sign flips with the direction of i.
    /// </summary>
    private bool TestCorner(int i1, int j1, int i2, int j2, GameModel model) {

      //1
      if(i2 > i1) {
        if(GetVerticalWall(i2, j2, -1, model) &&
            GetHorizontalWall(i2, j2, -1, model)) {
          return false;
        }
        //2 
        if(GetVerticalWall(i1, j1, 1, model) &&
            GetHorizontalWall(i1, j1, 1, model)) {
          return false;
        }
      }
      else {
        //3
        if(GetVerticalWall(i2, j2, -1, model) &&
            GetHorizontalWall(i2, j2, 1, model)) {
          return false;
        }
        //4
        if(GetVerticalWall(i1, j1, 1, model) &&
            GetHorizontalWall(i1, j1, -1, model)) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// The line joins cell centres (index + 0.5) and is evaluated at grid line i+1 when i rises or
    /// at grid line i when it falls. Example: (0,0) to (2,1) with i = 0 gives oj = 0.5 + 1*1/2 =
    /// 1.0, which falls on a grid point. MayIShoot calls this only when i1 != i2, so the divisor is
    /// never zero.
    /// </summary>
    public int GetJ(int i1, int j1, int i2, int j2, int i, out bool intersectInPoint) {
      double oj1 = j1 + 0.5;
      double oi1 = i1 + 0.5;
      double oj2 = j2 + 0.5;
      double oi2 = i2 + 0.5;
      double oi = i;
      if(i2 > i1) {
        oi = i + 1;
      }

      double oj = oj1 + (oj2 - oj1)*(oi - oi1) / (oi2 - oi1);

      double oj_test = Math.Floor(oj);
      if(Math.Abs(oj - oj_test) < 0.00001) {
        intersectInPoint = true;
      }
      else {
        intersectInPoint = false;
      }

      return (int)(oj);
    }

    /// <summary>
    /// Example: (0,0) to (2,2) with j = 0 gives oj = 1 and oi = 0.5 + 2*0.5/2 = 1.0, a grid point,
    /// and returns 1. Callers loop only while j &lt; j2, so the divisor is never zero.
    /// </summary>
    public int GetI(int i1, int j1, int i2, int j2, int j, out bool intersectInPoint) {
      double oj1 = j1 + 0.5;
      double oi1 = i1 + 0.5;
      double oj2 = j2 + 0.5;
      double oi2 = i2 + 0.5;
      double oj = j;
      if(j2 > j1) {
        oj = j + 1;
      }

      double oi = oi1 + (oi2 - oi1)*( oj - oj1 )/( oj2 - oj1 );
      double oi_test = Math.Floor( oi );
      if(Math.Abs(oi - oi_test) < 0.00001) {
        intersectInPoint = true;
      }
      else {
        intersectInPoint = false;
      }

      return (int)(oi);
    }

    /// <summary>
    /// A missing cell counts as a wall, so lines that leave the grid are blocked; dj &lt;= 0 tests
    /// wall 3, and any other value tests wall 1.
    /// </summary>
    private bool GetVerticalWall(int i, int j, int dj, GameModel model) {
      GameTileModel tile = model.GetTile(i, j);
      if(tile == null) {
        return true;
      }
      return dj <= 0 ? tile.TestWall(3, false) : tile.TestWall(1, false);
    }

    /// <summary>
    /// di &lt;= 0 tests wall 0, and any other value tests wall 2; a missing cell again counts as a
    /// wall.
    /// </summary>
    private bool GetHorizontalWall(int i, int j, int di, GameModel model) {

      GameTileModel tile = model.GetTile(i, j);
      if(tile == null) {
        return true;
      }
      return di <= 0 ? tile.TestWall(0, false) : tile.TestWall(2, false);
    }
  }
}
