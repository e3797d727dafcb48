/*
 * Adds a circular or helical offset to each piece's position. NativeCircle copies its public
 * settings into a one-element NativeArray, schedules NativeCircle_Job over Generator.MeshCount
 * indices into the generator's shared position buffer, and CompleteJob waits for (or forces) the
 * job before disposing the per-job arrays. ValueChanged compares a sum of the settings with
 * checkSum, and HasErrors blocks a zero radius. The job writes only positions; rotationData and
 * scaleData are held but left untouched.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Jobs;
using Unity.Burst;
using Unity.Collections;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    /// <summary>
    /// A blittable snapshot of the component settings, so the Burst job reads plain values rather
    /// than the MonoBehaviour.
    /// </summary>
    public struct NativeCircle_Data
    {
        public float Radius;
        public float Step;
        public float Ascension;

        public NativeCircle_Data(NativeCircle Native)
        {
            Radius = Native.Radius;
            Step = Native.Step;
            Ascension = Native.Ascension;
        }
    }

    public class NativeCircle : NativeAlgorithm
    {
        public float Radius = 5;
        public float Step = 1;
        public float Ascension = 0;

        /// <summary>
        /// Kept as a field so CompleteJob disposes the same arrays that Algorithm allocated.
        /// </summary>
        NativeCircle_Job job;

        public override void Algorithm(float I, ref NativeArray<Vector3> positionData, ref NativeArray<Vector3> rotationData, ref NativeArray<Vector3> scaleData, OrnamentGenerator_Native Generator)
        {
            // These TempJob arrays are freed only by CleanUp inside CompleteJob, so each Algorithm
            // call has to be followed by a completion.
            job.data = new NativeArray<NativeCircle_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);

            job.data[0] = new NativeCircle_Data(this);
            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;
            job.Initialize(Generator);
            handle = job.Schedule(Generator.MeshCount, SystemInfo.processorCount);


        }

        protected override bool CompleteJob(bool force)
        {
            // Non-short-circuit | is harmless here; force completes even an unfinished job.
            if (handle.IsCompleted | force)
            {
                // Complete has to come before CleanUp, because arrays a running job still reads
                // cannot be disposed.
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
            // Radius 5, Step 1 and Radius 4, Step 2 give the same sum and count as unchanged.
            float data = Radius + Step + Ascension;
            if (!data.Equals(checkSum))
            {
                checkSum = data;
                return true;
            }
            return false;
        }

        public override bool HasErrors()
        {
            // A zero radius places every piece at the axis, so the algorithm is skipped.
            if (Radius.Equals(0)) return true;
            return false;
        }
    }

    [BurstCompile]
    public struct NativeCircle_Job : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<NativeCircle_Data> data;
        [ReadOnly]
        public NativeArray<NativeGenerator_Data> gdata;

        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;

        public void Initialize(OrnamentGenerator_Native generator)
        {
            gdata[0] = new NativeGenerator_Data(generator);
        }

        /// <summary>
        /// Angle It * Step in radians. Unclamped with IterStep 0.01 and Step 1, piece 100 sits at 1
        /// rad; Ascension lifts pieces linearly with It.
        /// </summary>
        public void Execute(int Index)
        {
            NativeCircle_Data d = data[0];
            NativeGenerator_Data generator = gdata[0];
            // Clamped, It spreads the raw IterStep across the pieces: with MeshCount 200, IterStep
            // 1 and Index 100, It is 0.5. Unclamped, Index 3 with IterStep 1 gives 3.
            float It = 0;
            if (generator.ClampRange == 1)
                It = ((float)Index / generator.MeshCount) * generator.IterStep;
            else
                It = Index * generator.IterStep;

            Vector3 P = new Vector3();
            // Sin drives x and cos drives z, so at It 0 the piece sits at (0, 0, Radius) and moves
            // toward +x as It grows.
            P.x = Mathf.Sin(It * d.Step) * d.Radius;
            P.z = Mathf.Cos(It * d.Step) * d.Radius;
            P.y = d.Ascension * It;
            // Adds onto the buffer, so several algorithms stack their offsets.
            positionData[Index] += P;
        }

        public void CleanUp()
        {
            data.Dispose();
            gdata.Dispose();
        }
    }

}
