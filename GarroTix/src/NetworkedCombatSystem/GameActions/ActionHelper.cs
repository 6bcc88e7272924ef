/*
 * Parses comma-separated tile id lists, checks result events for an illegal-action event, and
 * computes which tiles a unit can reach with a given number of action points. The reach search
 * runs in three steps. GetPathCandidates picks the start tile plus every tile within ap distance
 * and marks them in the shared availableCandidates array. SetCost then relaxes step costs outward
 * from the start through GetNextCandidates, and SearchForTiles keeps the tiles whose final cost
 * fits the budget. Costs are written into the Cost property of the model's own tile objects, so
 * each search overwrites values left by the previous one.
 */
using System;
using System.Collections.Generic;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem.GameActions
{
    /// <summary>
    /// This class contains some help methods for commonly used functionality.
    /// </summary>
    public class ActionHelper
    {
        /// <summary>
        /// Indexed by tile id and rebuilt by GetPathCandidates on every search; GetNextCandidates
        /// reads it to keep expansion inside that search's candidate set.
        /// </summary>
        private bool[] availableCandidates;

        private static ActionHelper instance = null;
        /// <summary>
        /// Gets the instance of ActionHelper.
        /// </summary>
        /// <value>The instance of ActionHelper.</value>
        public static ActionHelper Instance
        {
            get
            {
                // Created lazily on first access and reused afterwards.
                if (instance == null)
                {
                    instance = new ActionHelper();
                }
                return instance;
            }
        }

        public ActionHelper()
        {
        }

        /// <summary>
        /// Gets the tiles from action response string.
        /// i.e.: Action response could be(tiles=1,2,3
        /// The method will return the GameTile instances of tiles with id 1,2 and 3.
        /// </summary>
        /// <returns>The tiles.</returns>
        /// <param name="tileStr">Tile string.</param>
        public List<GameTileModel> GetTiles(string tileStr)
        {
            GameModel model = Combat.Model;
            string[] tileIds = new string[0];
            List<GameTileModel> tiles = new List<GameTileModel>();
            // An empty string leaves tileIds empty, so the result is an empty list rather than a
            // parse failure.
            if (tileStr != "")
            {
                tileIds = tileStr.Split(new char[1] { ',' });
            }
            foreach (string tileString in tileIds)
            {
                // A bad entry is logged and skipped instead of aborting the whole list, e.g.
                // "1,x,3" yields tiles 1 and 3.
                try
                {
                    int tileId = Convert.ToInt32(tileString);
                    GameTileModel tile = model.GetTile(tileId);
                    if (tile == null)
                    {
                        throw new Exception("Tile not found with id: " + tileString);
                    }
                    tiles.Add(tile);
                }
                catch (Exception e)
                {
                    Logging.Log(LogLevel.DEBUG_ERROR, "Wrong tile id: " + tileString + " --> " + e.Message);
                }
            }
            return tiles;
        }

        /// <summary>
        /// Checks the result events for ActionIllegalEvent.
        /// </summary>
        /// <returns><c>true</c>, if <see cref="GarroTix.NetworkedCombatSystem.GameActions.ActionIllegalEvent"/> has been found, <c>false</c> otherwise.</returns>
        /// <param name="resultEvents">Result events list.</param>
        public bool HasIllegalEvent(List<IResultEvent> resultEvents)
        {
            foreach (IResultEvent resultEvent in resultEvents)
            {
                if (resultEvent is ActionIllegalEvent)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///  Returns a list of tiles that can be reached from the given start tile with a given
        ///  action points.
        /// </summary>
        /// <returns>The for tiles.</returns>
        /// <param name="model">model instance.</param>
        /// <param name="ap">Action points.</param>
        /// <param name="startTile">Start tile.</param>
        /// <param name="checkAvailable">Callback method that can check tile avaliability for passing and for target</param>
        /// <param name="tileCosts">Dictionary with tile costs for tiles.</param>
        public List<int> SearchForTiles(GameModel model, int ap, GameTileModel startTile, TileAvailabilityDelegate checkAvailable, out Dictionary<int, int> tileCosts)
        {
            // The start tile is always element 0 with cost 0, which is why SetCost starts from
            // candidates[0].
            List<GameTileModel> candidates = GetPathCandidates(model, startTile, ap);
            SetCost(model, candidates[0], checkAvailable);
            List<int> availableTiles = new List<int>();
            tileCosts = new Dictionary<int, int>();
            foreach (GameTileModel candidate in candidates)
            {
                // Candidates the relaxation never reached keep int.MaxValue and drop out here
                // together with the start tile.
                if (candidate.Cost <= ap && candidate != startTile)
                {
                    availableTiles.Add(candidate.Id);
                    tileCosts[candidate.Id] = candidate.Cost;
                }
            }
            return availableTiles;
        }

        public List<int> SearchForTiles(GameModel model, int ap, GameTileModel startTile, out Dictionary<int, int> tileCosts)
        {
            // A null callback makes GetNextCandidates fall back on IsFree for passability.
            return SearchForTiles(model, ap, startTile, null, out tileCosts);
        }

        private List<GameTileModel> GetPathCandidates(GameModel model, GameTileModel startTile, int ap)
        {
            // Sized M*N, which assumes every tile id lies in 0..M*N-1.
            availableCandidates = new bool[model.Grid.M * model.Grid.N];
            int i;
            for (i = 0; i < availableCandidates.Length; ++i)
                availableCandidates[i] = false;
            List<GameTileModel> candidates = new List<GameTileModel>();
            startTile.Cost = 0;
            candidates.Add(startTile);
            availableCandidates[startTile.Id] = true;
            foreach (GameTileModel tile in model.Grid.Tiles)
            {
                int distance = tile.Distance(startTile);
                // Distance 0 excludes the start tile, which is already added; tiles beyond ap can
                // never be affordable and are left unmarked, so the search never steps onto them.
                if (distance != 0 && distance <= ap)
                {
                    // The int.MaxValue sentinel lets the first real path cost always win the
                    // comparison in SetCost.
                    tile.Cost = int.MaxValue;
                    availableCandidates[tile.Id] = true;
                    candidates.Add(tile);
                }
            }
            return candidates;
        }

        private void SetCost(GameModel model, GameTileModel startCandidate, TileAvailabilityDelegate checkAvailable)
        {
            List<GameTileModel> next = GetNextCandidates(model, startCandidate, checkAvailable);
            foreach (GameTileModel candidate in next)
            {
                // Costs only decrease, so the recursion ends; a tile is expanded again whenever a
                // cheaper route to it appears.
                int cost = GetCost(startCandidate, candidate);
                if (cost < candidate.Cost)
                {
                    candidate.Cost = cost;
                    SetCost(model, candidate, checkAvailable);
                }
            }
        }

        private int GetCost(GameTileModel startCandidate, GameTileModel candidate)
        {
            // The step cost is rounded to an integer before it is added, e.g. a step of 1.4 from a
            // tile at cost 2 gives 3.
            return startCandidate.Cost +
                Convert.ToInt32(Math.Round(GamePathNode.GetCost(startCandidate, candidate)));
        }

        private List<GameTileModel> GetNextCandidates(GameModel model, GameTileModel candidate, TileAvailabilityDelegate checkAvailable)
        {
            GameTileModel gameTile = candidate;
            List<GameTileModel> nextCandidates = new List<GameTileModel>();

            // Visits the eight surrounding tiles, including diagonals, skipping the centre.
            for (int i = -1; i < 2; i++)
                for (int j = -1; j < 2; j++)
                {
                    if (i == 0 && j == 0) continue;
                    GameTileModel nextTile = model.GetTile(gameTile.IPos + i, gameTile.JPos + j);
                    if (nextTile == null) continue;
                    // Limits expansion to tiles marked by GetPathCandidates in the current search.
                    if (!availableCandidates[nextTile.Id]) continue;
                    if (checkAvailable == null)
                    {
                        if (!nextTile.IsFree()) continue;
                    }
                    else
                    {
                        if (!checkAvailable(nextTile)) continue;
                    }
                    // Even a free, marked neighbour is skipped if the current tile does not grant
                    // access to it.
                    if (!gameTile.IsAccessible(nextTile)) continue;
                    nextCandidates.Add(nextTile);
                }
            return nextCandidates;
        }
    }

}
