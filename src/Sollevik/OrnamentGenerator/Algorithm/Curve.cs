using UnityEngine;
using Sollevik.Core.Library.Controller;
using System.Collections.Generic;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    /// <summary>
    /// Places pieces along a drawn polyline by interpolating between consecutive stored points.
    /// </summary>
    public class Curve : BasicAlgorithm
    {
        public List<Vector3> Points;
        public bool MeshcountFit = false;
        public float ResolitionDistance = 1.0f;
        public float Step = 1.0f;

        public override void Initialize(OrnamentCrystal Generator)
        {
            if (Points == null)
            {
                Points = new List<Vector3>();
            }

            if(MeshcountFit)
            {
                // With MeshcountFit, one mesh per stored point, stepping the index by 1.
                Generator.MeshCount = Points.Count;
                Generator.IterStep = 1.0f;
            }

            // A negative Step falls back to 1; zero is kept and puts every piece on the first
            // point.
            if(Step < 0)
            {
                Step = 1.0f;
            }
        }

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            // Negative indices are mirrored so the modulo below never yields a negative list
            // index.
            I = Mathf.Abs(I);

            TransRotScale Result = new TransRotScale();

            // Fewer than two points gives nothing to interpolate between, so the piece sits at the
            // origin.
            if (Points.Count < 2)
            {
                Result.Position = new Vector3(0, 0, 0);
                return Result;
            }

            //Float value between two vertices
            float pointPosition = ((I * 100.0f) * Step) * ResolitionDistance;

            //Calculate beginning Index and end Index
            float firstIndex_f = (pointPosition) % Points.Count;

            //Cast to Integer
            int firstIndex_i = (int)firstIndex_f;
            // Wraps past the last point back to the first, so the curve is treated as closed; e.g.
            // with 4 points, pointPosition = 3.5 blends point 3 into point 0.
            int secondIndex_i = (firstIndex_i + 1) % Points.Count;

            //Get Reference to Vectors
            Vector3 firstPosition = Points[firstIndex_i];
            Vector3 secondPosition = Points[secondIndex_i];

            //Performs linear interpolation ontop of the existing curve
            //This will dynamic up the resolution so that the meshes are alway spaced out equally.
            Vector3 finalPos = Vector3.Lerp(firstPosition, secondPosition, pointPosition % 1.0f);

            //Result will be the local position, because we are inside a model
            Result.Position = Generator.transform.InverseTransformDirection(finalPos);

            return Result;
        }

    }
}
