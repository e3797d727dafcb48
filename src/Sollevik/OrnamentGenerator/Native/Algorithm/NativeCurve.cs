/*
 * Moves each piece along a closed path through the Points list. Algorithm copies the points and
 * the settings into TempJob arrays, schedules NativeCurve_Job over the mesh count, and CompleteJob
 * frees all three arrays once the job is done or forced. The job maps each piece's parameter to a
 * fractional point position, wraps it around the point count and lerps between neighbouring
 * points, adding the result to the shared position buffer. With FitMeshcount set, the point count
 * is written back as TargetMeshCount, which the generator adopts as MeshCount on a later build.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Unity.Jobs;
using Unity.Burst;
using Unity.Collections;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    public struct NativeCurve_Data
    {
        public float ResolitionDistance;
        public float Step;

        public NativeCurve_Data(NativeCurve Native)
        {
            ResolitionDistance = Native.ResolitionDistance;
            Step = Native.Step;
        }
    }

    public class NativeCurve : NativeAlgorithm
    {
        public bool FitMeshcount;
        public float ResolitionDistance = 1;
        public float Step = 1;
        /// <summary>
        /// A null list is replaced by an empty one in Algorithm.
        /// </summary>
        public List<Vector3> Points;

        NativeCurve_Job job;

        public override void Algorithm(float I, ref NativeArray<Vector3> positionData, ref NativeArray<Vector3> rotationData, ref NativeArray<Vector3> scaleData, OrnamentGenerator_Native Generator)
        {
            if (Points == null)
                Points = new List<Vector3>();

            // Negative Step would give negative indices; only the magnitude is kept.
            Step = Mathf.Abs(Step);

            job.data = new NativeArray<NativeCurve_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            // The points are copied into native memory, so edits to Points while the job runs do
            // not reach it.
            job.curveData = new NativeArray<Vector3>(Points.ToArray(), Allocator.TempJob);

            job.data[0] = new NativeCurve_Data(this);
            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;
            job.Initialize(Generator);

            // Allocations above still happen, so CompleteJob must still dispose them even when no
            // job was scheduled.
            if (Points.Count < 2) return;
            handle = job.Schedule(Generator.MeshCount, SystemInfo.processorCount);

            // Next build uses one piece per curve point.
            if (FitMeshcount)
                Generator.TargetMeshCount = Points.Count;
        }

        protected override bool CompleteJob(bool force)
        {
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
        /// <summary>
        /// Edits to Points or FitMeshcount do not change this sum, so they are not reported as
        /// changes.
        /// </summary>
        public override bool ValueChanged()
        {
            float data = Step + ResolitionDistance;
            if (!data.Equals(checkSum))
            {
                checkSum = data;
                return true;
            }
            return false;
        }
    }

    [BurstCompile]
    public struct NativeCurve_Job : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<NativeCurve_Data> data;
        [ReadOnly]
        public NativeArray<NativeGenerator_Data> gdata;

        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;

        /// <summary>
        /// Each index reads arbitrary points rather than only its own, so the per-index safety
        /// restriction is lifted for this read-only source.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<Vector3> curveData;

        public void Initialize(OrnamentGenerator_Native generator)
        {
            gdata[0] = new NativeGenerator_Data(generator);
        }

        //IJobParallelFor.Execute
        public void Execute(int Index)
        {
            NativeCurve_Data d = data[0];
            NativeGenerator_Data generator = gdata[0];

            float It = 0;
            if (generator.ClampRange == 1)
                It = ((float)Index / generator.MeshCount) * generator.IterStep;
            else
                It = Index * generator.IterStep;

            // Abs keeps It non-negative when IterStep is negative, so the index math below never
            // goes below zero.
            It = Mathf.Abs(It);

            // pointPosition is a position in point units. With 4 points and pointPosition = 5.3, it
            // lerps point 1 toward point 2 by 0.3; the modulo wraps the last point back to the first.
            float pointPosition = It * d.Step * d.ResolitionDistance;
            float wrappedPosition = pointPosition % curveData.Length;
            int firstIndex = (int)wrappedPosition;
            // With 4 points, firstIndex 3 pairs with index 0, which closes the loop.
            int secondIndex = (firstIndex + 1) % curveData.Length;

            Vector3 a = curveData[firstIndex];
            Vector3 b = curveData[secondIndex];
            // The unwrapped fraction matches the wrapped one, because wrapping subtracts only
            // whole multiples of the point count.
            Vector3 position = Vector3.Lerp(a, b, pointPosition % 1);

            positionData[Index] += position;

        }

        public void CleanUp()
        {
            // All three arrays were allocated in Algorithm even when no job was scheduled, so all
            // three are disposed here.
            data.Dispose();
            gdata.Dispose();
            curveData.Dispose();
        }
    }
}
