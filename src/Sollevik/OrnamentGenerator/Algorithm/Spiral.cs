using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Spiral : BasicAlgorithm
    {
        public float Radius = 5.0f;
        public float Step = 1.0f;
        public float Ascension = 0.0f;
        public float SpiralPower = 0.0f;

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            float radius = Radius;
            // For example, Radius 5, SpiralPower 0.5 and I = 4 give radius 7; a negative
            // SpiralPower shrinks the spiral.
            radius += I * SpiralPower;

            TransRotScale Result = new TransRotScale();
            Result.Position.x = Mathf.Sin(I * Step) * radius;
            Result.Position.z = Mathf.Cos(I * Step) * radius;
            Result.Position.y = Ascension * I;

            return Result;
        }
    }
}
