/*
 * Small geometry helpers that work on the x/z plane of Unity vectors. They provide a
 * point-in-polygon test, a conversion of 3D points to 2D, a rotation about the y axis and a flat
 * distance.
 */
using System;
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem
{
    public static class GridHelper
    {
        public static bool IsPointInPolygon(Vector2 p, Vector2[] poly)
        {
            Vector2 p1; Vector2 p2;
            bool inside = false;

            // A polygon with fewer than three points never contains the point.
            if (poly.Length < 3)
            {
                return inside;
            }

            var oldPoint = new Vector2(poly[poly.Length - 1].x, poly[poly.Length - 1].y);
            for (var i = 0; i < poly.Length; i++)
            {
                var newPoint = new Vector2(poly[i].x, poly[i].y);
                if (newPoint.x > oldPoint.x)
                {
                    p1 = oldPoint;
                    p2 = newPoint;
                }
                else
                {
                    p1 = newPoint;
                    p2 = oldPoint;
                }
                // Even-odd rule: each edge that spans p.x and passes above p flips inside. p1 and
                // p2 are ordered by x so the cross-product sign test reads the same for either
                // edge direction, and a vertical edge never passes the span test.
                if ((newPoint.x < p.x) == (p.x <= oldPoint.x)
                    && (p.y - p1.y) * (p2.x - p1.x)
                    < (p2.y - p1.y) * (p.x - p1.x))
                {
                    inside = !inside;
                }
                oldPoint = newPoint;
            }

            return inside;
        }

        public static Vector2[] VectorArray3To2(Vector3[] ar)
        {
            var ret = new Vector2[ar.Length];
            for (var i = 0; i < ar.Length; i++)
            {
                ret[i] = new Vector2(ar[i].x, ar[i].z);
            }
            return ret;
        }

        public static Vector3 rotatePoint(Vector3 point, float angle)
        {
            // The angle is in degrees, and y is dropped to 0. Example: (1,5,0) at 90 degrees gives
            // about (0,0,1).
            var arad = angle * (float)Math.PI / 180;
            var xpos = (Mathf.Cos(arad) * point.x) - (Mathf.Sin(arad) * point.z);
            var zpos = (Mathf.Sin(arad) * point.x) + (Mathf.Cos(arad) * point.z);
            return new Vector3(xpos, 0, zpos);
        }

        public static float Distance(Vector3 p1, Vector3 p2)
        {            
            // Ignores y, so two points at different heights with the same x and z are 0 apart.
            return Vector2.Distance(new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z));
        }
    }
}
