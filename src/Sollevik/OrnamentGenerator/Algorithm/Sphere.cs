using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Sphere : BasicAlgorithm
    {
        public float Radius = 5.0f;
        public float Step = 1.0f;
        public float ZStep = 0.036f;
        public float Ascension = 0.0f;

        public Vector3 RotationAdditor = new Vector3(0,0,0);

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            TransRotScale Result = new TransRotScale();

            // At I = 0 the point is (0, Radius, 0), the top pole.
            Result.Position.x = Mathf.Cos(I * Step) * Radius * Mathf.Sin(I * (ZStep / 36.0f));
            Result.Position.z = Mathf.Sin(I * Step) * Radius * Mathf.Sin(I * (ZStep / 36.0f));
            Result.Position.y = Mathf.Cos(I * (ZStep / 36.0f)) * Radius;

            // When Radius is 0 the position is the zero vector, so LookRotation is skipped and the
            // rotation keeps its default before the offset is added.
            if (Radius != 0)
            {
                Result.EulerRotation = Quaternion.LookRotation(Result.Position).eulerAngles;
            }

            Result.EulerRotation += RotationAdditor;

            return Result;
        }
    }
}
