/*
 * Places copies on a flat or rising spiral in a parallel Burst job, one per index, with a radius
 * that grows linearly with the iteration value I. Settings and generator data are copied into
 * one-element TempJob arrays, and MeshCount iterations are scheduled in batches of processorCount.
 * CompleteJob disposes the arrays when the job has finished. Only positions change; the rotation
 * and scale arrays pass through untouched.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;


namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    public struct NativeSpiral_Data
    {
        public float Radius;
        public float Step;
        public float Ascension;
        public float SpiralPower;

        public NativeSpiral_Data(NativeSpiral Native)
        {
            Radius = Native.Radius;
            Step = Native.Step;
            Ascension = Native.Ascension;
            SpiralPower = Native.SpiralPower;
        }
    }
    public class NativeSpiral : NativeAlgorithm
    {
        public float Radius = 5f;
        public float Step = 1f;
        public float Ascension;
        public float SpiralPower;

        private NativeSpiral_Job job;
        public override void Algorithm(float I,
            ref NativeArray<Vector3> positionData,
            ref NativeArray<Vector3> rotationData,
            ref NativeArray<Vector3> scaleData,
            OrnamentGenerator_Native Generator)
        {
            job.data = new NativeArray<NativeSpiral_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            job.data[0] = new NativeSpiral_Data(this);
            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;
            job.Initialize(Generator);

            handle = job.Schedule(Generator.MeshCount, SystemInfo.processorCount);
        }

        protected override bool CompleteJob(bool force = false)
        {
            if (handle.IsCompleted || force)
            {
                handle.Complete();
                job.CleanUp();

                return true;
            }
        
            return false;
        }

        public override bool ValueChanged()
        {
            // A sum of the four settings that differs from checkSum returns true once and is
            // stored as the new checkSum.
            var chk = Radius + Step + Ascension + SpiralPower;
        
            if (!chk.Equals(checkSum))
            {
                checkSum = chk;
    
                return true;
            }
    
            return false;
        }

        public override bool HasErrors()
        {
            // A zero radius is reported as an error even when SpiralPower would still widen the
            // spiral.
            if (Radius.Equals(0))
            {
                return true;
            }
            
            return false;
        }
    }
    [BurstCompile]
    public struct NativeSpiral_Job : IJobParallelFor
    {
        [ReadOnly] public NativeArray<NativeSpiral_Data> data;
        [ReadOnly] public NativeArray<NativeGenerator_Data> gdata;
        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;
    
        public void Initialize(OrnamentGenerator_Native generator)
        {
            // Called on the main thread before scheduling; the job itself only reads gdata.
            gdata[0] = new NativeGenerator_Data(generator);
        }
        
        public void Execute(int Index)
        {
            var jData = data[0];
            var gData = gdata[0];
        
            float I = 0;
        
            // ClampRange 1 maps indices into [0, IterStep): MeshCount 50, IterStep 10 and Index 25
            // give I = 5.
            if (gData.ClampRange == 1)
            {
                I = (((float)Index / gData.MeshCount) * gData.IterStep);
            }
            else
            {
                I = (Index * gData.IterStep);
            }

            var pRadius = jData.Radius;
            // Radius 5 with SpiralPower 0.1 at I = 10 gives 6; a negative SpiralPower shrinks the
            // radius instead.
            pRadius += (I * jData.SpiralPower);
            
            var position = new Vector3();
            // Sine on x and cosine on z start the spiral at (0, 0, Radius) for I = 0 and turn it
            // Step radians per unit of I, while the height rises by Ascension per unit.
            position.x = Mathf.Sin(I * jData.Step) * pRadius; 
            position.z = Mathf.Cos(I * jData.Step) * pRadius; 
            position.y = (jData.Ascension * I);

            positionData[Index] += position;
        }

        public void CleanUp()
        {
            data.Dispose();
            gdata.Dispose();
        }
    }
}
