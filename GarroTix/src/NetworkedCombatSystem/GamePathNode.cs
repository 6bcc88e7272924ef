/*
 * Represents one board tile as a node for the A* search inherited from AStarNode. Each node wraps
 * a GameTileModel and the GridModel it belongs to, and carries a parent, a goal node and an
 * accumulated cost. The search asks Calculate for an estimate to the goal and GetSuccessors for up
 * to eight neighbours. Each neighbour is priced by GetCost and kept only if it passes the
 * occupancy and wall checks. Two nodes count as the same state when their tile coordinates match.
 */
using System.Collections;

namespace GarroTix.NetworkedCombatSystem
{
    using GarroTix.AI;

    public class GamePathNode : AStarNode
    {
        GridModel grid;
        GameTileModel tile = null;
        /// <summary>
        /// Typed view of GoalNode, read by TestFreeState for the goal's IgnoreUnits flag; it is
        /// null when the goal is some other AStarNode type.
        /// </summary>
        GamePathNode gameGoalNode = null;

        public GamePathNode(GameTileModel tile, GridModel grid, AStarNode AParent, AStarNode AGoalNode, double cost)
            : this(tile, grid, AParent, AGoalNode, cost, false)
        {
        }

        /// <summary>
        /// Only the goal node's value is read during expansion, so this flag matters on the node
        /// passed in as the goal, not on the nodes being expanded.
        /// </summary>
        private bool ignoreUnits = false;

        public GamePathNode(GameTileModel tile, GridModel grid, AStarNode AParent, AStarNode AGoalNode, double cost, bool ignoreUnits)
            : base(AParent, cost)
        {
            this.grid = grid;
            this.tile = tile;
            this.ignoreUnits = ignoreUnits;
            this.GoalNode = AGoalNode;
            this.gameGoalNode = AGoalNode as GamePathNode;
        }

        public int IPos
        {
            get
            {
                return tile.IPos;
            }
        }

        public int JPos
        {
            get
            {
                return tile.JPos;
            }
        }

        public GameTileModel Tile { get { return tile; } }

        public bool IgnoreUnits { get { return ignoreUnits; } }

        public GamePathNode GameGoalNode { get { return gameGoalNode; } }

        /// <summary>
        /// Equality is by grid position only, so two nodes reached by different parents or costs
        /// are one state to the search.
        /// </summary>
        public override bool IsSameState(AStarNode ANode)
        {
            if (ANode == null) return false;

            GamePathNode AReal = ANode as GamePathNode;
            return (AReal.IPos == this.IPos) && (AReal.JPos == this.JPos);
        }

        /// <summary>
        /// The heuristic is GridModel.SquarePointDistance from this tile to the goal tile; with no
        /// goal it is 0, which makes the search expand by cost alone.
        /// </summary>
        public override void Calculate()
        {
            if (this.GoalNode != null)
            {
                GamePathNode goal = this.GoalNode as GamePathNode;
                this.GoalEstimate = GridModel.SquarePointDistance(tile, goal.Tile);
            }
            else
            {
                this.GoalEstimate = 0;
            }

            return;
        }

        /// <summary>
        /// Four orthogonal and four diagonal neighbours are tried; InternalAddSuccessor silently
        /// drops those off the grid or blocked, so fewer than eight may be added.
        /// </summary>
        public override void GetSuccessors(ArrayList ASuccessors)
        {
            ASuccessors.Clear();
            // Try to add top/bottom/left/right block as successors
            this.InternalAddSuccessor(ASuccessors, this.IPos, this.JPos - 1);
            this.InternalAddSuccessor(ASuccessors, this.IPos, this.JPos + 1);
            this.InternalAddSuccessor(ASuccessors, this.IPos - 1, this.JPos);
            this.InternalAddSuccessor(ASuccessors, this.IPos + 1, this.JPos);
            // for diagonal movement
            this.InternalAddSuccessor(ASuccessors, this.IPos - 1, this.JPos - 1);
            this.InternalAddSuccessor(ASuccessors, this.IPos + 1, this.JPos + 1);
            this.InternalAddSuccessor(ASuccessors, this.IPos - 1, this.JPos + 1);
            this.InternalAddSuccessor(ASuccessors, this.IPos + 1, this.JPos - 1);
        }

        /// <summary>
        /// i is checked against grid.M and j against grid.N, so IPos runs over M rows and JPos over
        /// N columns.
        /// </summary>
        private void InternalAddSuccessor(ArrayList ASuccessors, int i, int j)
        {
            // If out of map, we cannot add it.
            if ((i < 0 || i >= grid.M) || (j < 0 || j >= grid.N)) return;

            // Check if this block is valid (not used)
            GameTileModel tempTile = grid.GetTile(i, j) as GameTileModel;
            // The successor's cost is this node's accumulated cost plus the step price, e.g.
            // parent cost 3 plus a step of 2 gives 5.
            double tileCost = GetCost(this.Tile, tempTile);
            GamePathNode newNode = new GamePathNode(tempTile, grid,
                this, this.GoalNode, tileCost + this.Cost, true);

            // A diagonal step gets a preference of -0.5.
            if (this.tile.IsCorner(tempTile))
                newNode.preference = -0.5;

            if (TestFreeState(tempTile, newNode))
                ASuccessors.Add(newNode);
        }

        bool TestFreeState(GameTileModel destTile, GamePathNode newNode)
        {
            bool isEmptyOrGoal = true;

            // When the goal ignores units, occupied tiles count as passable; otherwise only empty
            // tiles do (apart from the exceptions below).
            if (!this.gameGoalNode.IgnoreUnits)
                isEmptyOrGoal = destTile.IsEmpty();

            bool isInvisibleForPath = false;
            // processing units that are invisible for ai and human players
            if (this.GoalNode.CheckInvisibleUnits && !destTile.IsEmpty())
            {
                isInvisibleForPath = destTile.Unit.IsInvisibleForPath();
            }

            // A step is allowed when it does not go straight back to the parent, the tile is not
            // Busy, and the tile is empty, holds a unit that reports itself invisible for pathing,
            // or is the goal itself, so a path can end on an occupied target tile.
            bool result =

               (!newNode.IsSameState(this.Parent))

                && !destTile.Busy

                && (isEmptyOrGoal || isInvisibleForPath || newNode.IsSameState(this.GoalNode));

            return result && TestWalls(destTile);
        }

        bool TestWalls(GameTileModel destTile)
        {
            return tile.IsAccessible(destTile);
        }

        #region debug output

        public override void PrintNodeInfo()
        {
        }

        #endregion

        /// <summary>
        /// Step price is tile distance, plus 1 when NoCover reports something between the tiles,
        /// plus the destination's extra AP; e.g. distance 1 with cover and extra AP 2 costs 4.
        /// </summary>
        public static double GetCost(GameTileModel tile1, GameTileModel tile2)
        {
            double res = tile1.Distance(tile2);
            double wallsRes = 0;

            if (!(tile1.NoCover(tile2)))
            {
                wallsRes = 1;
            }

            wallsRes += tile2.GetExtraAP();

            return res + wallsRes;
        }
    }
}
