using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    /// <summary>
    /// Circle traced in segments with MeshLineDensity interpolated meshes per segment; StarStep *
    /// Anti_Volatile scales the angular speed so points can jump across the circle and form star
    /// lines.
    /// </summary>
    public class Star : BasicAlgorithm
    {
        public float Radius = 5.0f;
        [Range(1, 360)]
        public int Step = 1;

        public float Ascension = 0.0f;
        public float StarStep = 1.0f;
        [Tooltip("Multiplies: Star Step. Small values like 0.01f allows finer adjustment of volatile values which makes the generator easier to controll")]
        public float Anti_Volatile = 1.0f;
        public int Ascension_Frequency = 1;

        [Range(1, 50)]
        public int MeshLineDensity = 10;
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
            // Starting at 1 makes the first mesh take the positive alternating offset.
            Alternator = 1;

            //Enables more line stroke generation -> However still about one interpolation per Mesh
            if (Generator != null)
            {
                //check if it is not too big
                if ((360 / Step) * MeshLineDensity < 2000)
                {
                    // Integer division: Step 7 gives 51 points, times density 10 gives 510 meshes.
                    // At 2000 or more the count is left unchanged.
                    Generator.MeshCount = (360 / Step) * MeshLineDensity;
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
            currentPosition.x = Mathf.Sin(Iteration) * Radius;
            currentPosition.z = Mathf.Cos(Iteration) * Radius;
            currentPosition.y = Ascension * Mathf.Sin(Iteration)* Mathf.Cos(Iteration);

            //Prepare for linear interpolation between this position and next.
            oldPosition = currentPosition;

            //Skip position calculation in next frame.
            count = MeshLineDensity;
        }

        //Which function to call when calculating the Result vector.
        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            // Depends on state carried between calls, so meshes must be generated sequentially
            // after Initialize.
            TransRotScale Result = new TransRotScale();

            //Update Iteration if necessary
            if (count >= MeshLineDensity)
            {
                //Update Iterator
                Iteration += Step * Mathf.Deg2Rad;

                //Calculate curve position
                currentPosition.x = Mathf.Sin(Iteration * StarStep * Anti_Volatile) * Radius;
                currentPosition.z = Mathf.Cos(Iteration * StarStep * Anti_Volatile) * Radius;
                // sin times cos gives half of sin(2x), so the height swings between plus and minus
                // half of Ascension.
                currentPosition.y = Ascension * Mathf.Sin(Iteration*Ascension_Frequency) * Mathf.Cos(Iteration*Ascension_Frequency);

                //No need to calculate it each and every frame, do it every once in a while
                step = currentPosition - oldPosition;

                count = 0;
            }

            Result.Position = oldPosition;
            // Moves one sub-step along the segment, so MeshLineDensity calls cover it fully.
            oldPosition += step / MeshLineDensity;

            //Apply some Yaw
            Result.EulerRotation.y = Quaternion.FromToRotation(Vector3.forward, step).eulerAngles.y + (RotationAlternator.y*Alternator);

            //Apply some Alternator;
            Result.EulerRotation.x += (Alternator * RotationAlternator.x);
            Result.EulerRotation.z += (Alternator * RotationAlternator.z);

            //Increase Mesh Count
            count++;

            //Apply some ascension;
            Result.Position.y += AscensionAlternator * Alternator;

            // Sign flip every call gives the zig-zag of rotation and height between neighbours.
            Alternator *= -1;

            //Return calculations
            return Result;
        }
    }
}
