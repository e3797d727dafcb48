using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Line : BasicAlgorithm
    {
        public Vector3 Direction;
        public float Step = 1.0f;

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            TransRotScale Result = new TransRotScale();
            Result.Position.x += Direction.x * (I * Step);
            // Direction.y drives the z axis and Direction.z drives height.
            Result.Position.z += Direction.y * (I * Step);
            Result.Position.y += Direction.z * (I * Step);

            return Result;
        }
    }
}
