using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    /// <summary>
    /// Star-like rose curve: radius is Radius times a cosine of the angle, and MeshLineDensity
    /// meshes are interpolated between each pair of computed curve points.
    /// </summary>
    public class MagicStar : BasicAlgorithm
    {
        [SerializeField]
        public float Radius = 5.0f;
        public float Step = 1.0f;

        public float Ascension = 0.0f;
        public float StarStep = 1.0f;
        [Tooltip("Multiplies: Star Step. Small values like 0.01f allows finer adjustment of volatile values which makes the generator easier to controll")]
        public float Anti_Volatile = 1.0f;

        public float MagicValue_A = 1000.0f;
        public float MagicValue_B = 1000.0f;

        [Range(1, 50)]
        public int MeshLineDensity = 2;
        public Vector3 RotationAlternator = new Vector3(1, 1, 1);
        public float AscensionAlternator = 1.0f;

        private int count = 0;
        private Vector3 oldPosition;
        private Vector3 currentPosition;
        private Vector3 step;
        private float Iteration = 0.0f;

        [HideInInspector]
        public float Alternator = 0.0f;

        //Initialization Process for the calculation rules
        public override void Initialize(OrnamentCrystal Generator)
        {
            // Guards the division by MagicValue_A / 1000 in the curve formula.
            if (MagicValue_A == 0)
            {
                MagicValue_A = 1.0f;
            }

            Alternator = 1;

            //Enables more line stroke generation -> However still about one interpolation per Mesh
            if (Generator != null)
            {
                //check if it is not too big
                if ((int)(360 / Step) * MeshLineDensity < 5000)
                {
                    // One curve point per Step degrees over a full turn, times MeshLineDensity
                    // meshes per segment; e.g. Step 1 with density 2 gives 720. At 5000 or more
                    // the count is left unchanged.
                    Generator.MeshCount = (int)(360 / Step) * MeshLineDensity;
                }

                //Clamp to minimum of 1
                if (Generator.MeshCount <= 0)
                {
                    Generator.MeshCount = 1;
                }
            }

            //Initialize Counter and Iteration value.
            Iteration = 0.0f;

            //Calculate curve position
            float angle = Iteration * StarStep * Anti_Volatile;
            float Bump = 0.0f;
            // The cosine frequency is MagicValue_B * 0.1 / (MagicValue_A / 1000); with both at
            // 1000 it is 100 times the angle.
            float k = Mathf.Cos((angle * MagicValue_B * 0.1f) / (MagicValue_A / 1000.0f));

            Bump = Radius * k;

            currentPosition.x = Bump * Mathf.Cos(angle);
            currentPosition.z = Bump * Mathf.Sin(angle);
            currentPosition.y = Ascension * (k);

            //Prepare for linear interpolation between this position and next.
            oldPosition = currentPosition;

            //Skip position calculation in next frame.
            count = MeshLineDensity;
        }

        //Which function to call when calculating the Result vector.
        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            // State is carried between calls, so meshes must be requested in order, once each,
            // after Initialize.
            TransRotScale Result = new TransRotScale();

            //Update Iteration if necessary
            if (count >= MeshLineDensity)
            {
                //Update Iterator
                Iteration += Step * Mathf.Deg2Rad;

                //Calculate curve position
                float angle = Iteration * StarStep * Anti_Volatile;
                float Bump = 0.0f;
                float k = Mathf.Cos((angle * MagicValue_B *0.1f )/(MagicValue_A / 1000.0f));

                Bump = Radius * k;

                currentPosition.x = Bump * Mathf.Cos(angle);
                currentPosition.z = Bump * Mathf.Sin(angle);
                currentPosition.y = Ascension * (k);

                //No need to calculate it each and every frame, do it every once in a while
                step = currentPosition - oldPosition;

                count = 0;
            }

            Result.Position = oldPosition;
            // Advances the start position by one sub-step; after MeshLineDensity calls it reaches
            // the current curve point.
            oldPosition += step / MeshLineDensity;

            //Apply some Yaw
            Result.EulerRotation.y = Quaternion.FromToRotation(Vector3.forward, step).eulerAngles.y + (RotationAlternator.y * Alternator);

            //Apply some Alternator;
            Result.EulerRotation.x += (Alternator * RotationAlternator.x);
            Result.EulerRotation.z += (Alternator * RotationAlternator.z);

            //Increase Mesh Count
            count++;

            //Apply some ascension;
            Result.Position.y += AscensionAlternator * Alternator;

            // Flips the sign each call, so the rotation and height offsets zig-zag between
            // neighbouring meshes.
            Alternator *= -1;

            //Return calculations
            return Result;
        }
    }

}
