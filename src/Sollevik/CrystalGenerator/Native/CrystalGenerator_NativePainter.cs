/*
 * Holds inspector settings with no behaviour of its own: a paint position, 2D plane toggles,
 * spread values, a paint speed and the native generator they target.
 */
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using Sollevik.Core.LMS;
using Sollevik.CrystalGenerator;

namespace Sollevik.CrystalGenerator.Native
{
    public class CrystalGenerator_NativePainter : MonoBehaviour
    {
        public Vector3 PaintPosition;
        public bool Paint_2D = false;
        public bool PaintPlane_XY;
        public bool PaintPlane_XZ;
        public bool PaintPlane_YZ;
        public float Spread = 5;
        public float ZSpread;
        /// <summary>
        /// Range clamps only the inspector slider; values assigned from code are not limited to
        /// 1–50.
        /// </summary>
        [Range(1,50)]
        public int PaintSpeed = 1;
        public CrystalGenerator_Native generator;
    }
}
