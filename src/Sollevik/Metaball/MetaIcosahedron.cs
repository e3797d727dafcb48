/*
 * Evaluates one of several polyhedral or fractal distance shapes as a metaball field. The
 * constructor copies the centre, rotation, strengths, a Radius scaled by local scale x, and
 * special values whose meaning depends on the variant chosen by SpecialValue_F. EvaluateCellValue
 * rotates the offset, computes a distance d in the chosen branch, and returns max(0, InitialValue
 * - d) * FinalMultiplier. sabs, smin and smax all smooth by SpecialValue_E, which therefore rounds
 * the polyhedra and the Fraktal folds.
 */
using UnityEngine;

using Unity.Mathematics;

namespace Sollevik.Metaball {
    public struct MetaIcosahedron {
        public enum PlatonicType { Icosahedron = -1, Dodecahedron = 1, Tetrahedron = 2, Fraktal = 3, MandelBulb = 4, MandelBox = 5, Bubble = 6 };

        public int OrderID;
        public float Center_X;
        public float Center_Y;
        public float Center_Z;
        public float InitialValue;
        public float FinalMultiplier;
        public float Radius;
        public Quaternion Rotation;

        public float SpecialValue_A;
        public float SpecialValue_B;
        public float SpecialValue_C;
        public float SpecialValue_D;
        public float SpecialValue_E;

        public PlatonicType PlatonicVariant;

        public MetaIcosahedron(MetaBall_GameObject container) {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            Rotation = container.generator.GetMetaRotation(container);
            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;
            Vector3 scale = container.transform.localScale;
            Radius = container.Radius * scale.x;


            SpecialValue_A = container.SpecialValue_A;
            SpecialValue_B = container.SpecialValue_B;
            SpecialValue_C = container.SpecialValue_C;
            SpecialValue_D = container.SpecialValue_D;
            SpecialValue_E = container.SpecialValue_E;
            // The float is truncated toward zero, so -1 picks Icosahedron. 0, or any value with no
            // enum case, leaves d at 0 and the field at InitialValue * FinalMultiplier everywhere.
            PlatonicVariant = (PlatonicType)(int)container.SpecialValue_F;

            OrderID = 0;
        }

        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z) {
            Vector3 posDC = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            posDC = Rotation * posDC;

            Pos_X = posDC.x;
            Pos_Y = posDC.y;
            Pos_Z = posDC.z;

            float d = 0;

            switch (PlatonicVariant) {
                case PlatonicType.Icosahedron: {
                    // For SpecialValue_A = 5 this gives (√5 + 1) / 2 ≈ 1.618. Each dot with c and
                    // its two cyclic swizzles is a face-plane distance of the mirrored point, and
                    // smax starting from 0 keeps the largest.
                    var ico = (Mathf.Sqrt(SpecialValue_A) * 0.5f) + 0.5f;
                    var c = (float3)new Vector3(ico, 1 / ico, 0).normalized;
                    var ret = 0.0f;
                    var p = new float3(sabs(Pos_X), sabs(Pos_Y), sabs(Pos_Z));

                    ret = smax(ret, Vector3.Dot(p, c));
                    ret = smax(ret, Vector3.Dot(p, c.yzx));
                    ret = smax(ret, Vector3.Dot(p, c.zxy));

                    // An extra plane normal, normalised from B, C and D, adds one more face family
                    // to the same max.
                    var c2 = new Vector3(SpecialValue_B, SpecialValue_C, SpecialValue_D).normalized;
                    ret = smax(ret, Vector3.Dot(p, c2));

                    d = ret - Radius;
                    break;
                }
                case PlatonicType.Dodecahedron: {
                    var ico = (Mathf.Sqrt(SpecialValue_A) * 0.5f) + 0.5f;
                    var c = math.normalize(new float3(ico, 1, 0));
                    var ret = 0.0f;
                    var p = new float3(sabs(Pos_X), sabs(Pos_Y), sabs(Pos_Z));

                    ret = smax(ret, Vector3.Dot(p, c));
                    ret = smax(ret, Vector3.Dot(p, c.yzx));
                    ret = smax(ret, Vector3.Dot(p, c.zxy));
                    d = ret - Radius;
                    break;
                }
                case PlatonicType.Tetrahedron: {
                    var p = new float3(Pos_X, Pos_Y, Pos_Z);
                    var ret = (math.max(math.abs(p.x + p.y) - p.z, math.abs(p.x - p.y) + p.z) - 1) / math.sqrt(3);
                    d = ret - Radius;
                    break;
                }
                case PlatonicType.Fraktal: {
                    // Scaling by 1 / Radius makes Radius the shape size. The float counter runs
                    // while below SpecialValue_C, so C = 2.5 gives three passes.
                    var p = new float3(Pos_X, Pos_Y, Pos_Z) * (1f / Radius);

                    var paras = new float2(SpecialValue_A, SpecialValue_B);
                    var n = new float3(0.707f, 0.707f, 0.0f);
                    var rotfloat1 = rotate(paras.x);
                    var rotfloat2 = rotate(paras.y);
                    for (float i = 0.0f; i < SpecialValue_C; i++) {
                        p.xz = math.mul(p.xz, rotfloat1);
                        p.xy = math.mul(p.xy, rotfloat2);

                        // Smoothly reflects the side where dot(p, n) is negative across the plane
                        // through the origin with normal n. With E at or below 0, smin(0, x) is
                        // exactly min(0, x).
                        p -= smin(0, math.dot(p, n)) * n * 2;
                        n = n.zxx;

                        p -= smin(0, math.dot(p, n)) * n * 2;
                        n = n.zxz;

                        p -= smin(0, math.dot(p, n)) * n * 2;
                        // The swizzles cycle n through (0,0.707,0.707), (0.707,0,0.707) and back
                        // to its start, so every pass folds across the same three planes.
                        n = n.xxy;

                        p *= 1.5f;
                        p += -0.25f;
                    }

                    d = math.length(p) + SpecialValue_D;
                    break;
                }
                case PlatonicType.MandelBulb: {
                    var p = new float3(Pos_X, Pos_Y, Pos_Z) * (1f / Radius);
                    d = MandelBulb(p);
                    break;
                }
                case PlatonicType.MandelBox: {
                    var p = new float3(Pos_X, Pos_Y, Pos_Z) * (1f / Radius);
                    d = MandelBox(p);
                    break;
                }
                case PlatonicType.Bubble: {
                    var p = new float3(Pos_X, Pos_Y, Pos_Z) * (1f / Radius);
                    d = BubbleFractal(p);
                    break;
                }
            }

            float ReturnValue = InitialValue - d;

            return Mathf.Max(0, ReturnValue) * FinalMultiplier;
        }

