/*
 * Base component for placement algorithms; the default Initialize does nothing and ApplyAlgorithm
 * returns a default TransRotScale, which subclasses override to place each copy.
 */
using UnityEngine;

namespace Sollevik.OrnamentGenerator.Algorithm
{
    [System.Serializable]
    [AddComponentMenu("AlgoMesh/Algorithms/")]
    public class BasicAlgorithm : MonoBehaviour
    {
        public virtual void Initialize(OrnamentCrystal Generator)
        {
        }

        public virtual TransRotScale ApplyAlgorithm(float I, OrnamentCrystal Generator)
        {
            return new TransRotScale();
        }

        public void DrawInspector()
        {
        }
    }
}
