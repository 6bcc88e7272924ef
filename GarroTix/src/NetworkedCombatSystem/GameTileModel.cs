/*
 * Models one square of the combat grid: four walls indexed 0 to 3 as north, east, south and west,
 * a metadata container, a busy flag, a movement cost and baked extra AP. Geometry helpers read
 * other tiles from Combat.Model, and GetNeighbours reads them from GameModel.Instance. In this
 * grid i grows southward and j grows eastward, so wall numbers, directions and angles all map
 * through GetTileThroughWall, GetWallNumber and GetDirectionAngle. Passage and cover tests look at
 * a wall from both sides, the tile's own wall and the neighbour's facing wall. Sector queries turn
 * a relative arc by a facing angle, then test each tile's angle and distance against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{

    [Serializable]
    public class GameTileModel : SquareTileModel, ISerializable
    {
        /// <summary>
        /// Four walls indexed by wall number, in the order the constructor adds them; GetObjectData
        /// writes them through SerializationHelper under "walls".
        /// </summary>
        [CustomSerialized]
        protected List<TileWall> walls;
        protected MetaObjectsContainer meta;
        /// <summary>
        /// Marks a tile as taken apart from holding a unit; IsFree needs busy to be false and
        /// IsEmpty to be true.
        /// </summary>
        protected bool busy = false;
        protected int cost = 0;
        /// <summary>
        /// Caches the sum computed by BakeMetadata and is copied by CopyValuesFrom; it stays zero
        /// until a bake.
        /// </summary>
        private int extraAP = 0;


        /// <summary>
        /// Besides the base tile data, only the walls list saved under "walls" is read back here.
        /// </summary>
        protected GameTileModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.walls = SerializationHelper.DeserializeList<TileWall>(info, "walls");
        }

        public GameTileModel() : base()
        {
            // The add order fixes index to wall number, so GetWall(2) is the south wall and
            // GetTileThroughWall(2) is the tile at i + 1.
            this.walls = new List<TileWall>();
            this.walls.Add(new TileWall(UnitDirections.North));
            this.walls.Add(new TileWall(UnitDirections.East));
            this.walls.Add(new TileWall(UnitDirections.South));
            this.walls.Add(new TileWall(UnitDirections.West));
            this.meta = new MetaObjectsContainer(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializationHelper.SerializeList(info, "walls", this.walls);
        }

        public List<TileWall> Walls
        {
            get { return walls; }
        }

        public MetaObjectsContainer Meta
        {
            get { return meta; }
        }

        public GameUnit Unit
        {
            get
            {
                if (IsEmpty()) return null;
                // Looked up from unitId through Combat.Model on every read; null when the tile is
                // empty.
                return Combat.Model.GetUnit(unitId);
            }
        }

        public LevelObject GetLevelObject()
        {
            GameModel model = Combat.Model;
            // Linear scan of all level objects; the first one whose TileId equals this tile's Id
            // wins, and null means none matched.
            foreach (LevelObject lo in model.LevelObjects)
            {
                if (lo.TileId == this.Id) return lo;
            }
            return null;
        }

        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                busy = value;
            }
        }

        public int Cost
        {
            get { return cost; }
            set { cost = value; }
        }

        public bool IsFree()
        {
            return !busy && IsEmpty();
        }

        public TileWall GetWall(int num)
        {
            return walls[num];
        }

        /// <summary>
        /// Returns the neighbour's wall that faces this one, for wall 1 the neighbour's wall 3;
        /// null when there is no tile across the wall.
        /// </summary>
        public TileWall GetAdjoiningWall(int num)
        {
            GameTileModel tile = GetTileThroughWall(num);
            if (tile == null) return null;
            return tile.GetWall(GetOppositeWallNumber(num));
        }

        /// <summary>
        /// Locked means this tile's own wall is not passable; the neighbour's facing wall is not
        /// consulted here.
        /// </summary>
        public bool GetWallLocked(int num)
        {
            return !walls[num].IsPassable();
        }

        /// <summary>
        /// Expects an adjacent tile, because GetWallNumber picks a wall from the sign of the offset
        /// alone.
        /// </summary>
        public bool GetWallLocked(GameTileModel tile)
        {
            return GetWallLocked(GetWallNumber(tile));
        }

        public bool GetWallCover(int num)
        {
            return walls[num].IsCover();
        }

        public bool GetWallCover(GameTileModel tile)
        {
            return GetWallCover(GetWallNumber(tile));
        }

        /// <summary>
        /// No tile across the wall counts as not locked here, so at the grid edge only the tile's
        /// own wall matters.
        /// </summary>
        public bool GetAdjoiningWallLocked(int num)
        {
            GameTileModel tile = GetTileThroughWall(num);
            if (tile == null) return false;
            return tile.GetWallLocked(GetOppositeWallNumber(num));
        }

        public bool GetAdjoiningWallCover(int num)
        {
            GameTileModel tile = GetTileThroughWall(num);
            if (tile == null) return false;
            return tile.GetWallCover(GetOppositeWallNumber(num));
        }

        public TileWall GetWallForTile(GameTileModel tile)
        {
            if (tile == null) return null;
            return walls[GetWallNumber(tile)];
        }

        /// <summary>
        /// Each wall is copied with CreateCopy into a new list, and exactly four walls are read
        /// from oldTile. The metadata list is a new list holding the same entries.
        /// </summary>
        public void CopyValuesFrom(GameTileModel oldTile)
        {
            unitId = oldTile.unitId;
            type = oldTile.type;
            walls = new List<TileWall>();
            for (int i = 0; i < 4; i++)
            {
                walls.Add(oldTile.Walls[i].CreateCopy());
            }
            busy = oldTile.busy;
            cost = oldTile.cost;
            extraAP = oldTile.extraAP;
            Meta.FullMetaObjectsList = new List<BaseTileMetadata>(oldTile.Meta.FullMetaObjectsList);
        }

        /// <summary>
        /// When testCover is true the cover test runs; otherwise the shot-blocking test runs, which
        /// also treats a missing neighbour as blocking.
        /// </summary>
        public bool TestWall(int wallNum, bool testCover)
        {
            return testCover ? TestWallCover(wallNum) : TestWallNormal(wallNum);
        }

        /// <summary>
        /// low_ is set when either side of the wall has low cover, and hi when either side has high
        /// cover. low comes out true only for low cover with no high cover, and the method returns
        /// true if any cover exists. A low wall here and a high wall across gives true with low
        /// false.
        /// </summary>
        public bool TestWallCover(int wallNum, out bool low)
        {
            bool low_ = false;
            bool hi = false;
            low_ = GetWall(wallNum).IsLowCover();
            GameTileModel tile = GetTileThroughWall(wallNum);
            low_ = low_ || (tile != null && tile.GetWall(tile.GetWallNumber(this)).IsLowCover());
            hi = GetWall(wallNum).IsHiCover();
            tile = GetTileThroughWall(wallNum);
            hi = hi || (tile != null && tile.GetWall(tile.GetWallNumber(this)).IsHiCover());
            low = low_ && !hi;
            return low_ ? true : hi;
        }

        /// <summary>
        /// Cover on either side counts; a missing neighbour adds nothing.
        /// </summary>
        private bool TestWallCover(int wallNum)
        {
            bool result = GetWall(wallNum).IsCover();
            GameTileModel tile = GetTileThroughWall(wallNum);
            result = result || (tile != null && tile.GetWall(tile.GetWallNumber(this)).IsCover());
            return result;
        }

        private bool TestWallNormal(int wallNum)
        {
            bool result = GetWall(wallNum).IsShotBlocker();
            GameTileModel tile = GetTileThroughWall(wallNum);
            // A missing neighbour counts as a blocker, so a wall at the grid edge always stops a
            // shot.
            result = result || tile == null || tile.GetWall(tile.GetWallNumber(this)).IsShotBlocker();
            return result;
        }

        /// <summary>
        /// Maps an offset to a wall number. With jDif 0 it gives 2 for a tile further south and 0
        /// otherwise, including this tile itself; jDif above zero gives 1 and below zero gives 3.
        /// For a diagonal such as (+1, +1) the column offset decides, giving 1.
        /// </summary>
        public int GetWallNumber(GameTileModel destTile)
        {
            int iDif = destTile.IPos - this.IPos;
            int jDif = destTile.JPos - this.JPos;
            int wallNum = 0;
            if (jDif == 0)
            {
                if (iDif > 0)
                {
                    wallNum = 2;
                }
                else
                {
                    wallNum = 0;
                }
            }
            else if (jDif > 0)
            {
                wallNum = 1;
            }
            else
            {
                wallNum = 3;
            }

            return wallNum;
        }

        /// <summary>
        /// Any value outside 0 to 2 falls to the west case, so wall 7 looks at j - 1; the tile
        /// comes from Combat.Model.GetTile.
        /// </summary>
        public GameTileModel GetTileThroughWall(int wallNum)
        {
            int i = IPos;
            int j = JPos;
            switch (wallNum)
            {
                case 0: i--; break;
                case 1: j++; break;
                case 2: i++; break;
                default: j--; break;
            }
            GameModel model = Combat.Model;
            return model.GetTile(i, j);
        }

        /// <summary>
        /// Opens only this tile's four walls; the neighbours' facing walls keep their types.
        /// </summary>
        public void ClearWalls()
        {
            for (int i = 0; i < 4; i++)
            {
                walls[i].WallType = TileWallType.None;
            }
        }

        public String Dump()
        {
            return string.Format("[{0}; {1}] empty: {2}; id: {3}", new object[] { this.IPos, this.JPos, this.IsEmpty(), this.id });
        }

        /// <summary>
        /// Degrees measured from the j-growing direction (0) toward i-growing (90), then
        /// j-shrinking (180) and i-shrinking (270); the same tile gives 0. Diagonals use
        /// atan(|iDif| / |jDif|) placed into the right quadrant, so (iDif 1, jDif 2) gives about
        /// 26.57 and (iDif -1, jDif 2) gives about 333.43.
        /// </summary>
        public double GetAngleTo(GameTileModel tile)
        {
            int iDif = tile.IPos - IPos;
            int jDif = tile.JPos - JPos;
            if ((iDif == 0) && (jDif == 0)) return 0;
            if (iDif == 0)
            {
                if (jDif > 0)
                {
                    return 0;
                }
                return 180;
            }
            if (jDif == 0)
            {
                if (iDif > 0)
                {
                    return 90;
                }
                return 270;
            }
            double tg = Math.Abs(iDif) / Convert.ToDouble(Math.Abs(jDif));
            double degperrad = 180 / Math.PI;
            if ((iDif > 0) && (jDif > 0)) return Math.Atan(tg) * degperrad;
            if ((iDif > 0) && (jDif < 0)) return 180 - (Math.Atan(tg) * degperrad);
            if ((iDif < 0) && (jDif < 0)) return (Math.Atan(tg) * degperrad) + 180;
            return 360 - (Math.Atan(tg) * degperrad);
        }

        /// <summary>
        /// Snaps an offset to a cardinal direction. If the absolute value of atan(iDif / jDif) is
        /// 45 degrees or less, East or West is chosen by jDif; above 45, South or North is chosen
        /// by iDif. An exact diagonal such as (2, -2) sits at 45 and so gives West.
        /// </summary>
        public UnitDirections GetDirection(GameTileModel tile)
        {
            GameTileModel t1 = this;
            if (t1.Id == tile.Id) return UnitDirections.None;
            int iDif = tile.IPos - t1.IPos;
            int jDif = tile.JPos - t1.JPos;
            if (iDif == 0)
            {
                if (jDif < 0)
                {
                    return UnitDirections.West;
                }

                return UnitDirections.East;
            }

            if (jDif == 0)
            {
                if (iDif < 0)
                {
                    return UnitDirections.North;
                }

                return UnitDirections.South;
            }

            double t = iDif / Convert.ToDouble(jDif);
            double dan = Math.Abs(Math.Atan(t) * 360 / (2 * Math.PI));
            if (dan <= 45)
            {
                if (jDif > 0) return UnitDirections.East;
                return UnitDirections.West;
            }

            if (iDif > 0) return UnitDirections.South;
            return UnitDirections.North;
        }

        /// <summary>
        /// Any off-axis offset maps to its quadrant regardless of length, so (3, 1) is SE; the same
        /// tile yields None.
        /// </summary>
        public UnitDirections8 GetDirection8(GameTileModel tile)
        {
            GameTileModel t1 = this;
            if (t1.Id == tile.Id) return UnitDirections8.None;
            int iDif = tile.IPos - t1.IPos;
            int jDif = tile.JPos - t1.JPos;
            if (iDif == 0)
            {
                if (jDif < 0)
                {
                    return UnitDirections8.West;
                }

                return UnitDirections8.East;
            }

            if (jDif == 0)
            {
                if (iDif < 0)
                {
                    return UnitDirections8.North;
                }

                return UnitDirections8.South;
            }

            if ((iDif > 0) && (jDif > 0)) return UnitDirections8.SE;
            if ((iDif > 0) && (jDif < 0)) return UnitDirections8.SW;
            if ((iDif < 0) && (jDif < 0)) return UnitDirections8.NW;
            if ((iDif < 0) && (jDif > 0)) return UnitDirections8.NE;

            return UnitDirections8.None;
        }

        /// <summary>
        /// Only exact diagonals are ambiguous: (2, 2) returns South and East, while (2, 1) returns
        /// the single GetDirection result. The same tile gives an empty list.
        /// </summary>
        public List<UnitDirections> GetTolerantDirections(GameTileModel tile)
        {
            GameTileModel t1 = this;
            List<UnitDirections> list = new List<UnitDirections>();

            if (t1.Id == tile.Id)
            {
                return list;
            }

            int iDif = tile.IPos - t1.IPos;
            int jDif = tile.JPos - t1.JPos;
            if (Math.Abs(iDif) != Math.Abs(jDif))
            {
                list.Add(GetDirection(tile));
                return list;
            }

            if ((iDif > 0) && (jDif > 0))
            {
                list.Add(UnitDirections.South);
                list.Add(UnitDirections.East);
            }
            else if ((iDif > 0) && (jDif < 0))
            {
                list.Add(UnitDirections.South);
                list.Add(UnitDirections.West);
            }
            else if ((iDif < 0) && (jDif < 0))
            {
                list.Add(UnitDirections.North);
                list.Add(UnitDirections.West);
            }
            else if ((iDif < 0) && (jDif > 0))
            {
                list.Add(UnitDirections.North);
                list.Add(UnitDirections.East);
            }

            return list;
        }

        public ArrayList GetTilesInSector(GameModel model, double startAngle, double endAngle, double radius, UnitDirections8 dir)
        {
            double turnAngle = GetDirectionAngle(dir);
            return GetTilesInSector(model, startAngle, endAngle, radius, turnAngle);
        }

        public ArrayList GetTilesInSector(GameModel model, double startAngle, double endAngle, double radius, UnitDirections dir)
        {
            double turnAngle = GetDirectionAngle(dir);
            return GetTilesInSector(model, startAngle, endAngle, radius, turnAngle);
        }

        /// <summary>
        /// Scans every grid tile except this one. A tile passes if its centre distance exceeds
        /// radius by at most 0.5 and its angle lies in the arc from startAngle to endAngle after
        /// both are turned by turnAngle. With turnAngle 0 and an arc of -45 to 45 the bounds become
        /// 315 and 45, which AngleInSector treats as wrapping through 0.
        /// </summary>
        public ArrayList GetTilesInSector(GameModel model, double startAngle, double endAngle, double radius, double turnAngle)
        {
            ArrayList result = new ArrayList();
            foreach (GameTileModel tile in model.Grid.Tiles)
            {
                if (ReferenceEquals(tile, this)) continue;
                if ((tile.GetRealDistance(this) - radius) > 0.5) continue;
                double angle = this.GetAngleTo(tile);
                // Both bounds depend only on the arguments, so they are the same for every tile in
                // the loop.
                double sa = SumAngles(turnAngle, startAngle);
                double ea = SumAngles(turnAngle, endAngle);
                if (AngleInSector(sa, ea, angle))
                {
                    result.Add(tile);
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike GetTilesInSector there is no distance limit, and this tile itself counts as
        /// inside.
        /// </summary>
        public bool IsTileInSector(GameTileModel tile, double startAngle, double endAngle, double turnAngle)
        {
            if (ReferenceEquals(tile,this)) return true;
            double angle = this.GetAngleTo(tile);
            double sa = SumAngles(turnAngle, startAngle);
            double ea = SumAngles(turnAngle, endAngle);
            return AngleInSector(sa, ea, angle);
        }

        /// <summary>
        /// A sector wraps past 0 only when a1 is at least 270 and a2 is at most 90, and then ang
        /// must be at or above a1 or at or below a2. Any other pair is a plain range, so a1 greater
        /// than a2 outside that case matches nothing.
        /// </summary>
        public static bool AngleInSector(double a1, double a2, double ang)
        {
            if ((a1 >= 270) && (a2 <= 90))
            {
                return ((ang >= a1) || (ang <= a2));
            }
            return ((ang >= a1) && (ang <= a2));
        }

        /// <summary>
        /// One correction step brings the sum into range: 300 + 90 gives 30 and 0 - 45 gives 315,
        /// while an exact 360 is kept as 360.
        /// </summary>
        public static double SumAngles(double a1, double a2)
        {
            double sum = a1 + a2;
            if (sum > 360) sum = sum - 360;
            else if (sum < 0) sum = 360 + sum;
            return sum;
        }

        /// <summary>
        /// Helper point for tile centres, with x taken from the row i and y from the column j.
        /// </summary>
        [Serializable]
        private class Point : ISerializable
        {
            private double x;
            private double y;

            protected Point(SerializationInfo info, StreamingContext context)
            {
                SerializationHelper.Deserialize(this, info, context);
            }

            public Point(double x, double y)
            {
                this.x = x;
                this.y = y;
            }

            public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                SerializationHelper.Serialize(this, info, context);
            }

            public double Y
            {
                get { return y; }
                set { y = value; }
            }

            public double X
            {
                get { return x; }
                set { x = value; }
            }

            public double Distance(Point p)
            {
                return Math.Sqrt(Math.Pow(x - p.X, 2) + Math.Pow(y - p.Y, 2));
            }

            public static Point operator -(Point p1, Point p2)
            {
                return new Point(p1.x - p2.x, p1.y - p2.y);
            }
        }

        /// <summary>
        /// Centre of the tile in grid units; the 0.5 shift cancels out in distances between tiles.
        /// </summary>
        private Point GetCenterOffset()
        {
            return new Point(iPos / 1.0 + 0.5, jPos / 1.0 + 0.5);
        }

        /// <summary>
        /// Straight-line distance between centres: (0, 0) to (3, 4) is 5.
        /// </summary>
        public double GetRealDistance(GameTileModel tile)
        {
            Point p1 = GetCenterOffset();
            Point p2 = tile.GetCenterOffset();
            return p1.Distance(p2);
        }

        /// <summary>
        /// Chessboard distance, the larger axis difference: (0, 0) to (3, 4) is 4.
        /// </summary>
        public int GetBoxDistance(GameTileModel tile)
        {
            int dx = Math.Abs(tile.IPos - IPos);
            int dy = Math.Abs(tile.JPos - JPos);
            return Math.Max(dx, dy);
        }

        /// <summary>
        /// Sum of the axis differences with no diagonal steps: (0, 0) to (3, 4) costs 7.
        /// </summary>
        public int GetCost(GameTileModel tile)
        {
            int dx = Math.Abs(tile.IPos - IPos);
            int dy = Math.Abs(tile.JPos - JPos);
            return dx + dy;
        }

        public static UnitDirections GetWallDirection(int wallNumber)
        {
            switch (wallNumber)
            {
                case 0: return UnitDirections.North;
                case 1: return UnitDirections.East;
                case 2: return UnitDirections.South;
                default: return UnitDirections.West;
            }
        }

        /// <summary>
        /// Converts to the eight-way enum through GameUnit.DirToDir8 and reuses that mapping.
        /// </summary>
        public static double GetDirectionAngle(UnitDirections dir)
        {
            return GetDirectionAngle(GameUnit.DirToDir8(dir));
        }

        /// <summary>
        /// Uses the same scale as GetAngleTo, East 0, South 90, West 180, North 270 with diagonals
        /// between; None or any unlisted value gives 0.
        /// </summary>
        public static double GetDirectionAngle(UnitDirections8 dir)
        {
            double turnAngle = 0;
            if (dir == UnitDirections8.North)
            {
                turnAngle = 270;
            }
            else if (dir == UnitDirections8.South)
            {
                turnAngle = 90;
            }
            else if (dir == UnitDirections8.West)
            {
                turnAngle = 180;
            }
            else if (dir == UnitDirections8.East)
            {
                turnAngle = 0;
            }
            else if (dir == UnitDirections8.SE)
            {
                turnAngle = 45;
            }
            else if (dir == UnitDirections8.SW)
            {
                turnAngle = 135;
            }
            else if (dir == UnitDirections8.NW)
            {
                turnAngle = 225;
            }
            else if (dir == UnitDirections8.NE)
            {
                turnAngle = 315;
            }
            return turnAngle;
        }

        /// <summary>
        /// Only the four cardinal directions have a wall; any other value, such as None, throws
        /// ArgumentException.
        /// </summary>
        public static int GetWallNumber(UnitDirections dir)
        {
            switch (dir)
            {
                case UnitDirections.North: return 0;
                case UnitDirections.East: return 1;
                case UnitDirections.South: return 2;
                case UnitDirections.West: return 3;
            }
            throw new ArgumentException("Cannot determine wall number for the direction: " + dir);
        }

        public static UnitDirections GetOppositeDirection(UnitDirections dir)
        {
            switch (dir)
            {
                case UnitDirections.West: return UnitDirections.East;
                case UnitDirections.East: return UnitDirections.West;
                case UnitDirections.South: return UnitDirections.North;
                case UnitDirections.North: return UnitDirections.South;
            }
            return UnitDirections.None;
        }

        /// <summary>
        /// Anything other than 0, 1 or 2 is treated as west and gives 1.
        /// </summary>
        public static int GetOppositeWallNumber(int wallNumber)
        {
            switch (wallNumber)
            {
                case 0: return 2;
                case 1: return 3;
                case 2: return 0;
                default: return 1;
            }
        }

        /// <summary>
        /// Movement test from this tile to destTile. The same tile is reachable, a tile more than
        /// one step away is not, and a straight step needs both facing walls passable.
        /// </summary>
        public bool IsAccessible(GameTileModel destTile)
        {
            int iDif = destTile.IPos - IPos;
            int jDif = destTile.JPos - JPos;

            if (ReferenceEquals(destTile,this))
            {
                return true;
            }

            if ((Math.Abs(iDif) > 1) || (Math.Abs(jDif) > 1))
            {
                return false;
            }

            if ((iDif == 0) || (jDif == 0))
            {
                return !GetWallLocked(destTile) && !destTile.GetWallLocked(this);
            }

            // For a diagonal step, each tile checks its two walls toward the other and the
            // neighbours' walls facing them. Moving to (+1, +1) checks east and south on this tile
            // and north and west on destTile, so any locked wall around the shared corner blocks
            // the step.
            int[] tab1 = GetCornerWallNumbers(destTile);
            int[] tab2 = destTile.GetCornerWallNumbers(this);
            foreach (int i in tab1)
            {
                if (GetWallLocked(i) || GetAdjoiningWallLocked(i))
                {
                    return false;
                }
            }
            foreach (int i in tab2)
            {
                if (destTile.GetWallLocked(i) || destTile.GetAdjoiningWallLocked(i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same shape as IsAccessible but tests cover instead of locked walls; a tile more than one
        /// step away returns false, and true means no cover wall lies between this tile and an
        /// adjacent destTile.
        /// </summary>
        public bool NoCover(GameTileModel destTile)
        {
            int iDif = destTile.IPos - IPos;
            int jDif = destTile.JPos - JPos;

            if (ReferenceEquals(destTile,this))
            {
                return true;
            }

            if ((Math.Abs(iDif) > 1) || (Math.Abs(jDif) > 1))
            {
                return false;
            }

            if ((iDif == 0) || (jDif == 0))
            {
                return !GetWallCover(destTile) && !destTile.GetWallCover(this);
            }

            int[] tab1 = GetCornerWallNumbers(destTile);
            int[] tab2 = destTile.GetCornerWallNumbers(this);
            foreach (int i in tab1)
            {
                if (GetWallCover(i) || GetAdjoiningWallCover(i))
                {
                    return false;
                }
            }

            foreach (int i in tab2)
            {
                if (destTile.GetWallCover(i) || destTile.GetAdjoiningWallCover(i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Non-diagonal offsets, including the same tile, leave the array empty, so the corner
        /// loops in IsAccessible and NoCover check nothing for them.
        /// </summary>
        private int[] GetCornerWallNumbers(GameTileModel destTile)
        {
            int iDif = destTile.IPos - IPos;
            int jDif = destTile.JPos - JPos;

            int[] tab = new int[0];
            if ((iDif > 0) && (jDif > 0)) tab = new int[] { 1, 2 };

            if ((iDif > 0) && (jDif < 0)) tab = new int[] { 2, 3 };

            if ((iDif < 0) && (jDif < 0)) tab = new int[] { 0, 3 };

            if ((iDif < 0) && (jDif > 0)) tab = new int[] { 0, 1 };

            return tab;
        }

        /// <summary>
        /// True only for the four diagonal neighbours one step away.
        /// </summary>
        public bool IsCorner(GameTileModel destTile)
        {
            int iDif = Math.Abs(destTile.IPos - IPos);
            int jDif = Math.Abs(destTile.JPos - JPos);

            return ((iDif == 1) && (jDif == 1));
        }

        public bool HasLevelObject()
        {
            GameModel model = Combat.Model;
            return model.TileHasLevelObject(this);
        }

        /// <summary>
        /// For the same tile GetDirection gives None, and GetTileInDirection returns this tile for
        /// None.
        /// </summary>
        public GameTileModel GetNeighbourTo(GameTileModel tile)
        {
            UnitDirections dir = this.GetDirection(tile);
            return GetTileInDirection(dir);
        }

        public GameTileModel GetTileInDirection(UnitDirections dir)
        {
            GameModel model = Combat.Model;
            switch (dir)
            {
                case UnitDirections.North: return model.GetTile(IPos - 1, JPos);
                case UnitDirections.South: return model.GetTile(IPos + 1, JPos);
                case UnitDirections.East: return model.GetTile(IPos, JPos + 1);
                case UnitDirections.West: return model.GetTile(IPos, JPos - 1);
            }
            // None, or any value the switch does not list, yields this tile instead of null.
            return this;
        }

        /// <summary>
        /// Sums the extra AP of the tile's terrain cost metadata on active layers; GetExtraAP
        /// returns that value.
        /// </summary>
        public void BakeMetadata()
        {
            // Resetting first keeps repeated bakes from accumulating.
            extraAP = 0;
            foreach (TerrainCostMetadata terrain in meta.FindMetaObjects<TerrainCostMetadata>()) extraAP += terrain.ExtraAP;
        }

        public int GetExtraAP()
        {
            return extraAP;
        }

        public override ArrayList GetNeighbours()
        {
            ArrayList result = new ArrayList();

            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if ((dx == 0) && (dy == 0)) continue;

                    // Collects up to eight surrounding tiles, diagonals included; tiles off the
                    // grid come back null and are skipped, so tiles on the border get fewer.
                    GameTileModel tile = GameModel.Instance.GetTile(this.IPos + dx, this.JPos + dy);
                    if (tile != null)
                    {
                        result.Add(tile);
                    }
                }
            }

            return result;
        }
    }

}
