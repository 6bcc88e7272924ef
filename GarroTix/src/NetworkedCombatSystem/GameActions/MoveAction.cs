/*
 * Moves a unit toward a tile along an A* path, charges its action points and reports the steps
 * taken. Execute looks up the unit and tiles from stored ids and asks CalculatePath for a route.
 * GetNeededAPAndCutPath then trims that route in place to what the unit's AP and free tiles allow,
 * so the unit may stop short of the requested tile. GetPoints turns the trimmed route into the
 * step list sent with MoveOKEvent. Execute refills the tile, point and cost fields on every run,
 * and nested mode skips the turn check, the AP check and the AP charge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using GarroTix.AI;

using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// MoveAction defines a unit movement action
    /// </summary>
    [Serializable]
    public class MoveAction : BaseAction, ISerializable, IAction
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        protected int unitId = -1;
        /// <summary>
        /// tileId is the requested destination. Execute starts targetTileId as a copy of it, then
        /// moves it to the last node kept on the cut path.
        /// </summary>
        protected int tileId = -1;
        protected int targetTileId = -1;
        /// <summary>
        /// Holds the tile the unit stood on when Execute began, so unitTile still names the start
        /// tile after the unit has been posed elsewhere.
        /// </summary>
        protected int unitTileId = -1;

        protected ArrayList movePoints;
        protected GameUnit unit;
        protected int neededAP;

        protected string stopTileLabel = "";
        protected int targetUnitId = -1;
        protected bool storyMode = false;
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected MoveAction(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public MoveAction() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unit">unit to move</param>
        /// <param name="tile">tile to move to</param>
        public MoveAction(GameUnit unit, GameTileModel tile) : this(unit, tile, "") { }

        /// <summary>
        /// Only ids are stored, so the unit and tile are looked up again from the model when the
        /// action runs.
        /// </summary>
        public MoveAction(GameUnit unit, GameTileModel tile, string stopTileLabel) : base(unit.OwnerId)
        {
            unitId = unit.Id;
            tileId = tile.Id;
            StopTileLabel = stopTileLabel;
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public bool StoryMode { get { return storyMode; } set { storyMode = value; } }

        /// <summary>
        /// Returns 1 for any unit, whereas Execute charges the rounded path cost.
        /// </summary>
        public static int GetCost(GameUnit unit) { return 1; }
        public GameUnit Unit { get { return model.GetUnit(unitId); } }
        public GameTileModel Tile { get { return model.Grid.GetTile(tileId) as GameTileModel; } }
        public int TileId { get { return tileId; } }

        /// <summary>
        /// The getter returns null while no target is set (-1); the setter reads value.Id, so
        /// assigning null throws a NullReferenceException.
        /// </summary>
        public GameUnit TargetUnit
        {
            get { return (targetUnitId != -1) ? GameModel.Instance.GetUnit(targetUnitId) : null; }
            set { targetUnitId = value.Id; }
        }
        
        /// <summary>
        /// These read GameModel.Instance, not the model field, and they give the right tiles only
        /// after Execute has set the ids.
        /// </summary>
        protected GameTileModel unitTile { get { return GameModel.Instance.GetTile(unitTileId); } }
        protected GameTileModel targetTile { get { return GameModel.Instance.GetTile(targetTileId); } }

        public string StopTileLabel { get { return stopTileLabel; } set { stopTileLabel = value; } }
        //
        ////////////////////////////////////////////////////////////////

        protected static ArrayList CalculatePath(GameTileModel t1, GameTileModel t2, GameModel model)
        {
            // Execute treats index 0 of the result as the start node and the last element as the
            // tile where the unit stops.
            AStar aStar = new AStar();

            GamePathNode n2 = new GamePathNode(t2, model.Grid, null, null, 0);
            GamePathNode n1 = new GamePathNode(t1, model.Grid, null, n2, 0);
            n2.CheckInvisibleUnits = true;
            aStar.FindPath(n1, n2);

            return aStar.Solution;
        }

        protected ArrayList GetPoints(ArrayList apath)
        {
            // The counter starts at the unit's current AP and drops by 1 per step, whatever the
            // step's path cost; index 0 is skipped because it is the start tile. Example: AP 5 and
            // path start,A,B,C give A:4, B:3, C:2.
            int ap = Unit.AP;
            ArrayList points = new ArrayList();
            for (int i = 1; i < apath.Count; ++i)
            {
                GamePathNode n = apath[i] as GamePathNode;
                MovePoint m = new MovePoint();

                m.TileId = n.Tile.Id;
                m.AP = (ap -= 1);

                points.Add(m);
            }
            return points;
        }

        public static ArrayList GetRevertedPoints(ArrayList apath)
        {
            // Walks backward from the second-to-last node to index 0, so the end node is left out
            // and the start is included; path A,B,C yields B, then A.
            ArrayList points = new ArrayList();
            for (int i = apath.Count - 2; i >= 0; --i)
            {
                GamePathNode n = apath[i] as GamePathNode;
                MovePoint m = new MovePoint();

                m.TileId = n.Tile.Id;
                points.Add(m);
            }
            return points;
        }

        /// <summary>
        /// Walks the path from index 1 and cuts it at the first node that costs more than maxAP or
        /// whose tile is not free. The path is cut in place. Returns the rounded cost of the last
        /// node checked, capped at maxAP after a cut past the AP, the cost of the last node kept
        /// after a cut at a tile that is not free, or 0 when only the start node remains.
        /// </summary>
        public static int GetNeededAPAndCutPath(ArrayList apath, int maxAP)
        {
            int neededAP = 0;
            int cutPos = -1;

            for (int i = 1; i < apath.Count; ++i)
            {
                GamePathNode n = apath[i] as GamePathNode;
                // Math.Round uses banker's rounding by default, so a cost of 2.5 becomes 2 and 3.5
                // becomes 4.
                neededAP = Convert.ToInt32(Math.Round(n.Cost));

                bool isFreeNode = n.Tile.IsFree();

                if (neededAP > maxAP || !isFreeNode)
                {
                    cutPos = i;
                    break;
                }

            }
            // Example: node costs 1, 2, 3 with maxAP 2 cut at index 3, which keeps the start and
            // two steps and returns 2; with maxAP 5 there is no cut and 3 is returned.
            if (cutPos > -1)
            {
                apath.RemoveRange(cutPos, apath.Count - cutPos);
                if (apath.Count == 1)
                {
                    return 0;
                }
                if (neededAP > maxAP) neededAP = maxAP;
                else neededAP = Convert.ToInt32(Math.Round((apath[cutPos - 1] as GamePathNode).Cost));
            }
            return neededAP;
        }


        protected int GetNeededAP(GameModel model, GameTileModel unitTile, ArrayList movePoints)
        {
            int nAP = 0;
            for (int i = 0; i < movePoints.Count; ++i)
            {
                GameTileModel tPrev = i != 0 ? model.GetTile((movePoints[i - 1] as MovePoint).TileId) : unitTile;
                GameTileModel tCurr = model.GetTile((movePoints[i] as MovePoint).TileId);

                int ni = Math.Abs(tCurr.IPos - tPrev.IPos);
                int nj = Math.Abs(tCurr.JPos - tPrev.JPos);

                nAP += ni;
                nAP += nj;
            }
            return nAP;
        }

        public override List<IResultEvent> Execute()
        {
            ArrayList path = null;

            GameModel model = this.model;

            // The start comes from the unit's SafeTile, and both ids must be set before unitTile
            // and targetTile are read below.
            unit = model.GetUnit(unitId);
            unitTileId = unit.SafeTile.Id;
            targetTileId = tileId;

            List<IResultEvent> results = new List<IResultEvent>();

            // Returns null rather than an event list when the unit may not act.
            if (!nestedMode && !unit.CanGo())
            {
                return null;
            }

            if (!targetTile.IsFree())
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            path = CalculatePath(unitTile, targetTile, model);

            neededAP = GetNeededAPAndCutPath(path, unit.AP);
            // The cut never removes index 0, so the list is empty here only when the search
            // returned no nodes.
            if (path.Count == 0)
            {
                results.Add(new ActionIllegalEvent());
                return results;
            }

            if (!nestedMode)
            {
                if (neededAP <= 0 || neededAP > unit.AP)
                {
                    results.Add(new ActionIllegalEvent());
                    return results;
                }
            }

            // Built before the AP charge so the step values count down from the AP the unit had at
            // the start of the move.
            movePoints = GetPoints(path);
            // From here targetTile reads the last kept node, which may be short of the requested
            // tile.
            targetTileId = (path[path.Count - 1] as GamePathNode).Tile.Id;

            if (!nestedMode)
            {
                unit.AP -= neededAP;
            }

            unit.Direction = unit.GetDirection(targetTile);

            // unitTileId is not changed, so the removal and the event both use the tile the move
            // began on.
            unitTile.RemoveUnit(unit);
            targetTile.PoseUnit(unit);

            results.Add(new MoveOKEvent(unit, movePoints, storyMode, unitTile.Id));

            return results;
        }

        protected bool IsStopTile(GameTileModel tile)
        {
            return false;
        }

        protected bool HasMoreUnits(List<GameUnit> list1, List<GameUnit> list2)
        {
            foreach (GameUnit u in list2)
            {
                if (!list1.Contains(u)) return true;
            }
            return false;
        }


    }
}
