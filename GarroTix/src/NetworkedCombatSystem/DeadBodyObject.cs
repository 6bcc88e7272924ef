/*
 * Holds the unit class, prefab and death animation name of a fallen unit as a level object, and
 * carries them through the attribute Hashtable under the keys "unit", "prefab" and "anim"
 * alongside the base level object attributes. GetAttributes writes all three; SetAttributes reads
 * each key only when it is present, so a missing key leaves the current value in place.
 */
using System.Collections;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// This class defines a dead body object of a certain unit class,
    /// with the unit's prefab and the name of its animation.
    /// </summary>
    [System.Serializable]
    public class DeadBodyObject : LevelObject
    {
        protected string unitClass = "";
        protected string unitPrefab = "";
        /// <summary>
        /// Kept until SetAttributes finds an "anim" key; a Hashtable lookup of an absent key yields
        /// null, which the null checks skip.
        /// </summary>
        protected string animationName = "death-default";

        public DeadBodyObject() : base() { }

        public DeadBodyObject(GameTileModel tile) : base(tile) { }

        #region Properties

        public string UnitClass
        {
            get { return unitClass; }
            set { unitClass = value; }
        }

        public string UnitPrefab
        {
            get { return unitPrefab; }
            set { unitPrefab = value; }
        }

        public string AnimationName
        {
            get { return animationName; }
            set { animationName = value; }
        }

        #endregion

        public override Hashtable GetAttributes()
        {
            // Starts from the base attributes so the level object's own keys travel with the
            // body's.
            Hashtable data = base.GetAttributes();
            data["unit"] = unitClass;
            data["anim"] = animationName;
            data["prefab"] = unitPrefab;
            return data;
        }

        public override void SetAttributes(Hashtable data, bool editorMode)
        {
            base.SetAttributes(data, editorMode);
            if (data["unit"] != null) unitClass = (string)data["unit"];
            if (data["prefab"] != null) unitPrefab = (string)data["prefab"];
            if (data["anim"] != null) animationName = (string)data["anim"];
        }
    }
}
