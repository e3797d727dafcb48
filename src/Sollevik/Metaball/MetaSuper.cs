/*
 * Samples a superformula shape as a metaball field. The constructor maps the container's special
 * values into two parameter sets, one driven by the azimuth and one by the polar angle.
 * EvaluateCellValue returns 0 beyond Radius and evaluates both shape radii. It then subtracts the
 * squared distance over f1² + f2² from InitialValue, clamps at 0 and scales by FinalMultiplier.
 */
using UnityEngine;

namespace Sollevik.Metaball {
    public struct MetaSuper {
        public int OrderID;
        public float Center_X;
        public float Center_Y;
        public float Center_Z;
        public float InitialValue;
        /// <summary>
        /// Radius is both the cutoff radius and the size scale.
        /// </summary>
        public float Radius;

        public float FinalMultiplier;
        public float a1;
        public float b1;
        public float m1;
        public float n11;
        public float n21;
        public float n31;
        public float thetaOffset;
        public float r1Multiplier;

        public float a2;
        public float b2;
        public float m2;
        public float n12;
        public float n22;
        public float n32;
        public float phiOffset;
        public float r2Multiplier;

        public Quaternion Rotation;

        public MetaSuper(MetaBall_GameObject container) {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            Rotation = container.generator.GetMetaRotation(container);
            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;
            Radius = container.Radius;

            a1 = container.SpecialValue_A;
            b1 = container.SpecialValue_B;
            m1 = container.SpecialValue_C;
            n11 = container.SpecialValue_D;
            n21 = container.SpecialValue_E;
            n31 = container.SpecialValue_F;
            thetaOffset = container.SpecialValue_G;
            r1Multiplier = container.SpecialValue_P;

            a2 = container.SpecialValue_H;
            b2 = container.SpecialValue_I;
            m2 = container.SpecialValue_J;
            n12 = container.SpecialValue_K;
            n22 = container.SpecialValue_L;
            n32 = container.SpecialValue_M;
            phiOffset = container.SpecialValue_N;
            r2Multiplier = container.SpecialValue_O;


            OrderID = 0;
        }

        float superShape(float theta, float m, float n1, float n2, float n3, float a, float b) {
            // Computes (|cos(mθ/4)/a|^n2 + |sin(mθ/4)/b|^n3)^(-1/n1). With a = b = 1 and n1 = n2 =
            // n3 = 2 this is (cos² + sin²)^(-1/2) = 1 for any m, which is a circle.
            float res = Mathf.Pow(Mathf.Abs((1 / a) * Mathf.Cos(m * theta / 4)), n2);
            float res2 = Mathf.Abs((1 / b) * Mathf.Sin(m * theta / 4));
            res2 = Mathf.Pow(res2, n3);
            res2 = Mathf.Pow(res2 + res, -1 / n1);
            return res2;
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


            // The spherical cutoff is applied before any angle work, so nothing extends past
            // Radius even where the denominator would still allow a positive value.
            if (dist > Radius * Radius) {
                return 0;
            }

            float r = Mathf.Sqrt(dist);
            // theta is the azimuth in the XY plane and goes to the first shape; phi is the polar
            // angle from +Z. At the centre r is zero and z/r is not finite, so phi is taken as 0
            // there.
            float theta = Mathf.Atan2(y, x);
            float phi = r > 0 ? (float)System.Math.Acos(z / r) : 0;

            // Each shape radius is scaled by half of Radius and its own multiplier. Both
            // superShape results at 1, Radius 2 and multipliers 1 give f1 = f2 = 1.
            float f1 = superShape((theta + thetaOffset), m1, n11, n21, n31, a1, b1) * Radius / 2 * r1Multiplier;
            float f2 = superShape((phi + phiOffset), m2, n12, n22, n32, a2, b2) * Radius / 2 * r2Multiplier;

            // With f1 = f2 = 1 and InitialValue 1, a point at distance 1 gives 1 - 1/2 = 0.5, and
            // the value would reach 0 at distance √2.
            float ReturnValue = InitialValue - ((x * x) + (y * y) + (z * z)) / ((f1 * f1) + (f2 * f2));
            return Mathf.Max(0, ReturnValue) * FinalMultiplier;
        }
    }
}
