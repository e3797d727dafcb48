using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Sphere_Wave : BasicAlgorithm
    {
        public float Radius = 5.0f;
        public float Step = 1.0f;
        public float ZStep = 0.036f;
        public float Ascension = 0.0f;
        public float WavePower = 0.0f;
        public float WaveModifierX = 0.0f;
        public float WaveModifierY = 0.0f;
        public float WaveModifierZ = 0.0f;

        public Vector3 RotationAdditor = new Vector3(0, 0, 0);

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            TransRotScale Result = new TransRotScale();

            float X = Mathf.Cos(I * Step) * Mathf.Sin(I * (ZStep / 36.0f)) * Radius;
            float Z = Mathf.Sin(I * Step) * Mathf.Sin(I * (ZStep / 36.0f)) * Radius;
            float Y = Mathf.Cos(I * (ZStep / 36.0f)) * Radius;

            // WaveModifierY drives z and WaveModifierZ drives height. With the zero defaults every
            // sine is 0, which leaves a plain sphere.
            Result.Position.x = X + (Mathf.Sin(I * WaveModifierX) * WavePower);
            Result.Position.z = Z + (Mathf.Sin(I * WaveModifierY) * WavePower);
            Result.Position.y = Y + (Mathf.Sin(I * WaveModifierZ) * WavePower);

            Result.EulerRotation = Quaternion.LookRotation(Result.Position).eulerAngles;

            Result.EulerRotation = Result.EulerRotation + RotationAdditor;

            return Result;
        }
    }
}
