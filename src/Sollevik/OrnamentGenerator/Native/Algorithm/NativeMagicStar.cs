/*
 * Traces a star-like curve of corners and places copies evenly along the straight segments between
 * consecutive corners, adding an up-down and rotation offset whose sign alternates from copy to
 * copy. The MonoBehaviour copies its settings into a one-element TempJob array of
 * NativeMagicStar_Data, seeds the start corner in Initialize, and schedules a single-threaded job,
 * because each copy depends on the running state left by the one before. CompleteJob must then be
 * called; it returns true once the job has finished and its arrays are disposed.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    /// <summary>
    /// Blittable snapshot of the settings, plus the running state the job carries from copy to
    /// copy: the counter, the current and previous corner, the segment step, the iteration and the
    /// sign.
    /// </summary>
    public struct NativeMagicStar_Data
    {
        public float Radius;
        public int Step;
        public float Ascension;
        public float StarStep;
        public float Anti_Volatile;
        public float MagicValue_A;
        public float MagicValue_B;
        public int Ascension_Frequency;
        public int MeshLineDensity;
        public int count;
        public Vector3 oldPosition;
        public Vector3 currentPosition;
        public Vector3 step;
        public float Iteration;
        public float Alternator;
        public Vector3 RotationAlternator;
        public float AscensionAlternator;

        public NativeMagicStar_Data(NativeMagicStar Native)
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
            MagicValue_A = Native.MagicValue_A;
            MagicValue_B = Native.MagicValue_B;
        }
    }
    public class NativeMagicStar : NativeAlgorithm
    {
        public float Radius = 5F;
        [Range(1, 360)] public int Step = 1;
        public float Ascension = 0f;
        public float StarStep = 1f;

        [Tooltip("Multiplies: MagicStar Step. Small values like 0.01f allows finer adjustment of volatile values which makes the generator easier to controll")]
        public float Anti_Volatile = 1;
        public float MagicValue_A = 1000;
        public float MagicValue_B = 1000;
        public int Ascension_Frequency = 1;
        [Range(1, 200)] public int MeshLineDensity = 10;
        [HideInInspector] public float Alternator = 0f;
        public Vector3 RotationAlternator = new Vector3(1f, 1f, 1f);
        public float AscensionAlternator = 1f;
    
        private NativeMagicStar_Job job;
        public override void Algorithm(float I,
            ref NativeArray<Vector3> positionData,
            ref NativeArray<Vector3> rotationData,
            ref NativeArray<Vector3> scaleData,
            OrnamentGenerator_Native Generator)
        {
            // Both arrays are TempJob allocations and are released only in CompleteJob, through
            // job.CleanUp.
            job.data = new NativeArray<NativeMagicStar_Data>(1, Allocator.TempJob);
            job.gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            job.data[0] = new NativeMagicStar_Data(this);
            job.positionData = positionData;
            job.rotationData = rotationData;
            job.scaleData = scaleData;
            // Runs on the calling thread before scheduling, so the start corner and the generator
            // data are in place when Execute starts.
            job.Initialize(Generator);

            handle = job.Schedule();
        }

        protected override bool CompleteJob(bool force = false)
        {
            // Without force, an unfinished job leaves the arrays alive and returns false, so the
            // caller polls again later.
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
            // Detects changes with a single sum of the settings, compared with the stored
            // checkSum; RotationAlternator enters only through its squared length.
            var chk = Radius + Step + Ascension + StarStep + Anti_Volatile + Ascension_Frequency + MeshLineDensity + Alternator + MagicValue_A + MagicValue_B + RotationAlternator.sqrMagnitude + AscensionAlternator;
        
            if (!chk.Equals(checkSum))
            {
                checkSum = chk;
    
                return true;
            }
    
            return false;
        }
    }
    [BurstCompile]
    public struct NativeMagicStar_Job : IJob
    {
        public NativeArray<NativeMagicStar_Data> data;
        public NativeArray<NativeGenerator_Data> gdata;
        public NativeArray<Vector3> positionData;
        public NativeArray<Vector3> rotationData;
        public NativeArray<Vector3> scaleData;
    
        /// <summary>
        /// The start point is computed at Iteration 0, where angle is 0. That gives x =
        /// Radius·cos(0)… R = Radius and cos(0) = 1, so the point is (Radius, Ascension, 0). It
        /// seeds oldPosition, and count is set to MeshLineDensity so the first copy starts a segment.
        /// </summary>
        public void Initialize(OrnamentGenerator_Native generator)
        {
            var pos = data[0];

            pos.Alternator = 1;
            var angle = pos.Iteration * pos.StarStep * pos.Anti_Volatile;
            float R = 0; // Radius

            float a = Mathf.Cos((angle * pos.MagicValue_B * 0.1f) / (pos.MagicValue_A / 1000f));
            R = pos.Radius * a;

            pos.currentPosition.x = R * Mathf.Cos(angle);
            pos.currentPosition.z = R * Mathf.Sin(angle);
            pos.currentPosition.y = pos.Ascension * a;
            pos.oldPosition = pos.currentPosition;
            pos.count = pos.MeshLineDensity;

            data[0] = pos;

            gdata[0] = new NativeGenerator_Data(generator);
        }
    

        public void Execute()
        {
            var pos = data[0];
        
            for (int i = 0; i < positionData.Length; i++)
            {
                // A new corner is computed after every MeshLineDensity copies, and at the first.
                if (pos.count >= pos.MeshLineDensity)
                {
                    pos.Iteration += pos.Step * Mathf.Deg2Rad;

                    float angle = pos.Iteration *
                                  pos.StarStep * pos.Anti_Volatile;

                    float R = 0; // Radius

                    // With MagicValue_A and MagicValue_B both 1000 this is cos(100·angle). Step 1
                    // gives Iteration ≈ 0.01745 rad, so with StarStep and Anti_Volatile at 1 the
                    // cosine of 1.745 is ≈ −0.17, and Radius 5 gives R ≈ −0.87.
                    float a = Mathf.Cos((angle * pos.MagicValue_B * 0.1f) / (pos.MagicValue_A / 1000f));
                    R = pos.Radius * a;

                    pos.currentPosition.x = R * Mathf.Cos(angle);
                    pos.currentPosition.z = R * Mathf.Sin(angle);
                    pos.currentPosition.y = pos.Ascension *
                                            a;

                    // The segment from the previous corner to the new one; each copy moves one
                    // MeshLineDensity-th of the way along it.
                    pos.step = pos.currentPosition - pos.oldPosition;

                    pos.count = 0;
                }

                // The copy takes the point before advancing, so with density 10 the copies sit at
                // 0, 1/10 … 9/10 of the segment, and the new corner becomes the first point of the
                // next segment.
                Vector3 _position = pos.oldPosition;
                pos.oldPosition += pos.step / pos.MeshLineDensity;

                Vector3 _rotation = new Vector3();
                // The yaw turns the copy to face along the segment, then the alternating sign adds
                // ±RotationAlternator on each axis.
                _rotation.y = Quaternion.FromToRotation(Vector3.forward, pos.step).eulerAngles.y +
                              pos.RotationAlternator.y * pos.Alternator;
                _rotation.x += pos.Alternator * pos.RotationAlternator.x;
                _rotation.z += pos.Alternator * pos.RotationAlternator.z;

                pos.count++;

                _position.y += pos.AscensionAlternator * pos.Alternator;
                // The sign flips on every copy, so heights alternate +AscensionAlternator,
                // −AscensionAlternator, starting positive after Initialize.
                pos.Alternator *= -1;
            
                // Added to whatever the arrays already hold, not assigned over it.
                positionData[i] += _position;
                rotationData[i] += _rotation;
            }
        }

        public void CleanUp()
        {
            data.Dispose();
            gdata.Dispose();
        }
    }
}
