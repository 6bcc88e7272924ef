/*
 * Describes one wall on a tile side. Its type decides whether units can pass, whether shots are
 * blocked and which cover it gives, and its direction names the side. It round-trips through
 * SerializationHelper for binary serialization and through a "Type_Direction" string.
 * SwitchWallType cycles the type.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    [Serializable]
    public class TileWall : ISerializable
    {
        ////////////////////////////////////////////////////////////////
        // ATTRIBUTES //////////////////////////////////////////////////
        //

        TileWallType wallType = TileWallType.None;
        /// <summary>
        /// Defaults to North. Within this class only the direction constructor and
        /// FromSerializedString change it, since WallDirection has no setter.
        /// </summary>
        UnitDirections wallDirection = UnitDirections.North;

        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        //  CONSTRUCTORS ///////////////////////////////////////////////
        //

        protected TileWall(SerializationInfo info, StreamingContext context)
        {
            // Field values are restored by SerializationHelper, not read here by name, so this
            // must stay paired with the Serialize call in GetObjectData.
            SerializationHelper.Deserialize(this, info, context);
        }

        public TileWall() { }
        public TileWall(UnitDirections wallDirection) { this.wallDirection = wallDirection; }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // EVENT HANDLING //////////////////////////////////////////////
        //

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }
        //
        ////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////
        // PROPERTIES //////////////////////////////////////////////////
        //

        public TileWallType WallType { get { return wallType; } set { wallType = value; } }
        public UnitDirections WallDirection { get { return wallDirection; } }
        //
        ////////////////////////////////////////////////////////////////

        public bool IsPassable()
        {
            // Low cover can be walked through, high cover and solid walls cannot.
            return wallType == TileWallType.None || wallType == TileWallType.LowCover;
        }

        public bool IsShotBlocker()
        {
            // Only solid walls block shots; both kinds of cover let shots through.
            return wallType == TileWallType.Solid;
        }

        public bool IsCover()
        {
            return wallType == TileWallType.HighCover || wallType == TileWallType.LowCover;
        }

        public bool IsLowCover()
        {
            return wallType == TileWallType.LowCover;
        }

        public bool IsHiCover()
        {
            return wallType == TileWallType.HighCover;
        }

        /// <summary>
        /// Both fields are copied into a new instance, so changing the copy's type leaves this wall
        /// unchanged.
        /// </summary>
        public TileWall CreateCopy()
        {
            TileWall copy = new TileWall(wallDirection);
            copy.wallType = wallType;
            return copy;
        }


        /// <summary>
        /// Format is "Type_Direction", read back by FromSerializedString. It relies on neither enum
        /// name containing '_'.
        /// </summary>
        public string ToSerializedString()
        {
            // Example: a low cover wall facing North gives "LowCover_North".
            return WallType + "_" + WallDirection;
        }

        public void FromSerializedString(string str)
        {
            // A string without '_' leaves one part, and parts[1] then throws. Enum.Parse also
            // throws on a name the enum does not define.
            string[] parts = str.Split('_');
            wallType = (TileWallType)Enum.Parse(typeof(TileWallType), parts[0]);
            wallDirection = (UnitDirections)Enum.Parse(typeof(UnitDirections), parts[1]);
        }


        public void SwitchWallType()
        {

            // Steps to the next type and wraps to 0 after the last one. This assumes the enum
            // values are 0..n-1 with no gaps.
            int iType = (int)wallType;
            ++iType;
            // When the incremented value equals the number of defined types, the last type has
            // been passed and the cycle restarts at value 0.
            if (iType == Enum.GetValues(typeof(TileWallType)).Length)
            {
                iType = 0;
            }
            wallType = (TileWallType)iType;

        }

    }
}
