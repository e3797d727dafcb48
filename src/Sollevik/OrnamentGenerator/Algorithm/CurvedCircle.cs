using UnityEngine;
using Sollevik.Core.Library.Controller;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class CurvedCircle : BasicAlgorithm
    {
        public float Radius = 5.0f;
        public float Step = 1.0f;
        public float Ascension = 0.0f;
        public AnimationCurve curve = new AnimationCurve();
        public float curvepower = 1.0f;

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            float radius = Radius;
            // For example, a curve value of 0.5 turns Radius 5 into 2.5.
            radius *= curve.Evaluate(I * curvepower);

            TransRotScale Result = new TransRotScale();
            Result.Position.x = Mathf.Sin(I * Step) * radius;
            Result.Position.z = Mathf.Cos(I * Step) * radius;
            Result.Position.y = Ascension * I;

            return Result;
        }
    }
}
