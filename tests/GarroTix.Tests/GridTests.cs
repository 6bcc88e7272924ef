/*
 * Tests of grid geometry: tile ids and lookups, step and point distances on square and hex grids,
 * neighbour sets and range queries, the offset each grid layout gives a tile, and GridHelper's
 * rotation, ground distance and polygon helpers. On a square grid, tile (i, j) has id i*N + j. In
 * the 3x4 grid below, tile (2,3) is 11 and tile (1,1) is 5, and any index outside the grid gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using UnityEngine;
using Xunit;

namespace GarroTix.Tests
{
    public class GridTests
    {
        /// <summary>
        /// The ids are sorted, so the comparisons do not depend on the order in which a method
        /// returns tiles.
        /// </summary>
        private static int[] Ids(IEnumerable<TileModel> tiles)
        {
            return tiles.Select(t => t.Id).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void SquareGridDistancesNeighboursAndRange()
        {
            GridModel grid = new GridModel();
            grid.InitSquare(3, 4);
            TileModel corner = grid.GetTile(0, 0);
            TileModel far = grid.GetTile(2, 3);
            TileModel middle = grid.GetTile(1, 1);

            Assert.Equal(11, far.Id);
            Assert.Same(far, grid.GetTile(11));
            Assert.Null(grid.GetTile(3, 0));
            Assert.Null(grid.GetTile(0, -1));
            Assert.Null(grid.GetTile(12));
            // Distance counts grid steps, 2 + 3 = 5 from (0,0) to (2,3). PointDistance is the
            // straight line, sqrt(2*2 + 3*3) = sqrt(13).
            Assert.Equal(5, corner.Distance(far));
            Assert.Equal(Math.Sqrt(13), corner.PointDistance(far), 6);
            // For tile 5, left and right step the second index (5-1, 5+1), and top and bottom step
            // the first by a row of 4 (5-4, 5+4).
            Assert.Equal(new[] { 4, 6, 1, 9 }, new[] { grid.GetLeft(middle), grid.GetRight(middle), grid.GetTop(middle), grid.GetBottom(middle) }.Select(t => t.Id));
            Assert.Null(grid.GetLeft(corner));
            Assert.Equal(new[] { 1, 4, 6, 9 }, Ids(grid.FindTilesInRange(middle, 1)));
            // Range 2 around tile 5 leaves out the centre itself and tiles 3 and 11, which are
            // (0,3) and (2,3), each 1 + 2 = 3 steps away.
            Assert.Equal(new[] { 0, 1, 2, 4, 6, 7, 8, 9, 10 }, Ids(grid.FindTilesInRange(middle, 2)));

            // The level model counts diagonal neighbours. Corner tile 0 has 3, and tile 9, one row
            // and column in from the edge, has all 8.
            GameModel model = TestGame.Start();
            Assert.Equal(3, model.GetTile(0).GetNeighbours().Count);
            Assert.Equal(8, model.GetTile(9).GetNeighbours().Count);
        }

        [Fact]
        public void HexNeighboursAreTheTilesOneStepAwayAndOneHexApart()
        {
            GridModel grid = new GridModel();
            grid.InitHex(5, 5);

            Assert.Equal(4, grid.GetTile(0, 0).Distance(grid.GetTile(2, 3)));
            Assert.Equal(3, grid.GetTile(1, 0).Distance(grid.GetTile(4, 1)));
            // Tile (1,1) on the 5-wide hex grid is id 6. The test expects six neighbours, two from
            // each of rows 0, 1 and 2.
            Assert.Equal(new[] { 1, 2, 5, 7, 11, 12 }, Ids(grid.GetTile(1, 1).GetNeighbours().Cast<TileModel>()));
            // For every tile, the neighbours must equal its range-1 set and lie sqrt(3) apart in
            // layout points, and Distance must be the same in both directions.
            foreach (TileModel tile in grid.Tiles)
            {
                List<TileModel> neighbours = tile.GetNeighbours().Cast<TileModel>().ToList();
                Assert.Equal(Ids(grid.FindTilesInRange(tile, 1)), Ids(neighbours));
                Assert.All(neighbours, n => Assert.Equal(Math.Sqrt(3), tile.PointDistance(n), 2));
                Assert.All(grid.Tiles, other => Assert.Equal(tile.Distance(other), other.Distance(tile)));
            }
        }

        [Fact]
        public void LayoutsPlaceTilesAndGridHelperMeasuresTheGround()
        {
            Vector3 offset = new GridLayout().GetOffset(3, 4, 30, 2);
            // The base GridLayout puts every tile at the origin, whatever its indexes, angle and
            // size.
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { offset.x, offset.y, offset.z });
            // With size 2, the square layout places (2,3) at x = 2*2 and z = 3*2. At 90 degrees
            // the same tile moves to (-6, 4).
            AssertNear(new SquareGridLayout().GetOffset(2, 3, 0, 2), 4, 6);
            AssertNear(new SquareGridLayout().GetOffset(2, 3, 90, 2), -6, 4);
            HexGridLayout hex = new HexGridLayout();
            // Hex offsets use 1.5 times the size across and multiples of sqrt(3)/2 (0.866) of the
            // size along z. With size 2, (2,1) lands at (6, 3.464).
            AssertNear(hex.GetOffset(1, 0, 0, 1), 1.5f, 0.866f);
            AssertNear(hex.GetOffset(2, 1, 0, 2), 6, 3.464f);
            // The input's y of 5 comes back as 0, as AssertNear requires.
            AssertNear(GridHelper.rotatePoint(new Vector3(1, 5, 0), 90), 0, 1);
            // The y difference is ignored: sqrt(3*3 + 4*4) = 5.
            Assert.Equal(5f, GridHelper.Distance(new Vector3(0, 5, 0), new Vector3(3, -7, 4)), 4);

            // VectorArray3To2 keeps x and z, giving the square (0,0), (2,0), (2,2), (0,2). A
            // two-point polygon encloses nothing, so the last check must be false.
            Vector2[] square = GridHelper.VectorArray3To2(new[] { new Vector3(0, 9, 0), new Vector3(2, 9, 0), new Vector3(2, 9, 2), new Vector3(0, 9, 2) });
            Assert.True(GridHelper.IsPointInPolygon(new Vector2(1, 1), square));
            Assert.False(GridHelper.IsPointInPolygon(new Vector2(3, 1), square));
            Assert.False(GridHelper.IsPointInPolygon(new Vector2(1, -0.5f), square));
            Assert.False(GridHelper.IsPointInPolygon(new Vector2(1, 1), square.Take(2).ToArray()));
        }

        /// <summary>
        /// Checks x and z to three decimals and requires y to be exactly 0, the ground plane these
        /// layouts place tiles on.
        /// </summary>
        private static void AssertNear(Vector3 v, float x, float z)
        {
            Assert.Equal(x, v.x, 3);
            Assert.Equal(0f, v.y);
            Assert.Equal(z, v.z, 3);
        }
    }
}
