/*
 * Models a door between two tiles by switching the same wall index on its own tile and on
 * SecondTile between Solid and None. Use opens it only when CanBeOpened accepts the unit and
 * otherwise reports an ObjectLockedEvent; Reset closes an open door and reports an
 * ObjectResetEvent. Active is true while the door is closed and false while it is open. CanBeUsed
 * needs an active door and a unit standing beside the door wall and facing it. The wall name and
 * open state round-trip through the attribute Hashtable, and in game mode loading rebuilds the
 * walls from that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem.Model;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// This class defines a door: according to the door's
    /// state, it either blocks the passability of level's walls
    /// (closed door), or gives away accessibility (opened door).
    ///
    /// This class also handles Door Locks - states when
    /// the door is locked until it is used with the correct
    /// key object (KeyId == Key's Id)
    /// </summary>
    [Serializable]
    public class Door : LevelObject, IEditorObjectAttributes
    {
        protected bool open = false;
        protected string wallName = "";

        public Door() : base() { }

        public Door(GameTileModel tile) : base(tile) { }

        #region Properties

        /// <summary>
        /// Reuses the inherited direction field as the index into each tile's Walls list: 0 north,
        /// 1 east, 2 south, 3 west.
        /// </summary>
        public int WallNumber
        {
            get
            {
                return direction;
            }
        }

        public bool IsOpen
        {
            get
            {
                return open;
            }
        }

        /// <summary>
        /// Picks the partner tile from WallNumber: walls 0 and 2 take the tile at j + 1, and any
        /// other wall takes the tile at i + 1. For a door at (3, 4) with WallNumber 1 that is (4,
        /// 4). UnitCanUse treats a null partner as unusable.
        /// </summary>
        public virtual GameTileModel SecondTile
        {
            get {
                GameModel model = Combat.Model;
                GameTileModel tile = Tile;
                if (WallNumber == 0 || WallNumber == 2)
                {
                    return model.GetTile(tile.IPos, tile.JPos + 1);
                } 
                else return model.GetTile(tile.IPos + 1, tile.JPos);
            }
        }

        public bool Open
        {
            get
            {
                return this.open;
            }
        }

        public override bool CustomUse
        {
            get
            {
                return true;
            }
        }

        public string WallName
        {
            get { return wallName; }
            set { wallName = value; }
        }

        #endregion

        public override bool Use(GameUnit unit, List<IResultEvent> resultEvents)
        {
            // An open door returns false without adding any event, so only a closed door that
            // refuses the unit produces ObjectLockedEvent.
            if (open) return false;
            if (this.CanBeOpened(unit))
            {
                // Unlock runs before the walls open, and this is the only path on which Use
                // returns true.
                Unlock(unit);
                OpenTheDoor();
                return true;
            }
            resultEvents.Add(new ObjectLockedEvent(unit, this, KeyId));
            return false;
        }

        public override bool Reset(GameUnit unit, List<IResultEvent> resultEvents)
        {
            // Resetting a door that is already closed does nothing and adds no event.
            if (!open) return false;
            
            CloseTheDoor();
            resultEvents.Add(new ObjectResetEvent(unit, this));
            return true;
        }

        private void OpenTheDoor()
        {
            Tile.Walls[WallNumber].WallType = TileWallType.None;
            SecondTile.Walls[WallNumber].WallType = TileWallType.None;
            open = true;
            Active = false;
        }

        private void CloseTheDoor()
        {
            // The walls are made Solid first, then the door becomes active again so CanBeUsed can
            // let a unit reopen it.
            LockWalls();
            open = false;
            Active = true;
        }

        private void LockWalls()
        {
            Tile.Walls[WallNumber].WallType = TileWallType.Solid;
            SecondTile.Walls[WallNumber].WallType = TileWallType.Solid;
        }

        public override bool CanBeUsed(GameUnit unit, UnitDirections dir)
        {
            if (!active)
            {
                return false;
            }

            // A unit with no facing direction can never use a door, because UnitCanUse matches the
            // facing against a wall direction.
            if (dir == UnitDirections.None)
            {
                return false;
            }

            GameTileModel tile1 = Tile;
            GameTileModel tile2 = SecondTile;
            // Either door tile qualifies, so a unit may stand on the door's own tile, on
            // SecondTile, or across the wall from either one.
            return UnitCanUse(unit, tile1, dir) || UnitCanUse(unit, tile2, dir);
        }

        private bool UnitCanUse(GameUnit unit, GameTileModel tile, UnitDirections dir)
        {
            if (tile == null) return false;
            // The unit's SafeTile is compared by Id, not by reference.
            GameTileModel sp = unit.SafeTile;
            if (sp.Id == tile.Id)
            {
                // On the same tile the unit must face the door's wall; for WallNumber 1 that is
                // East.
                return UnitFacesTheWall(dir, this.WallNumber);
            }

            GameTileModel otherTile = tile.GetTileThroughWall(this.WallNumber);
            // From the tile across the wall the unit must face back toward the door. With
            // WallNumber 1, a unit on the tile east of the door tile has to face West, the
            // direction of opposite wall 3.
            return ((otherTile != null) && (sp.Id == otherTile.Id) && UnitFacesTheWall(dir, GameTileModel.GetOppositeWallNumber(this.WallNumber)));
        }

        private bool UnitFacesTheWall(UnitDirections dir, int num)
        {
            return dir == GameTileModel.GetWallDirection(num);
        }

        public override Hashtable GetAttributes()
        {
            Hashtable data = base.GetAttributes();
            data["wallName"] = wallName;
            // The open state is stored as bool.ToString text, "True" or "False", which
            // Convert.ToBoolean parses back in SetAttributes.
            data["open"] = IsOpen.ToString();
            return data;
        }

        public override void SetAttributes(Hashtable data, bool editorMode)
        {
            base.SetAttributes(data, editorMode);
            if (data["wallName"] != null) WallName = (string)data["wallName"];
            // Any text other than a boolean string makes Convert.ToBoolean throw a
            // FormatException.
            if (data["open"] != null) open = Convert.ToBoolean((string)data["open"]);
            // In game mode the walls follow the door, so a saved open door opens the level's
            // closed walls; the editor keeps its own wall setup.
            if ((!editorMode) && (!IsOpen)) LockWalls();
            else if (!editorMode) OpenTheDoor();
        }
    }
}