        float sabs(float p) {
            return Mathf.Sqrt((p * p) + Mathf.Max(0, SpecialValue_E));
        }
        float smin(float a, float b) {
            return (a + b - sabs(a - b)) * 0.5f;
        }
        /// <summary>
        /// With SpecialValue_E at or below 0 this is exactly max(a, b). For example, smax(0, -2) =
        /// (-2 + 2) / 2 = 0.
        /// </summary>
        float smax(float a, float b) {
            return (a + b + sabs(a - b)) * 0.5f;
        }

        float2x2 rotate(float a) {
            var c = math.cos(a);
            var s = math.sin(a);
            // Builds a 2×2 rotation for an angle in radians, applied with math.mul to the xz and
            // xy pairs in the Fraktal loop.
            return new float2x2(c, -s, s, c);
        }

        public float MandelBox(float3 pos) {
            var minRadius = 0.25f;
            var fixedRadius = SpecialValue_A;
            var scale = SpecialValue_B;

            var mrr = math.clamp(minRadius, 0.000000001f, 1.0f);

            // w starts at 1 and is multiplied by |fixedRadius| / mrr each pass. It tracks the
            // running scale that divides the final length.
            var sss = new float4(fixedRadius, fixedRadius, fixedRadius, math.abs(fixedRadius)) / mrr;
            var aaa = math.abs(fixedRadius - 1);
            var c = math.pow(math.abs(fixedRadius), -9);

            var p = new float4(pos * scale, 1);
            var p0 = p;

            for (var i = 0; i < SpecialValue_C; i++) {
                p.xyz = math.clamp(p.xyz, -1, 1) * 2 - p.xyz;
                var r2 = math.dot(p.xyz, p.xyz);
                // The sphere fold scales by max(mrr / r2, mrr) capped at 1. With mrr 0.25, r2 of
                // 0.2 gives 1, r2 of 0.5 gives 0.5, and r2 of 2 gives 0.25.
                p *= math.clamp(math.max(mrr / r2, mrr), 0.0f, 1.0f);
                p = p * sss + p0;
            }
            return ((math.length(p.xyz) - aaa) / p.w - c) + SpecialValue_D;
        }

        public float MandelBulb(float3 pos) {
            float3 z = pos;
            var dr = 1.0f;
            var r = 0.0f;
            var power = SpecialValue_A;

            for (var i = 0; i < SpecialValue_C; i++) {
                r = math.length(z);
                if (r > 1.5) break;

                // A point at the origin has r zero and stays there; its angle is taken as 0.
                var theta = r > 0 ? math.acos(z.z / r) : 0;
                var phi = math.atan2(z.y, z.x);
                // dr tracks the derivative of the power map and later divides r·log(r). Orbits
                // that pass radius 1.5 stop the loop early.
                dr = math.pow(r, power - 1.0f) * power * dr + 1.0f;

                var zr = math.pow(r, power);
                theta = theta * power;
                phi = phi * power;

                // The point is raised to the power in spherical form: the radius becomes r^power,
                // both angles are multiplied by power, and the original point is added back.
                z = pos + zr * new float3(math.sin(theta) * math.cos(phi), math.sin(phi) * math.sin(theta), math.cos(theta));
            }

            // r * log(r) goes to 0 with r, so an r of 0 (the origin, or a loop that never runs) adds 0.
            return (0.5f + SpecialValue_E) * (r > 0 ? math.log(r) * r : 0) / dr + SpecialValue_D;
        }

        public float BubbleFractal(float3 p) {
            p *= SpecialValue_A;

            float k = 1;

            for (int i = 0; i < SpecialValue_C; i++) {
                // Wraps each coordinate into [-1, 1) with SpecialValue_B as an offset. For
                // example, p.x 3 with B 0 gives -1 + 2·frac(1.5) = 0.
                p = -1f + 2f * math.frac(0.5f * p + SpecialValue_B);

                float r = math.dot(p, p);

                var factor = SpecialValue_E / r;
                p *= factor;
                // k collects the product of all inversion factors, so the final |p.y| is divided
                // back to the input scale.
                k *= factor;
            }
            return 0.25f * math.abs(p.y) / k + SpecialValue_D;
        }
    }
}
