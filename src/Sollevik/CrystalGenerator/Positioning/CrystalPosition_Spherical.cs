/*
 * Finds crystal spawn points by casting a ray through a random direction within the angle limits.
 * The hit point, taken relative to the generator's position, plus a random per-axis spread becomes
 * the crystal position. Inward rays start at the sampled boundary point and point back toward the
 * centre, while outward rays start at the centre and point opposite the sampled direction. With
 * SelfOnly, only hits on this object's own hierarchy, on its own layer, count. A miss sets the
 * generator's SuspendCrystalGeneration flag, so that call adds no crystal.
 */
using Unity.Collections;
using Sollevik.Core.Math;
using UnityEngine;
using Unity.Mathematics;
using Sollevik.CrystalGenerator.Positioning;
using System.Linq;

namespace Sollevik.CrystalGenerator.Positioning
{
    public enum SphericalType { Invard, Outward, Surface }

    public partial class CrystalPosition_Spherical : CrystalPosition
    {
        public Vector2 HitAngle_MIN = new Vector2(0, 0);
        public Vector2 HitAngle_MAX = new Vector2(360, 360);
        public float Boundary = 50f;
        public SphericalType PositionType = SphericalType.Outward;
        public bool ApplyLocalRotation = false;
        public float Spread;
        public bool SelfOnly = false;

        public override void Preview(CrystalGenerator Generator)
        {
            Gizmos.DrawWireSphere(transform.position, Boundary);

            Vector3 newposition = CalculatePosition(Generator);
            Gizmos.DrawMesh(Generator.CrystalShape, transform.position + newposition, Quaternion.identity, Vector3.one * Generator.NewCrystalSize);



            Gizmos.color = new Color32(128, 200, 0, 128);
            for (int i = 0; i < 60; i++)
            {
                float a = (i * 6);
                for (int j = 0; j < 60; j++)
                {
                    if (a >= HitAngle_MIN.x && a <= HitAngle_MAX.x)
                    {
                        float b = (j * 6);
                        if (b >= HitAngle_MIN.y && b <= HitAngle_MAX.y)
                        {
                            Vector3 t = Sollevik.Core.Math.MathUtilities.spherePosition(a, b) * Boundary;
                            Gizmos.DrawLine(transform.position - (t / 20), transform.position);
                        }
                    }
                }

            }

            Gizmos.color = Color.white;


            // For Invard, both ends come from fresh random samples, so the line shows one possible
            // ray and need not meet the mesh drawn above.
            if (PositionType == SphericalType.Invard)
                Gizmos.DrawLine(transform.position + GetDirection(), transform.position + CalculatePosition(Generator));
            if (PositionType == SphericalType.Outward)
                Gizmos.DrawLine(transform.position, transform.position + newposition);

        }
        public Vector3 GetDirection()
        {
            float a = UnityEngine.Random.Range(HitAngle_MIN.x, HitAngle_MAX.x);
            float b = UnityEngine.Random.Range(HitAngle_MIN.y, HitAngle_MAX.y);
            Vector3 t = Sollevik.Core.Math.MathUtilities.spherePosition(a, b);

            if (ApplyLocalRotation)
                return transform.TransformDirection(t) * Boundary;
            else
                return t * Boundary;
        }
        public override Vector3 CalculatePosition(CrystalGenerator Generator)
        {
            // Surface: a point on the MaxSize sphere, the crystal pointing to the centre, no raycast.
            if (PositionType == SphericalType.Surface) return CalculateSurfacePosition(Generator);
            if (SelfOnly && Generator.Crystals == null)
                return Vector3.zero;

            Vector3 direction = GetDirection();
            Ray ray = new Ray();

            // Ray normalizes its direction, so the factor of 10 does not change the cast, and the
            // cast length is limited by Boundary below.
            if (PositionType == SphericalType.Invard)
                ray = new Ray(Generator.transform.position + direction, -direction * 10);

            if (PositionType == SphericalType.Outward)
                ray = new Ray(Generator.transform.position, -direction * 10);



            Vector3 positionoffset = new Vector3();
            RaycastHit hit = new RaycastHit();
            if (SelfOnly)
            {
                // The first crystal, at CrystalCount 0, is placed at the centre without a cast and
                // without suspending generation.
                if (Generator.CrystalCount == 0)
                    return Vector3.zero;

                int layerMask = 1 << gameObject.layer;
                bool pass = false;
                // Hits are sorted nearest first. The first unparented object ends the search and
                // is accepted only if it is this transform itself, and the first hit on a child or
                // grandchild of this transform is accepted. Hits deeper in other hierarchies are
                // skipped.
                foreach (RaycastHit Hit in Physics.RaycastAll(ray, Boundary, layerMask).OrderBy(h => h.distance).ToArray())
                {
                    if (Hit.transform.parent == null)
                    {
                        if (Hit.transform == transform)
                        {
                            positionoffset = Hit.point - Generator.transform.position;
                            pass = true;
                        }
                        break;
                    }
                    else if (Hit.transform.parent == transform || Hit.transform.parent.parent == transform)
                    {
                        positionoffset = Hit.point - Generator.transform.position;
                        pass = true;
                        break;
                    }
                }
                if (!pass)
                {
                    // The base CreateCrystal reads this flag after positioning, then clears it and
                    // returns without adding a crystal.
                    Generator.SuspendCrystalGeneration = true;
                    return Vector3.zero;
                }

            }
            else
            {
                if (!Physics.Raycast(ray, out hit, Boundary, Generator.CollisionLayer))
                {
                    Generator.SuspendCrystalGeneration = true;

                    return Vector3.zero;
                }

                  positionoffset = hit.point - Generator.transform.position;
            }
                    // Each axis gets its own offset in the range -Spread to Spread, so a Spread of
                    // 0.5 moves a hit by up to 0.5 along x, y and z separately.
                    positionoffset = positionoffset + new Vector3(UnityEngine.Random.Range(-Spread, Spread), UnityEngine.Random.Range(-Spread, Spread), UnityEngine.Random.Range(-Spread, Spread));
                
                return positionoffset;
        }

    }
}
