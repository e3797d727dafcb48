using Sollevik.Core.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.CrystalGenerator.Positioning
{
    /// <summary>
    /// Positioning module which utilizes a raycast. The direction of the ray is based on the normal of the target surface.
    /// </summary>
    public partial class CrystalPosition_Dendrite : CrystalPosition
    {
        public float MaxSize = 5;
        public bool OutwardDirection = true;
        public Vector3 MinDir, MaxDir;
        public GameObject DirectionObject;
        /// <summary>
        /// Grows from the surfaces hit by rays along the axes of a random crystal instead of the random walk.
        /// </summary>
        public bool AxisRays;
        /// <summary>
        /// Set while a hit creates its nested crystal, whose own hit then only returns its point, so a growth step ends.
        /// </summary>
        bool creatingNested;

        /// <summary>
        /// Creates the crystal that a hit nests, unless this call already comes from one.
        /// </summary>
        void CreateNestedCrystal(CrystalGenerator generator)
        {
            if (creatingNested)
                return;
            creatingNested = true;
            generator.CreateCrystal();
            creatingNested = false;
        }

        /// <param name="generator">The generator from which this script was invoked.</param>
        /// <returns>Returns a position gathered with a ray casting towards the target surface.</returns>
        public Vector3 CalculateAxisRayPosition(CrystalGenerator generator)
        {
            Vector3 offset = base.CalculatePosition(generator);

            Vector3 pos = default(Vector3);
            RaycastHit hit;
            List<Vector3> normals = new List<Vector3>();
            List<Vector3> points = new List<Vector3>();

            if (generator.Crystals.Count > 0)
            {
                int index = Random.Range(0, generator.Crystals.Count);
                Vector3 startrotation = generator.Crystals[index].rotation.eulerAngles;
                Vector3 randompart = MathUtilities.RandomVector(MinDir, MaxDir);
                
                Quaternion QRotation = Quaternion.Euler(startrotation + randompart);
                if(DirectionObject!=null)
                {
                    QRotation = DirectionObject.transform.rotation;
                }

                Vector3 crystalPosition = generator.Crystals[index].position;
                Ray ray;

                if (OutwardDirection)
                {
                    //Send a raycast along the orientation direction and determine if the crystal is sticking "outwards" 
                    // according to orientation. Only position where the orientation points away from the surface
                    //are valid.

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.right);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, generator.transform.right))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.left);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, -generator.transform.right))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.back);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, -generator.transform.forward))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.forward);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, generator.transform.forward))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.up);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, generator.transform.up))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }

                    ray = new Ray(crystalPosition + generator.transform.position, QRotation * Vector3.down);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        if (Vector3.Angle(hit.normal - ray.direction, Vector3.up) >= Vector3.Angle(Vector3.up, -generator.transform.up))
                        {
                            normals.Add(hit.normal);
                            points.Add(hit.point);
                        }
                    }




                    if (normals.Count > 0)
                    {
                        int newindex = Random.Range(0, normals.Count);

                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(normals[newindex] - generator.Crystals[index].up).eulerAngles + randompart;
                        return points[newindex] - generator.transform.position - offset;

                    }
                    
                }
                else
                {
                    //Similar to the above except that the check is done towards the outside of the generator autside.

                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.right) * MaxSize, QRotation * Vector3.right);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.left) * MaxSize, QRotation * Vector3.left);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.back) * MaxSize, QRotation * Vector3.back);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.forward) * MaxSize, QRotation * Vector3.forward);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);

                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.up) * MaxSize, QRotation * Vector3.up);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    ray = new Ray(generator.transform.position + crystalPosition - (QRotation * Vector3.down) * MaxSize, QRotation * Vector3.down);
                    if (Physics.Raycast(ray, out hit, MaxSize, generator.CollisionLayer))
                    {
                        CreateNestedCrystal(generator);
                        generator.OverrideRotation = Quaternion.LookRotation(hit.normal + ray.direction).eulerAngles + randompart;
                        return hit.point - generator.transform.position + offset;
                    }
                    

                }

            }


            return pos;
        }


#if UNITY_EDITOR
        
        public void PreviewAxisRays(CrystalGenerator generator)
        {
            if (generator.Crystals.Count > 0)
            {
                int index = Random.Range(0, generator.Crystals.Count);
                Vector3 startrotation = generator.Crystals[index].rotation.eulerAngles;
                Vector3 randompart = MathUtilities.RandomVector(MinDir, MaxDir);
                Quaternion QRotation = Quaternion.Euler(startrotation + randompart);
                if (DirectionObject != null)
                {
                    QRotation = DirectionObject.transform.rotation;
                }

                Vector3 crystalPosition = generator.Crystals[index].position;

                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition + QRotation * (MaxSize * Vector3.up));
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition - QRotation * (MaxSize * Vector3.up));
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition + QRotation * (MaxSize * Vector3.forward));
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition - QRotation * (MaxSize * Vector3.forward));
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition + QRotation * (MaxSize * Vector3.right));
                Gizmos.DrawLine(generator.transform.position + crystalPosition, generator.transform.position + crystalPosition - QRotation * (MaxSize * Vector3.right));
            }
            
        }
            
    
#endif
    }
}
