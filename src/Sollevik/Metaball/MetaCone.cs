/*
 * Builds a cone-shaped field sample from a metaball container. The constructor copies the centre,
 * rotation, strength values and special values into fields. EvaluateCellValue then maps a world
 * point to a non-negative value. It moves the point into the cone's frame, picks one of two
 * signed-distance formulas by ConeVariant, and turns the distance d into max(0, InitialValue - d)
 * * FinalMultiplier. The struct holds no other state, so samples can be taken in any order once it
 * is built.
 */
using UnityEngine;

using Unity.Mathematics;

namespace Sollevik.Metaball {
    public struct MetaCone {
        public enum ConeType {SphericalCone = 0, CappedCone = 1 };

        public int OrderID;
        public float Center_X;
        public float Center_Y;
        public float Center_Z;
        public float InitialValue;
        public float FinalMultiplier;
        public float Radius_1;
        public float Radius_2;
        public float ConeLength;
        public float PolygonShape;
        public ConeType ConeVariant;
        public Quaternion Rotation;
        public float Roundness;

        public MetaCone(MetaBall_GameObject container) {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            Rotation = container.generator.GetMetaRotation(container);
            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;

            Radius_1 = container.SpecialValue_A; 
            Radius_2 = container.SpecialValue_B;
            ConeLength = container.SpecialValue_C;
            Roundness = container.SpecialValue_E;
            PolygonShape = container.SpecialValue_D;

            // The float is truncated toward zero before the cast, so 1.9 selects CappedCone. A
            // value matching neither case leaves d at 0 in EvaluateCellValue, giving InitialValue
            // * FinalMultiplier everywhere.
            ConeVariant = (ConeType)(int)container.SpecialValue_F;

            OrderID = 0;
        }

        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z) {
            Vector3 posDC = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            // Both distance formulas put the cone axis along local +Z, from the origin to
            // ConeLength, so the offset from the centre is rotated by Rotation first.
            posDC = Rotation * posDC;

            Pos_X = posDC.x;
            Pos_Y = posDC.y;
            Pos_Z = posDC.z;

            float d = 0;

            switch (ConeVariant) {
                case ConeType.SphericalCone:
                    d = SphericalCone(Pos_X, Pos_Y, Pos_Z);
                    break;
                case ConeType.CappedCone:
                    var ra = Radius_1;
                    var rb = Radius_2;
                    var length = ConeLength;
                    d = sdCappedCone(new float3(Pos_X, Pos_Y, Pos_Z), new float3(0, 0, 0), new float3(0, 0, length), ra, rb);
                    break;
            }

            // d is negative inside the surface, so inside points exceed InitialValue. With
            // InitialValue 1, d 0.25 gives 0.75, and any d of 1 or more is clamped to 0.
            float ReturnValue = InitialValue - d;

            return Mathf.Max(0, ReturnValue) * FinalMultiplier;
        }

        float SphericalCone(float Pos_X, float Pos_Y, float Pos_Z) {
            Vector3 A = new Vector3(0, 0, 0);
            Vector3 B = new Vector3(0, 0, ConeLength);
            float ra = Radius_1;
            float rb = Radius_2;

            var p = new Vector3(Pos_X, Pos_Y, Pos_Z);


            var ba = B - A;
            var pa = p - A;

            var baba = Vector3.Dot(ba, ba);

            var a = ra - rb;

            var x2 = baba - a * a;
            var y2 = 1.0f / baba;

            var paba = Vector3.Dot(pa, ba);
            var rapaba = paba - baba;

            var papapa = Vector3.Dot(pa * baba - ba * paba, pa * baba - ba * paba);

            var den1 = paba * paba * baba;
            var den2 = rapaba * rapaba * baba;
            var den3 = Mathf.Sign(a) * a * a * papapa;

            float t = 0;


            // These are the three nearest-feature cases of a rounded cone with a sphere of radius
            // ra at A and rb at B. This branch picks the B end sphere, the next one the A end
            // sphere, and the last one the sloped side joining them.
            if (Mathf.Sign(rapaba) * x2 * den2 > den3) {
                t = Mathf.Sqrt(papapa + den2) * y2 - rb;
            }
            else if (Mathf.Sign(paba) * x2 * den1 < den3) {
                t = Mathf.Sqrt(papapa + den1) * y2 - ra;
            }
            else {
                t = (Mathf.Sqrt(papapa * x2 * y2) + paba * a) * y2 - ra;
            }

            return t;
        }


        float sdCappedCone(float3 p, float3 a, float3 b, float ra, float rb) {
            float rba = rb - ra;
            float baba = math.dot(b - a, b - a);
            float papa = math.dot(p - a, p - a);
            float paba = math.dot(p - a, b - a) / baba;
            float x = math.sqrt(papa - paba * paba * baba);
            float cax = math.max(0.0f, x - ((paba < 0.5f) ? ra : rb));
            float cay = math.abs(paba - 0.5f) - 0.5f;
            float k2 = rba * rba + baba;
            float f = math.clamp((rba * (x - ra) + paba * baba) / k2, 0.0f, 1.0f);
            float cbx = x - ra - f * rba;
            float cby = paba - f;
            // The sign is negative only when the point lies both inside the slanted side and
            // between the two flat caps, so the result is a signed distance that is zero on the
            // surface.
            float s = (cbx < 0.0f && cay < 0.0f) ? -1.0f : 1.0f;
            return s * math.sqrt(math.min(cax * cax + cay * cay * baba, cbx * cbx + cby * cby * baba));
        }
    }
}
