/*
 * Builds an octahedron-like field from a container. The constructor stores the centre, rotation,
 * strengths and a box size scaled by the object's local scale. EvaluateCellValue rotates the
 * offset, smooths each axis magnitude, and subtracts the sum of the per-axis ratios from
 * InitialValue.
 */
using UnityEngine;

namespace Sollevik.Metaball {
    public struct MetaDiamond {
        public int OrderID;
        public float Center_X;
        public float Center_Y;
        public float Center_Z;
        public float InitialValue;
        public float FinalMultiplier;
        public float BoxSize_X;
        public float BoxSize_Y;
        public float BoxSize_Z;
        public Quaternion Rotation;
        public float Roundness;

        public MetaDiamond(MetaBall_GameObject container) {
            Vector3 pos = container.generator.GetMetaPosition(container);
            Center_X = pos.x;
            Center_Y = pos.y;
            Center_Z = pos.z;
            Rotation = container.generator.GetMetaRotation(container);
            InitialValue = container.InitialValue;
            FinalMultiplier = container.FinalMultiplier;
            Vector3 scale = container.transform.localScale;
            BoxSize_X = container.BoxSize.x * scale.x;
            BoxSize_Y = container.BoxSize.y * scale.y;
            BoxSize_Z = container.BoxSize.z * scale.z;
            Roundness = container.SpecialValue_E;

            OrderID = 0;
        }

        public float EvaluateCellValue(float Pos_X, float Pos_Y, float Pos_Z) {
            Vector3 posDC = new Vector3(Pos_X - Center_X, Pos_Y - Center_Y, Pos_Z - Center_Z);
            posDC = Rotation * posDC;

            Pos_X = posDC.x;
            Pos_Y = posDC.y;
            Pos_Z = posDC.z;

            float posx = sabs(Pos_X);
            float posy = sabs(Pos_Y);
            float posz = sabs(Pos_Z);

            // Points past any box extent give 0 straight away. Inside, BoxSize 2 per axis,
            // Roundness 0 and point (1,0,0) give ratios 0.5 + 0 + 0, so InitialValue 1 yields 0.5
            // before FinalMultiplier.
            if (posx > BoxSize_X || posy > BoxSize_Y || posz > BoxSize_Z) {
                return 0;
            }

            float new_pos_x = posx / BoxSize_X;
            float new_pos_y = posy / BoxSize_Y;
            float new_pos_z = posz / BoxSize_Z;

            float ReturnValue = InitialValue - (new_pos_x + new_pos_y + new_pos_z);

            return Mathf.Max(0, ReturnValue) * FinalMultiplier;
        }

        /// <summary>
        /// This is a smooth absolute value. Roundness at or below 0 gives plain |p|. Roundness 0.04
        /// makes sabs(0) equal 0.2, which rounds the edges and lowers the value at the centre.
        /// </summary>
        float sabs(float p) {
            return Mathf.Sqrt(p * p + Mathf.Max(0, Roundness));
        }
    }
}
