/*
 * Maps grid coordinates (i, j) to local offsets for placing cells. The base class gives zero
 * offsets and angles. The hex and square subclasses scale the position and rotate it by the given
 * angle through GridHelper.rotatePoint.
 */
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem
{
    public class GridLayout
    {
        public GridLayout()
        {

        }

        public virtual Vector3 GetOffset(int i, int j, float angle, float scale)
        {
            return Vector3.zero;
        }

        /// <summary>
        /// No class here overrides this, so every layout shown adds no per-cell angle.
        /// </summary>
        public virtual float GetAngleOffset(int i, int j)
        {
            return 0f;
        }
    }

    public class HexGridLayout : GridLayout
    {
        public HexGridLayout()
            : base()
        {

        }

        public override Vector3 GetOffset(int i, int j, float angle, float scale)
        {
            // Odd rows are shifted by half a column, since 0.866 is half of 1.732 (about √3/2
            // against √3). Rows are 1.5 apart. Example: i=1, j=0, scale 1 gives (1.5, 0, 0.866)
            // before rotation.
            float off = (i % 2 != 0) ? 0.866f * scale : 0.0f;
            Vector3 v = new Vector3(i * 1.5f * scale, 0, j * 1.732f * scale + off);
            return GridHelper.rotatePoint(v, angle);
        }
    }

    public class SquareGridLayout : GridLayout
    {
        public SquareGridLayout()
            : base()
        {

        }

        public override Vector3 GetOffset(int i, int j, float angle, float scale)
        {
            // Cell spacing equals scale on both axes. Example: i=2, j=3 and scale 2 give (4, 0, 6)
            // before rotation.
            Vector3 v = new Vector3(i * scale, 0, j * scale);
            return GridHelper.rotatePoint(v, angle);
        }
    }

}
