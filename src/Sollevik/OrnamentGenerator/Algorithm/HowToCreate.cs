using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class HowToCreate :BasicAlgorithm
    {
        public float Radius = 5.0f;
        public float Value_a = 5.0f;
        public float Value_b = 5.0f;
        public float Value_c = 5.0f;

        public override void Initialize(OrnamentCrystal Generator)
        {

        }

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            TransRotScale Result = new TransRotScale();

            Result.Position.x = Mathf.Cos(I * Value_a);
            Result.Position.y = Mathf.Cos(I * Value_b) + Mathf.Cos(I * Value_c);
            // At I = 0 every cosine is 1, so the point is (1, 2, 1), which the defaults scale to
            // (5, 10, 5).
            Result.Position.z = (Mathf.Cos(I * Value_b) - Mathf.Cos(I * Value_c)) + Mathf.Cos(I * Value_a);

            Result.Position = Result.Position * Radius;

            Result.EulerRotation = new Vector3(0 ,0 ,0);
            // The factor lies in [-1, 1]: copies vanish where it is 0 and are mirrored where it is
            // negative.
            Result.Scale = Result.Scale * Mathf.Cos(I * Value_a);

            return Result;
        }
    }
}
