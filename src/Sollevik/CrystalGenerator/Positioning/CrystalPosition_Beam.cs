using UnityEngine;
using Sollevik.Core.Math;

namespace Sollevik.CrystalGenerator.Positioning
{
    //Defines a cylinder in which new crystals are generated
    public partial class CrystalPosition_Beam : CrystalPosition
    {
        //Range the cylinder reaches in front of this object (local space)
        public float Range = 100;
        //Radius of the cylinder
        public float Boundary = 5f;

        //Additional random position spread added at the end
        public float Spread;

        /// <summary>
        /// Overriden preview method shows boundary circle of the cylinder and a preview
        /// where the next crystal could be generated.
        /// </summary>
        /// <param name="Generator"></param>
        public override void Preview(CrystalGenerator Generator)
        {
            // This runs the real raycast. A miss here also sets SuspendCrystalGeneration on the
            // generator, and each redraw consumes random numbers.
            Vector3 LocalCrystalPosition = CalculatePosition(Generator);

            float GenAngle = UnityEngine.Random.Range(0, 360);
            //Draw the inner range boundary ( circle )
            Gizmos.DrawWireSphere(LocalCrystalPosition + transform.position, Boundary / 100);
            //Calculate the projection of a point in range boundary
            Vector3 vectorProjRange = new Vector3(0, 0, 0);
            // The radius factor is uniform in 0..1, so samples are denser near the axis than at
            // the rim.
            Vector2 circlePoint = MathUtilities.kreisPosition(GenAngle) * Boundary * UnityEngine.Random.Range(0.0f, 1.0f);
            vectorProjRange.x += circlePoint.x;
            vectorProjRange.y += circlePoint.y;
            // Matrix times Vector3 converts to a Vector4 with w = 0. Only rotation and scale
            // apply, so transform.position is added separately.
            Vector3 worldpos = transform.localToWorldMatrix * vectorProjRange;

            //Calculate the projection of the range along the cylinder forward against the possible generation zone
            Vector3 vectorRangeProjZone = Vector3.zero;
            vectorRangeProjZone.z = Range;

            vectorRangeProjZone = transform.localToWorldMatrix * vectorRangeProjZone;

            Gizmos.color = Color.yellow;
            //Draw a line representing the axis of the cylinder
            Gizmos.DrawLine(transform.position, vectorRangeProjZone + transform.position);

            //Draw different lines representing possible generation areas

            Gizmos.color = Color.white;

            Gizmos.DrawLine(worldpos + transform.position, transform.position + LocalCrystalPosition);
            Gizmos.DrawMesh(Generator.CrystalShape, transform.position + LocalCrystalPosition, Quaternion.identity, Vector3.one * Generator.NewCrystalSize);


            for (int i = 0; i < 8; i++)
            {
                vectorProjRange = new Vector3(0, 0, 0);
                circlePoint = MathUtilities.kreisPosition(i * 45) * Boundary;
                vectorProjRange.x += circlePoint.x;
                vectorProjRange.y += circlePoint.y;
                // Eight rim lines at 45° steps. They use the generator's transform rather than
                // this component's.
                worldpos = Generator.transform.localToWorldMatrix * vectorProjRange;

                Gizmos.DrawLine(transform.position + worldpos, vectorRangeProjZone + worldpos + transform.position);
            }
        }
        /// <summary>
        /// Calculate crystal generation position
        /// </summary>
        /// <param name="Generator"></param>
        /// <returns></returns>
        public override Vector3 CalculatePosition(CrystalGenerator Generator)
        {
            if (Volume) return CalculateVolumePosition(Generator);
            // The int overload returns a whole number of degrees from 0 to 359.
            float GenAngle = UnityEngine.Random.Range(0, 360);
         
            //Calculate the projection of a point in range boundary
            Vector3 vectorProjRange = new Vector3(0, 0, 0);
            Vector2 circlePoint = MathUtilities.kreisPosition(GenAngle) * Boundary * UnityEngine.Random.Range(0.0f, 1.0f);
            vectorProjRange.x += circlePoint.x;
            vectorProjRange.y += circlePoint.y;
            // With w = 0 no translation applies. The generator position is added when building the
            // ray.
            Vector3 LocalRangeStart = Generator.transform.localToWorldMatrix * vectorProjRange;

            //Calculate the projection of the range along the cylinder forward against the possible generation zone
            Vector3 vectorRangeProjZone = vectorProjRange;
            vectorRangeProjZone.z = Range;

            Vector3 LocalRangeEnd = Generator.transform.localToWorldMatrix * vectorRangeProjZone;

            // Points along the generator's local forward axis. The raycast distance is Range in
            // world units, whatever the transform's scale.
            Ray ray = new Ray(LocalRangeStart + Generator.transform.position, LocalRangeEnd - LocalRangeStart);
            RaycastHit hit = new RaycastHit();

            //We raycast from crystal inner boundary to calculate the position of crystal
            if (!Physics.Raycast(ray, out hit, Range, Generator.CollisionLayer))
            {
                Generator.SuspendCrystalGeneration = true;
                return Vector3.zero;
            }
            //Calculate the local position of crystal inside of the generator gameobject
            return (hit.point - Generator.transform.position + new Vector3(Random.Range(-Spread, Spread), Random.Range(-Spread, Spread), Random.Range(-Spread, Spread)));
        }
    }
}
