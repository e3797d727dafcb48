using UnityEngine;
using Sollevik.Core.Math;

namespace Sollevik.CrystalGenerator.Positioning
{
    //Defines a crystal area in form of a box
    public partial class CrystalPosition_Box : CrystalPosition
    {
        //The size of the boundary
        public Vector3 BOX_Size = new Vector3(20, 20, 100);
        public float Spread;

        /// <summary>
        /// Overriden preview method shows area of generation in form of a box
        /// and generated position for a new crystal.
        /// </summary>
        /// <param name="Generator"></param>
        public override void Preview(CrystalGenerator Generator)
        {
            // This performs the real raycast, so a miss during preview also suspends generation on
            // the generator.
            Vector3 LocalCrystalPosition = CalculatePosition(Generator);

            // The box is drawn in local space, starting at the origin and reaching BOX_Size.z
            // forward, hence the centre at z/2. The matrix is reset before DrawMesh because the
            // mesh position is in world space.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.DrawWireCube(new Vector3(0, 0, BOX_Size.z / 2), BOX_Size);

            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.DrawMesh(Generator.CrystalShape, transform.position + LocalCrystalPosition, Quaternion.identity, Vector3.one * Generator.NewCrystalSize);

            //Calculate the projection of a point in range boundary
            Vector3 vectorProjRange = new Vector3(0, 0, 0);
            // The start point is uniform over the box's back face, within ±half the size on x and
            // y.
            vectorProjRange.x += BOX_Size.x * UnityEngine.Random.Range(-0.5f, +0.5f);
            vectorProjRange.y += BOX_Size.y * UnityEngine.Random.Range(-0.5f, +0.5f);
            Vector3 worldpos = transform.localToWorldMatrix * vectorProjRange;
            //Calculate the projection of the range along the box forward against the possible generation zone
            Vector3 vectorRangeProjZone = Vector3.zero;
            vectorRangeProjZone.z = BOX_Size.z;
            vectorRangeProjZone = transform.localToWorldMatrix * vectorRangeProjZone;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, vectorRangeProjZone + transform.position);
            //Draw different lines representing possible generation areas

            Gizmos.color = Color.white;

            Gizmos.DrawLine(worldpos + transform.position, transform.position + LocalCrystalPosition);
        }
        /// <summary>
        /// Calculate crystal generation position
        /// </summary>
        /// <param name="Generator"></param>
        /// <returns></returns>
        public override Vector3 CalculatePosition(CrystalGenerator Generator)
        {
            if (Volume) return CalculateVolumePosition(Generator);
            //Calculate the projection of a point in range boundary
            Vector3 vectorProjRange = new Vector3(0, 0, 0);
            vectorProjRange.x += BOX_Size.x * UnityEngine.Random.Range(-0.5f, +0.5f);
            vectorProjRange.y += BOX_Size.y * UnityEngine.Random.Range(-0.5f, +0.5f);
            // With w = 0 only rotation and scale apply. The generator position is added when
            // building the ray.
            Vector3 LocalRangeStart = Generator.transform.localToWorldMatrix * vectorProjRange;
            //Calculate the projection of the range along the box forward against the possible generation zone
            Vector3 vectorRangeProjZone = vectorProjRange;
            vectorRangeProjZone.z = BOX_Size.z;

            Vector3 LocalRangeEnd = Generator.transform.localToWorldMatrix * vectorRangeProjZone;

            Ray ray = new Ray(LocalRangeStart + Generator.transform.position, LocalRangeEnd - LocalRangeStart);
            RaycastHit hit = new RaycastHit();

            //We raycast from crystal inner boundary to calculate the position of crystal
            if (!Physics.Raycast(ray, out hit, BOX_Size.z, Generator.CollisionLayer))
            {
                // A miss flags the generator and returns zero, which is indistinguishable from a
                // real origin position.
                Generator.SuspendCrystalGeneration = true;
                return Vector3.zero;
            }
            //Calculate the local position of crystal inside of the generator gameobject
            return (hit.point - Generator.transform.position + new Vector3(Random.Range(-Spread, Spread), Random.Range(-Spread, Spread), Random.Range(-Spread, Spread)));
        }
    }
}
