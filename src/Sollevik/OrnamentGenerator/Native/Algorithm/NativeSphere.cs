/*
 * Places copies on a sphere of radius Radius, one per index, in a parallel Burst job; the azimuth
 * grows by Step and the polar angle by ZStep/36 per unit of the iteration value I. The
 * MonoBehaviour copies its settings and the generator data into one-element TempJob arrays and
 * schedules MeshCount iterations in batches of processorCount. CompleteJob disposes those arrays
 * once the job is done. Results are added to the incoming position and rotation and multiplied
 * into the scale.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;


namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    public struct NativeSphere_Data
    {
        public float Radius;
        public float Step;
        public float Ascension;
        public float ZStep;
        public Vector3 RotationAdditor;
        public Vector3 ScaleMultiplier;

        public NativeSphere_Data(NativeSphere Native)
        {
            Radius = Native.Radius;
            Step = Native.Step;
            Ascension = Native.Ascension;
            ZStep = Native.ZStep;
            RotationAdditor = Native.RotationAdditor;
            ScaleMultiplier = Native.ScaleMultiplier;
        }
    }
    public class NativeSphere : NativeAlgorithm
    {
        public float Radius = 5f;
        public float Step = 1f;
        public float Ascension;
        /// <summary>
        /// Divided by 36 in the job, so the default gives a polar step of 0.001 radians per unit of
        /// I.
        /// </summary>
        public float ZStep = 36 * 0.001f;
        public Vector3 RotationAdditor = new Vector3(0f, 0f, 0f);
        public Vector3 ScaleMultiplier = new Vector3(1, 1, 1);

        private NativeSphere_Job job;
        public override void Algorithm(float I,
            ref NativeArray<Vector3> positionData,
            ref NativeArray<Vector3> rotationData,
            ref NativeArray<Vector3> scaleData,
            OrnamentGenerator_Native Generator)
        {
            job.data = new NativeArray<NativeSphere_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            job.data[0] = new NativeSphere_Data(this);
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
            var chk = Radius + Step + Ascension + ZStep + RotationAdditor.x + RotationAdditor.y + RotationAdditor.z + ScaleMultiplier.x + ScaleMultiplier.y + ScaleMultiplier.z;
        
            if (!chk.Equals(checkSum))
            {
                checkSum = chk;
    
                return true;
            }
    
            return false;
        }

        public override bool HasErrors()
        {
            // A zero radius would put every copy at the origin.
            if (Radius.Equals(0))
            {
                return true;
            }
            
            return false;
        }
    }
    [BurstCompile]
    public struct NativeSphere_Job : IJobParallelFor
    {
        /// <summary>
        /// Marking these read-only lets every parallel worker read element 0; gdata is written only
        /// in Initialize, on the main thread, before scheduling.
        /// </summary>
        [ReadOnly] public NativeArray<NativeSphere_Data> data;
        [ReadOnly] public NativeArray<NativeGenerator_Data> gdata;
        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;
    
        public void Initialize(OrnamentGenerator_Native generator)
        {
            gdata[0] = new NativeGenerator_Data(generator);
        }

        public void Execute(int Index)
        {
            var jData = data[0];
            var gData = gdata[0];
        
            float I = 0;
        
            if (gData.ClampRange == 1)
            {
                I = (((float)Index / gData.MeshCount) * gData.IterStep);
            }
            else
            {
                I = (Index * gData.IterStep);
            }

            var position = new Vector3();
            // Spherical coordinates with y as the pole axis; at I = 0 the copy sits at the top,
            // (0, Radius, 0).
            position.x = Mathf.Cos(I * jData.Step) * jData.Radius * Mathf.Sin(I * (jData.ZStep / 36f));
            position.z = Mathf.Sin(I * jData.Step) * jData.Radius * Mathf.Sin(I * (jData.ZStep / 36f));
            position.y = Mathf.Cos(I * (jData.ZStep / 36f)) * jData.Radius;
        
            // Each index touches only its own element, as a parallel-for job requires.
            positionData[Index] += position;
        
            // Points the copy outward along its position, then adds RotationAdditor in degrees.
            Vector3 rotation = Quaternion.LookRotation(position).eulerAngles;
            rotation += jData.RotationAdditor;
            rotationData[Index] += rotation;

            var scale = scaleData[Index];
            scale.Scale(jData.ScaleMultiplier);
            scaleData[Index] = scale;
        }

        public void CleanUp()
        {
            data.Dispose();
            gdata.Dispose();
        }
    }
}
