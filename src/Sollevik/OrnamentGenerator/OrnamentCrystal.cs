using UnityEngine;
using UnityEngine.Rendering;
using Sollevik.OrnamentGenerator.Algorithm;

namespace Sollevik.OrnamentGenerator
{
    /// <summary>
    /// Lays out MeshCount copies of BasicShape with the BasicAlgorithm components on this object and
    /// combines them into the mesh of its MeshFilter.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class OrnamentCrystal : MonoBehaviour
    {
        public int MeshCount = 0;
        public float IterStep = 1;
        public Mesh BasicShape;

        Mesh pattern;

        //Create the pattern
        public void CreatePattern()
        {
            // Initialize runs first, because Star, MagicStar and Curve set MeshCount and IterStep
            // there.
            BasicAlgorithm[] algorithms = GetComponents<BasicAlgorithm>();
            for (int i = 0; i < algorithms.Length; i++)
            {
                algorithms[i].Initialize(this);
            }

            CombineInstance[] copies = new CombineInstance[MeshCount];
            for (int i = 0; i < MeshCount; i++)
            {
                // IterStep 1 gives 0.01 per copy. Algorithms run in component order, so the stateful
                // ones see their copies in sequence.
                float I = i * IterStep * 0.01f;
                TransRotScale copy = new TransRotScale();
                for (int a = 0; a < algorithms.Length; a++)
                {
                    TransRotScale result = algorithms[a].ApplyAlgorithm(I, this);
                    copy.Position += result.Position;
                    copy.EulerRotation += result.EulerRotation;
                    copy.Scale.Scale(result.Scale);
                }

                copies[i].mesh = BasicShape;
                copies[i].transform = Matrix4x4.TRS(copy.Position, Quaternion.Euler(copy.EulerRotation), copy.Scale);
            }

            if (pattern == null)
            {
                pattern = new Mesh();
                pattern.name = name + "_Pattern";
            }
            pattern.Clear();
            // 16 bit indices reach 65535 vertices.
            pattern.indexFormat = BasicShape.vertexCount * MeshCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            pattern.CombineMeshes(copies);
            GetComponent<MeshFilter>().sharedMesh = pattern;
        }
    }
}
