/*
 * Copies its settings and the caller's position, rotation and scale arrays into a
 * NativeGeodesic_Job, schedules it once, and later completes it and releases the job's lists.
 * ValueChanged compares a sum of the settings against checkSum to tell when the layout must run
 * again.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Jobs;
using Unity.Collections;
using Sollevik.Core.MarchingCube;
using Unity.Burst;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    public class NativeGeodesic : NativeAlgorithm
    {
        public float Radius;
        public int GeodesicPower;
        public Vector3 RotationAdditor;
        public Vector3 ScaleMultiplier;

        NativeGeodesic_Job job;


        /// <summary>
        /// Unlike the other algorithms this job is scheduled as a single job, not per index, and
        /// ignores I.
        /// </summary>
        public override void Algorithm(float I, ref NativeArray<Vector3> positionData, ref NativeArray<Vector3> rotationData, ref NativeArray<Vector3> scaleData, OrnamentGenerator_Native Generator)
        {
            job.Radius = Radius;
            job.GeodesicPower = GeodesicPower;
            job.RotationAdditor = RotationAdditor;
            job.ScaleMultiplier = ScaleMultiplier;

            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;


            // GenerateIcosahedron allocates the job's persistent lists, so it has to run before
            // Schedule; CompleteJob's CleanUp releases them.
            job.GenerateIcosahedron();
            handle = job.Schedule();



        }
        protected override bool CompleteJob(bool force = false)
        {
            // With force set, Complete blocks until the job ends, so CleanUp never disposes lists
            // the job is still using.
            if (handle.IsCompleted | force)
            {
                handle.Complete();
                job.CleanUp();
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool ValueChanged()
        {
            // The settings are summed, so Radius 2 with power 1 gives the same 3 as Radius 1 with
            // power 2.
            float data = Radius + GeodesicPower + RotationAdditor.x + RotationAdditor.y + RotationAdditor.z + ScaleMultiplier.x + ScaleMultiplier.y + ScaleMultiplier.z;
            if (!data.Equals(checkSum))
            {
                checkSum = data;
                return true;
            }
            return false;
        }
        public override bool HasErrors()
        {
            // A zero radius would scale every facet position to the origin.
            if (Radius.Equals(0)) return true;
            return false;
        }
    }
}
