using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Circle : BasicAlgorithm
    {
        /// <summary>
        /// StartAngle and Step are radians because they go straight into Mathf.Sin and Mathf.Cos;
        /// with the defaults, I = 0 puts the first copy at (0, 0, Radius).
        /// </summary>
        public float StartAngle = 0.0f;
        public float Ascension = 0.0f;
        public bool RotateToCenter = false;
        public bool RotateToTransformCenter = false;
        public bool RotateToCenterFixed = false;

        public Vector3 RotateToCenter_Offset = Vector3.zero;
        public Vector3 eulerRotation = Vector3.zero;
        public bool OrientationXY = false;
        public bool OrientationZY = false;

        public float Radius = 5.0f;
        public float Step = 1.0f;
        public Vector3 alignInfluence = Vector3.one;
        /// <summary>
        /// CircularPower scales x and z separately; for example (1, 0.5) turns the circle into an
        /// ellipse half as deep along z.
        /// </summary>
        public Vector2 CircularPower = Vector2.one;

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            TransRotScale Result = new TransRotScale();

            //Local Position Calculation
            Result.Position.x = Mathf.Sin(StartAngle + (I * Step)) * Radius * CircularPower.x;
            Result.Position.z = Mathf.Cos(StartAngle + (I * Step)) * Radius * CircularPower.y;
            Result.Position.y = Ascension * I;

            //Orientation Alignment Calculation
            if (OrientationXY)
            {
                // When both orientation flags are set, the swaps stack: XY moves the height into
                // z, and ZY then swaps x with the new y.
                float SwapElement = Result.Position.z;
                Result.Position.z = Result.Position.y;
                Result.Position.y = SwapElement;
            }

            if (OrientationZY)
            {
                float SwapElement = Result.Position.x;
                Result.Position.x = Result.Position.y;
                Result.Position.y = SwapElement;
            }

            //Local rotation call
            if (RotateToCenter)
            {
                // Aims the copy along its own offset position, away from the centre, with the
                // component's forward axis as up; alignInfluence then scales each Euler angle.
                Vector3 LookRotation = Quaternion.LookRotation((Result.Position + RotateToCenter_Offset), transform.forward).eulerAngles;
                LookRotation.Scale(alignInfluence);
                Result.EulerRotation = LookRotation;
            }

            if (RotateToTransformCenter)
            {
                Quaternion centerRot = Generator.transform.rotation;

                // Aims from the copy toward RotateToCenter_Offset, so copies face inward. Any flag
                // checked later overwrites this.
                Vector3 LookRotation = Quaternion.LookRotation(RotateToCenter_Offset - Result.Position).eulerAngles;
                Result.EulerRotation = LookRotation;
                if (I == 0.0f)
                {
                    Result.EulerRotation += new Vector3(0, 0, 0);
                }
            }

            if (RotateToCenterFixed)
            {
                // eulerRotation is multiplied in as a local turn after the look rotation. The
                // early return skips the addition below, so it is not applied twice.
                Vector3 LookRotation = (Quaternion.LookRotation((Result.Position + RotateToCenter_Offset), transform.forward) * Quaternion.Euler(eulerRotation)).eulerAngles;
                LookRotation.Scale(alignInfluence);
                Result.EulerRotation = LookRotation;
                return Result;
            }

            // In every other case eulerRotation is added to the Euler angles; when no rotation
            // flag is set, it is the whole rotation.
            Result.EulerRotation += eulerRotation;

            return Result;
        }
    }
}
