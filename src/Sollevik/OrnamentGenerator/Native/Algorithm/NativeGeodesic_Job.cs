/*
 * Places copies at the centers of the faces of a subdivided icosahedron, pushed out to Radius, as
 * a Burst job. GenerateIcosahedron must run first: it allocates the persistent lists and fills in
 * the 12 base vertices and 20 base faces. Execute then subdivides GeodesicPower times and walks
 * the faces in order, one copy per face, and stops when it runs out of either copies or faces. The
 * lists outlive the job and are released only by CleanUp.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    [BurstCompile]
    public struct NativeGeodesic_Job : IJob
    {
        public float Radius;
        public int GeodesicPower;
        public Vector3 RotationAdditor;
        public Vector3 ScaleMultiplier;

        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;
        public NativeArray<Vector3> icosahedronVertices;
        public NativeList<int> icosahedronTriangles;
        
        public NativeList<Vector3> subdividedVertices;
        public NativeList<int> subdividedTriangles;
        public NativeList<int> newTriangles;

        public void Execute()
        {
            // Each pass splits every face into four, so power 2 yields 20·4·4 = 320 faces.
            SubdivideIcosahedron(GeodesicPower);

            for (int i = 0; i < positionData.Length; i++)
            {
                // Handles more copies than faces: with power 0 only the first 20 copies are
                // placed, and the rest keep their incoming values.
                if (i * 3 >= subdividedTriangles.Length)
                {
                    break;
                }

                var index1 = subdividedTriangles[i * 3];
                var index2 = subdividedTriangles[i * 3 + 1];
                var index3 = subdividedTriangles[i * 3 + 2];
                
                var v0 = subdividedVertices[index1];
                var v1 = subdividedVertices[index2];
                var v2 = subdividedVertices[index3];

                // Center der Dreiecksfläche abgestimmt auf Origin
                Vector3 position = (v0 + v1 + v2) / 3;
                Vector3 edge1 = v1 - v0;
                Vector3 edge2 = v2 - v0;
                var normal = Vector3.Cross(edge1, edge2).normalized;

                // The face center lies inside the sphere; normalizing and scaling moves it onto
                // the sphere of radius Radius, and the result replaces the stored position rather
                // than adding to it.
                position.Normalize();
                position *= Radius;
                positionData[i] = position;

                // Faces outward from the origin, with the first corner as the up hint, then
                // applies RotationAdditor as extra Euler angles.
                var rotation = Quaternion.LookRotation(position, v0) * Quaternion.Euler(RotationAdditor);
                rotationData[i] = rotation.eulerAngles;

                // Scale is multiplied componentwise by ScaleMultiplier, so (1, 1, 1) leaves it
                // unchanged.
                var scale = scaleData[i];
                scale.Scale(ScaleMultiplier);
                scaleData[i] = scale;
            }
        }

        public void GenerateIcosahedron()
        {
            subdividedTriangles = new NativeList<int>(Allocator.Persistent);
            subdividedVertices = new NativeList<Vector3>(Allocator.Persistent);
            
            // Golden ratio; every vertex below has length √(1 + t²), so all 12 lie on one sphere.
            float t = (1 + Mathf.Sqrt(5)) / 2;

            icosahedronVertices = new NativeArray<Vector3>(12, Allocator.Persistent);
            icosahedronVertices[0] = new Vector3(-1, t, 0);
            icosahedronVertices[1] = new Vector3(1, t, 0);
            icosahedronVertices[2] = new Vector3(-1, -t, 0);
            icosahedronVertices[3] = new Vector3(1, -t, 0);
            icosahedronVertices[4] = new Vector3(0, -1, t);
            icosahedronVertices[5] = new Vector3(0, 1, t);
            icosahedronVertices[6] = new Vector3(0, -1, -t);
            icosahedronVertices[7] = new Vector3(0, 1, -t);
            icosahedronVertices[8] = new Vector3(t, 0, -1);
            icosahedronVertices[9] = new Vector3(t, 0, 1);
            icosahedronVertices[10] = new Vector3(-t, 0, -1);
            icosahedronVertices[11] = new Vector3(-t, 0, 1);

            // Twenty faces, each given as three vertex indices into icosahedronVertices.
            icosahedronTriangles = new NativeList<int>(Allocator.Persistent)
            {
                0, 11, 5,
                0, 5, 1,
                0, 1, 7,
                0, 7, 10,
                0, 10, 11,
                1, 5, 9,
                5, 11, 4,
                11, 10, 2,
                10, 7, 6,
                7, 1, 8,
                3, 9, 4,
                3, 4, 2,
                3, 2, 6,
                3, 6, 8,
                3, 8, 9,
                4, 9, 5,
                2, 4, 11,
                6, 2, 10,
                8, 6, 7,
                9, 8, 1
            };

            newTriangles = new NativeList<int>(Allocator.Persistent);
        }

        public void SubdivideIcosahedron(int power)
        {
            // Restarts the vertex list from the 12 base vertices before the base faces are copied
            // in.
            subdividedVertices.Clear();
            subdividedVertices.AddRange(icosahedronVertices);

            subdividedTriangles.AddRange((NativeArray<int>)icosahedronTriangles);

            for (int i = 0; i < power; i++)
            {
                // newTriangles is scratch space reused on each pass; its contents then replace
                // subdividedTriangles.
                newTriangles.Clear();
                int triangleCount = subdividedTriangles.Length / 3;

                for (int j = 0; j < triangleCount; j++)
                {
                    int index1 = subdividedTriangles[j * 3];
                    int index2 = subdividedTriangles[j * 3 + 1];
                    int index3 = subdividedTriangles[j * 3 + 2];

                    int midpoint1 = GetOrCreateMidpoint(index1, index2);
                    int midpoint2 = GetOrCreateMidpoint(index2, index3);
                    int midpoint3 = GetOrCreateMidpoint(index3, index1);

                    // Three corner triangles and one central triangle made of the three midpoints,
                    // keeping the corner order of the parent face.
                    newTriangles.Add(index1);
                    newTriangles.Add(midpoint1);
                    newTriangles.Add(midpoint3);

                    newTriangles.Add(index2);
                    newTriangles.Add(midpoint2);
                    newTriangles.Add(midpoint1);

                    newTriangles.Add(index3);
                    newTriangles.Add(midpoint3);
                    newTriangles.Add(midpoint2);

                    newTriangles.Add(midpoint1);
                    newTriangles.Add(midpoint2);
                    newTriangles.Add(midpoint3);
                }

                subdividedTriangles.Clear();
                subdividedTriangles.AddRange((NativeArray<int>)newTriangles);
            }
        }

        /// <summary>
        /// Appends a new vertex halfway between the two given vertices on every call and returns
        /// its index, so an edge shared by two faces gets two separate midpoint vertices. Midpoints
        /// are not projected onto the sphere here.
        /// </summary>
        private int GetOrCreateMidpoint(int index1, int index2)
        {
            Vector3 midpoint = (subdividedVertices[index1] + subdividedVertices[index2]) / 2;
            subdividedVertices.Add(midpoint);

            return subdividedVertices.Length - 1;
        }

        /// <summary>
        /// Disposes only the containers whose IsCreated is true, so fields that were never
        /// allocated are skipped.
        /// </summary>
        public void CleanUp()
        {
            if (icosahedronVertices.IsCreated)
            {
                icosahedronVertices.Dispose();
            }

            if (icosahedronTriangles.IsCreated)
            {
                icosahedronTriangles.Dispose();
            }

            if (subdividedVertices.IsCreated)
            {
                subdividedVertices.Dispose();
            }

            if (subdividedTriangles.IsCreated)
            {
                subdividedTriangles.Dispose();
            }

            if (newTriangles.IsCreated)
            {
                newTriangles.Dispose();
            }
        }
    }
}
