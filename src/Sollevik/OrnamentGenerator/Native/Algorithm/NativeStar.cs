/*
 * Computes star-shaped copy positions for the generator in one sequential Burst job. NativeStar
 * copies its settings into a one-element data array, the job's Initialize seeds the walk state and
 * generator data on the main thread, and Execute walks from corner to corner on a circle of
 * Radius, placing MeshLineDensity copies along each segment. Each copy's position and rotation
 * offsets are added into the caller's arrays, and scale is left as it is. CompleteJob must follow
 * each Algorithm call so that the handle is completed and the temporary arrays are freed before
 * the next run.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    /// <summary>
    /// A value copy of the NativeStar settings plus the walking state for the sequential job.
    /// </summary>
    public struct NativeStar_Data
    {
        public float Radius;
        public int Step;
        public float Ascension;
        public float StarStep;
        public float Anti_Volatile;
        public int Ascension_Frequency;
        public int MeshLineDensity;
        /// <summary>
        /// Walk state: count is the number of copies placed on the current segment, currentPosition
        /// is the corner just computed, oldPosition is where the next copy goes, and step is the
        /// vector from the previous corner to the current one.
        /// </summary>
        public int count;
        public Vector3 oldPosition;
        public Vector3 currentPosition;
        public Vector3 step;
        public float Iteration;
        public float Alternator;
        public Vector3 RotationAlternator;
        public float AscensionAlternator;

        /// <summary>
        /// Settings are copied by value and the walk state starts at zero. Alternator is copied
        /// too, but Initialize overwrites it with 1.
        /// </summary>
        public NativeStar_Data(NativeStar Native)
        {
            Radius = Native.Radius;
            Step = Native.Step;
            Ascension = Native.Ascension;
            StarStep = Native.StarStep;
            Anti_Volatile = Native.Anti_Volatile;
            Ascension_Frequency = Native.Ascension_Frequency;
            MeshLineDensity = Native.MeshLineDensity;
            
            count = 0;
            oldPosition = new Vector3();
            currentPosition = new Vector3();
            step = new Vector3();
            Iteration = 0;
            Alternator = Native.Alternator;
            RotationAlternator = Native.RotationAlternator;
            AscensionAlternator = Native.AscensionAlternator;
        }
    }
    public class NativeStar : NativeAlgorithm
    {
        public float Radius = 5F;
        [Range(1, 360)] public int Step = 1;
        public float Ascension = 0f;
        public float StarStep = 1f;

        [Tooltip("Multiplies: Star Step. Small values like 0.01f allows finer adjustment of volatile values which makes the generator easier to controll")]
        public float Anti_Volatile = 1;
        public int Ascension_Frequency = 1;
        [Range(1, 200)] public int MeshLineDensity = 10;
        /// <summary>
        /// Hidden in the inspector and reset to 1 by the job, yet it is still part of the
        /// ValueChanged sum.
        /// </summary>
        [HideInInspector] public float Alternator = 0f;
        public Vector3 RotationAlternator = new Vector3(1f, 1f, 1f);
        public float AscensionAlternator = 1f;
    
        /// <summary>
        /// Kept as a field so that CompleteJob can dispose the same arrays that Algorithm
        /// allocated.
        /// </summary>
        private NativeStar_Job job;
        public override void Algorithm(float I,
            ref NativeArray<Vector3> positionData,
            ref NativeArray<Vector3> rotationData,
            ref NativeArray<Vector3> scaleData,
            OrnamentGenerator_Native Generator)
        {
            job.data = new NativeArray<NativeStar_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            job.data[0] = new NativeStar_Data(this);
            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;
            // Runs before scheduling because it writes into the job's arrays on the main thread.
            job.Initialize(Generator);

            // A single IJob, because every copy reads the walk state left by the copy before it.
            handle = job.Schedule();
        }

        protected override bool CompleteJob(bool force = false)
        {
            // Without force this check does not block. It returns false and leaves the arrays
            // allocated until a later call.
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
            // The sum is stored and true is returned only when it differs from the stored
            // checkSum, so each change is reported once.
            var chk = Radius + Step + Ascension + StarStep + Anti_Volatile + Ascension_Frequency + MeshLineDensity + Alternator + RotationAlternator.sqrMagnitude + AscensionAlternator;
        
            if (!chk.Equals(checkSum))
            {
                checkSum = chk;
    
                return true;
            }
    
            return false;
        }
    }
    [BurstCompile]
    public struct NativeStar_Job : IJob
    {
        public NativeArray<NativeStar_Data> data;
        public NativeArray<NativeGenerator_Data> gdata;
        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;
    
        /// <summary>
        /// As in the magic star, this seeds oldPosition with the start point (0, 0, Radius) and
        /// sets count to MeshLineDensity. The first copy therefore triggers a corner at once and
        /// starts a real segment.
        /// </summary>
        public void Initialize(OrnamentGenerator_Native generator)
        {
            var pos = data[0];

            pos.Alternator = 1;
            pos.Iteration = 0;
            pos.currentPosition.x = Mathf.Sin(pos.Iteration) * pos.Radius;
            pos.currentPosition.z = Mathf.Cos(pos.Iteration) * pos.Radius;
            pos.currentPosition.y = pos.Ascension * Mathf.Sin(pos.Iteration) * Mathf.Cos(pos.Iteration);
            pos.oldPosition = pos.currentPosition;
            pos.count = pos.MeshLineDensity;

            data[0] = pos;

            gdata[0] = new NativeGenerator_Data(generator);
        }

        public void Execute()
        {
            // The walk runs on a local copy that is never written back, so data[0] still holds the
            // initialized state after Execute.
            var pos = data[0];
        
            // Fills every entry of positionData, whatever its length.
            for (int i = 0; i < positionData.Length; i++)
            {
                // Example: Step 72 and StarStep 2 move the XZ angle by 144° per corner, so the
                // corners visit 144°, 288°, 72°, 216° and 360° and trace a five-pointed star.
                if (pos.count >= pos.MeshLineDensity)
                {

                    // Step is in degrees, and Iteration is kept in radians. StarStep times
                    // Anti_Volatile scales only the angle on the XZ plane.
                    pos.Iteration += pos.Step * Mathf.Deg2Rad;

                    
                    pos.currentPosition.x = Mathf.Sin(pos.Iteration *
                                                        pos.StarStep * pos.Anti_Volatile) * pos.Radius;
                    pos.currentPosition.z = Mathf.Cos(pos.Iteration *
                                                        pos.StarStep * pos.Anti_Volatile) * pos.Radius;
                    // sin·cos equals half of sin(2θ), so the height swings by ±Ascension/2 at
                    // twice the Ascension_Frequency.
                    pos.currentPosition.y = pos.Ascension  *
                                            Mathf.Sin(pos.Iteration * pos.Ascension_Frequency) *
                                            Mathf.Cos(pos.Iteration * pos.Ascension_Frequency);
                    
                    
                    pos.step = pos.currentPosition - pos.oldPosition;

                    pos.count = 0;
                }

                // The position is taken before the advance, so with density 10 a segment's copies
                // sit at 0/10 … 9/10 of its length. The first copy lands on the previous corner
                // and none lands on the new one.
                Vector3 _position = pos.oldPosition;
                // Density is range-limited to at least 1 in the inspector. A value of 0 set
                // elsewhere would make this a division by zero.
                pos.oldPosition += pos.step / pos.MeshLineDensity;

                Vector3 _rotation = new Vector3();
                    // The yaw turns +Z toward the segment direction, and the alternating
                    // RotationAlternator.y term wobbles it either way.
                    _rotation.y = Quaternion.FromToRotation(Vector3.forward, pos.step).eulerAngles.y +
                                  pos.RotationAlternator.y * pos.Alternator;
                    _rotation.x += pos.Alternator * pos.RotationAlternator.x;
                    _rotation.z += pos.Alternator * pos.RotationAlternator.z;

                pos.count++;

                // The alternator starts at 1, so copies 0, 1, 2 are raised by
                // +AscensionAlternator, −AscensionAlternator and +AscensionAlternator.
                _position.y += pos.AscensionAlternator * pos.Alternator;
                pos.Alternator *= -1;
            
                // Adds to the existing arrays, so they must be reset before each run.
                positionData[i] += _position;
                rotationData[i] += _rotation;
            }
        }

        /// <summary>
        /// Frees only the two settings arrays. The position, rotation and scale arrays are passed
        /// in by the caller and are not disposed here.
        /// </summary>
        public void CleanUp()
        {
            data.Dispose();
            gdata.Dispose();
        }
    }
}
