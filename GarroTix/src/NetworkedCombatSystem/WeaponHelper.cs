using System.Collections.Generic;


namespace GarroTix.NetworkedCombatSystem
{
    public static class WeaponHelper
    {
        /// <summary>
        /// Line of fire is taken from the unit's current tile.
        /// </summary>
        public static bool IsShotPossible(GameUnit unit, GameTileModel tileModel)
        {
            return WeaponHelper.IsShotPossible(unit.SafeTile, tileModel);
        }

        public static bool IsBehindCover(GameUnit unit, GameTileModel tileModel)
        {
            return WeaponHelper.IsBehindCover(unit.SafeTile, tileModel);
        }

        /// <summary>
        /// Checks if a target tile is in cover loaction towards given tile.
        /// </summary>
        /// <param name="tile1">Tile to look up from</param>
        /// <param name="tile2">Target tile to look up</param>
        /// <returns>True if target tile is behind a wall with the right orientation or beghind a LowCover</returns>
        public static bool IsBehindCover(GameTileModel tile1, GameTileModel tile2)
        {
            bool lowCover;
            return IsBehindCover(tile1, tile2, out lowCover);
        }

        /// <summary>
        /// Checks if a target tile is in cover loaction towards given tile.
        /// </summary>
        /// <param name="tile1">Tile to look up from</param>
        /// <param name="tile2">Target tile to look up</param>
        /// <param name="lowCover">True if the cover found is a low cover</param>
        /// <returns>True if target tile is behind a wall with the right orientation or beghind a LowCover</returns>
        public static bool IsBehindCover(GameTileModel tile1, GameTileModel tile2, out bool lowCover)
        {
            lowCover = false;
            if (tile1 == tile2)
                return false;                       // there is no cover against itself

            if (tile1 == null || tile2 == null)
                return false;

            // Every direction tolerated between the two tiles is tested. The first wall that gives
            // cover decides, and it sets lowCover.
            List<UnitDirections> dirs = tile1.GetTolerantDirections(tile2);
            foreach (UnitDirections dir in dirs)
            {
                int wallNum = GameTileModel.GetWallNumber(dir);
                if (tile1.TestWallCover(wallNum, out lowCover)) // <- here wall is tested if it even blocks the shot
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decided only by grid coordinates, through the shared ShotFinder.
        /// </summary>
        public static bool IsShotPossible(GameTileModel tile1, GameTileModel tile2)
        {
            return ShotFinder.Instance.MayIShoot(
                tile1.IPos,
                tile1.JPos,
                tile2.IPos,
                tile2.JPos);
        }

    }
}
