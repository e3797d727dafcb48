/*
 * Picks crystal spawn points inside a sphere without any raycast. A random direction is sampled
 * within the angle limits and scaled to Boundary, then shortened by a random factor. Preview draws
 * the boundary, a crystal mesh at one sampled position and a fan of short lines marking the
 * allowed angle pairs.
 */
using Unity.Collections;
using Sollevik.Core.Math;
using UnityEngine;
using Unity.Mathematics;
using Sollevik.CrystalGenerator.Positioning;

namespace Sollevik.CrystalGenerator.Positioning
{
    public partial class
	CrystalPosition_RandomSphere : CrystalPosition
    {
        public Vector2 HitAngle_MIN = new Vector2(0, 0);
        public Vector2 HitAngle_MAX = new Vector2(360, 360);
        public float Boundary = 50f;
        public bool ApplyLocalRotation = false;

        public override void Preview(CrystalGenerator Generator)
        {
            Gizmos.DrawWireSphere(transform.position, Boundary);
            // Preview calls CalculatePosition, so each redraw uses up random values and shows a
            // new sample.
            Vector3 newposition =    CalculatePosition(Generator);
            Gizmos.DrawMesh(Generator.CrystalShape, transform.position + newposition, Quaternion.identity, Vector3.one * Generator.NewCrystalSize);


            Gizmos.color = new Color32(128, 200, 0, 128);
            for (int i = 0; i < 60; i++)
            {
                // a runs from 0° to 354° in 6° steps. With HitAngle_MAX.x at 90, only the 16
                // values from 0 to 90 pass the inclusive test.
                float a = (i*6);
                for (int j = 0; j < 60; j++)
                {
                    if (a >= HitAngle_MIN.x && a <= HitAngle_MAX.x)
                    {
                        float b = (j*6);
                        if (b >= HitAngle_MIN.y && b <= HitAngle_MAX.y)
                        {
                            Vector3 t = Sollevik.Core.Math.MathUtilities.spherePosition(a, b) * Boundary;
                            Gizmos.DrawLine(transform.position - (t / 20), transform.position);
                        }
                    }
               }
              
            }

            Gizmos.color = Color.white;
        }
        public Vector3 GetDirection()
        {
            float a = UnityEngine.Random.Range(HitAngle_MIN.x, HitAngle_MAX.x);
            float b = UnityEngine.Random.Range(HitAngle_MIN.y, HitAngle_MAX.y);
            Vector3 t = Sollevik.Core.Math.MathUtilities.spherePosition(a, b);

            // TransformDirection applies only this object's rotation, not its scale, before the
            // length is multiplied by Boundary.
            if (ApplyLocalRotation)
                return transform.TransformDirection(t) * Boundary;
            else
                return t * Boundary;
        }
        public override Vector3 CalculatePosition(CrystalGenerator Generator)
        {
            if (Volume) return CalculateVolumePosition(Generator);
            Vector3 direction = GetDirection();
             
            // Random.value lies in 0 to 1, so the point falls on the segment from the centre to
            // the sampled boundary point. A factor of 0.4 gives 0.4 of the sampled direction.
            return UnityEngine.Random.value *  direction;
        }

    }
}
