/*
 * Lays copies out on a grid, one cell per ApplyAlgorithm call, filling rows of length row and
 * moving to the next row each time the column counter wraps. Initialize must run first: it resets
 * both counters and replaces zero spacing or modulo values with 1, so the divisions and modulos
 * below stay defined. Each cell can be shifted, is lifted by the two curves, and is then rotated
 * by PatternOrientation.
 */
using UnityEngine;


namespace Sollevik.OrnamentGenerator.Algorithm
{
    public class Box : BasicAlgorithm
    {
        public AnimationCurve Ascension_X = new AnimationCurve();
        public AnimationCurve Ascension_Y = new AnimationCurve();

        public float Space_X;
        public float Space_Y;
        public float Ascension;
        public float CurvePower = 1f;
        public bool autosquare;
        public int row = 1;
        public Vector3 PatternOrientation;
        public Vector2 Shift = new Vector2(0f, 0f);
        public Vector2Int ShiftModulo = new Vector2Int(2, 2);

        int x;
        int y;

        public override void Initialize(OrnamentCrystal Generator)
        {
            if (Generator != null && autosquare)
            {
                // With autosquare, 10 meshes give row 3, because the square root is truncated.
                row = (int)Mathf.Sqrt(Generator.MeshCount);
            }

            if (row <= 0)
            {
                row = 1;
            }

            y = 0;
            x = 0;

            if (Space_X == 0)
            {
                Space_X = 1f;
            }

            if (Space_Y == 0)
            {
                Space_Y = 1f;
            }

            if (ShiftModulo.x == 0)
            {
                ShiftModulo.x = 1;
            }

            if (ShiftModulo.y == 0)
            {
                ShiftModulo.y = 1;
            }
        }

        public override TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            // This is also true on the first call, when x is 0, so the first cell already lands on
            // y = 1 and rows count from 1.
            if (x % row == 0)
            {
                y += 1;
                x = 0;
            }

            var data = new TransRotScale();

            data.Position.x = (x * Space_X) - ((row - 1) * Space_X) / 2f;
            // Example: row 3, Space_Y 1 and y 1 give z = 1 − 2 = −1.
            data.Position.z = (y * Space_Y) - ((row + 1) * Space_Y) / 2f;

            if (x % ShiftModulo.x == 0)
            {
                data.Position.z += (Shift.x);
            }

            if (y % ShiftModulo.y == 0)
            {
                data.Position.x += (Shift.y);
            }

            float asc_X = Ascension_X.Evaluate((CurvePower * (x * Space_X + Space_X / 2)) / (row * Space_X)) - 1;
            float asc_Y = Ascension_Y.Evaluate((CurvePower * (y * Space_Y - Space_Y / 2)) / (row * Space_Y)) - 1;
            data.Position.y = Ascension * (asc_X * asc_Y) * 10;

            x++;

            data.Position = Quaternion.Euler(PatternOrientation) * data.Position;

            return data;
        }
    }
}
