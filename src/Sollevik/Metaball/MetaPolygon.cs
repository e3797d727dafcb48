/*
 * Produces an extruded polygon field. A sphere of Radius bounds it, a polygon-radius function sets
 * the cross-section in XY, and a quadratic falloff along Z plus a hard Z cutoff shape the ends.
 * The result is InitialValue minus the radial and Z terms, clamped at 0 and scaled by
 * FinalMultiplier.
 */
using UnityEngine;

namespace Sollevik.Metaball {
    public struct MetaPolygon {
        public int OrderID;
        public float Center_X;
        public float Center_Y;
        public float Center_Z;
        public float InitialValue;
        public float Radius;

        public float FinalMultiplier;
        public Vector3 AxisMultiplier;
        public float n11;
        public float n21;
        public float factor1;
        public float factor2;

        public float n12;
        public float n22;
        public float n32;
        public float height;

        public Quaternion Rotation;

        public MetaPolygon(MetaBall_GameObject container) {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            Rotation = container.generator.GetMetaRotation(container);
            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;
            Radius = container.Radius;

            n11 = container.SpecialValue_A;
            n21 = container.SpecialValue_B;

            n12 = container.SpecialValue_C;
            n22 = container.SpecialValue_D;
            n32 = container.SpecialValue_E;

            factor1 = container.SpecialValue_F;
            factor2 = container.SpecialValue_G;

            height = container.Height;
            AxisMultiplier = container.AxisMultiplier;

            OrderID = 0;
        }

        float superShape(float theta, float edges, float n2) {
            float m = edges;
            float n2super = n2;
            // With n2 = 0 the asin of the sine is a triangle wave, so a stays within ±π/edges and
            // 1/cos(a) is the radius of a polygon with that many edges and inradius 1. For 4 edges
            // it runs from 1 at a side's middle to 1/cos(π/4) ≈ 1.414 at a corner. n2 = 1 swaps in
            // the plain sine, which rounds the corners.
            float a = 2 / m * (Mathf.Asin(Mathf.Sin(m / 2 * theta)) * (1 - n2super) + Mathf.Sin(m / 2 * theta) * n2super);
            return 1 / Mathf.Cos(a);
        }

        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z) {
            Vector3 posDC = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            posDC = Rotation * posDC;

            Pos_X = posDC.x;
            Pos_Y = posDC.y;
            Pos_Z = posDC.z;

            float x = Pos_X;
            float y = Pos_Y;
            float z = Pos_Z;

            float dist = x * x + y * y + z * z;

            if (dist > Radius * Radius) {
                return 0;
            }

            x *= AxisMultiplier.x;
            y *= AxisMultiplier.y;
            z *= AxisMultiplier.z;

            float theta = Mathf.Atan2(y, x);

            float f1 = superShape(theta * factor2 + factor1, n11, n21) * Radius * 0.5f;
            float f2 = 0;

            float zDist = Mathf.Abs(Pos_Z * height);
            // The Z falloff starts at n12 - n22 and grows as a square. With n12 1, n22 0.5 and
            // zDist 0.75, s is 0.25 and 0.0625 / 0.25 = 0.25 is subtracted; the term reaches 1 at
            // zDist = n12.
            var s = Mathf.Max(0, zDist - (n12 - n22));
            float f = s * s;

            var r = n22 * n22;

            // f2 is 0, so the radial term is (x² + y²) / f1², which equals 1 on the polygon edge.
            float ReturnValue = (InitialValue - ((x * x) + (y * y)) / ((f1 * f1) + (f2 * f2)));
            ReturnValue -= f / r;

            if (zDist > n32) {
                ReturnValue = 0;
            }

            return Mathf.Max(0, ReturnValue) * FinalMultiplier;
        }
    }
}
