/*
 * Records painted positions as a list of points that is shared by reference with an attached Curve
 * and NativeCurve, so those curves lay out copies along whatever has been painted. PaintPoint
 * either drops points closer than MinDrawDistance to the last one or, in ConstantDistance mode,
 * fills the gap with evenly spaced waypoints. Clear starts a new list, hands it to both curves,
 * and zeroes the mesh counts of generators on the same GameObject.
 */
using UnityEngine;
using Sollevik.OrnamentGenerator.Algorithm;
using Sollevik.OrnamentGenerator.Native.Algorithm;
using System.Collections.Generic;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Curve_Painter : MonoBehaviour
    {
        public LayerMask CollisionLayer;
        public bool ConstantDistance = false;
        public bool Paint_2D = false;
        public bool PaintPlane_XY = false;
        public bool PaintPlane_XZ = false;
        public bool PaintPlane_YZ = false;
        /// <summary>
        /// Minimum gap in normal mode, where its sign is ignored; in ConstantDistance mode it is
        /// the exact spacing between points.
        /// </summary>
        public float MinDrawDistance = 0.5f;
        public Curve curve;
        public NativeCurve nativeCurve;
        [HideInInspector]
        public List<Vector3> Points;
        [HideInInspector]
        public Vector3 lastPoint;

        public void PaintPoint(Vector3 localPosition)
        {
            if (Points == null)
            {
                Points = new List<Vector3>();
            }

            // The curves lay out their copies along the recorded points themselves.
            if (curve) curve.Points = Points;
            // Both curves get the same list object, so the points appended below reach them
            // without another assignment.
            if (nativeCurve) nativeCurve.Points = Points;

            // The first point is always stored with no distance check.
            if (Points.Count == 0)
            {
                Points.Add(localPosition);
                return;
            }

            lastPoint = Points[Points.Count - 1];

            // Steps from the last point toward the input in fixed increments and drops the
            // remainder. For example, last (0,0,0), input (1.2,0,0) and spacing 0.5 add 0.5 and
            // 1.0; 1.5 overshoots, and the next call continues from 1.0.
            if (ConstantDistance && MinDrawDistance >0.01f)
            {
                Vector3 oldPos = lastPoint;
                Vector3 offset = localPosition - oldPos;
                float sqrDistance = offset.sqrMagnitude;
                Vector3 direction = (offset.normalized) * MinDrawDistance;

                // An input that is zero or too close to normalize gives a zero step, which would
                // otherwise never advance the loop.
                if (direction == Vector3.zero)
                {
                    return;
                }

                Vector3 WayPointPos = oldPos + direction;

                // Squared lengths are compared, so no square root is needed.
                while ((WayPointPos - oldPos).sqrMagnitude <= sqrDistance)
                {
                    Points.Add(WayPointPos);
                    WayPointPos += direction;
                }

                return;
            }


            if ((localPosition - lastPoint).magnitude < Mathf.Abs(MinDrawDistance))
            {
                return;
            }

            Points.Add(localPosition);
        }

        public void Clear()
        {
            // A fresh list replaces the old one, so both curves are given the new reference again.
            Points = new List<Vector3>();
            if (curve) curve.Points = Points;
            if (nativeCurve) nativeCurve.Points = Points;
            // Generators are looked up on this GameObject only; a missing one is simply skipped.
            var Gen = GetComponent<OrnamentGenerator.OrnamentCrystal>();

            if (Gen)
            {
                Gen.MeshCount = 0;
            }

            var natGen = GetComponent<OrnamentGenerator.Native.OrnamentGenerator_Native>();

            if (natGen)
            {
                natGen.TargetMeshCount = 0;
            }
        }
    }
}
