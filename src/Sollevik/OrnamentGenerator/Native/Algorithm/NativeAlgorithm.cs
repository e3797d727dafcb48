using UnityEngine;

namespace Sollevik.OrnamentGenerator.Native.Algorithm
{
    using Unity.Jobs;
    using Unity.Collections;
    using Sollevik.OrnamentGenerator.Native;
    using Sollevik.OrnamentGenerator;

    /// <summary>
    /// Base for shape algorithms. Each subclass schedules its own job into the shared buffers and
    /// frees its own native memory in CompleteJob.
    /// </summary>
    public class NativeAlgorithm : MonoBehaviour
    {
        //Algorithms need to handle the memory by their selfs

        //Used to check for parameter changes
        protected float checkSum;

        protected JobHandle handle;
        protected bool isWorking = false;

        public virtual void LaunchAlgorithm(float I, ref NativeArray<Vector3> positionData, ref NativeArray<Vector3> rotationData, ref NativeArray<Vector3> scaleData, OrnamentGenerator_Native Generator)
        {
            // isWorking is set only when a job is scheduled, so it tells AttemptCompletion whether
            // there is a job to collect.
            if (isWorking) return;
            if (HasErrors()) return;
            isWorking = true;

            Algorithm(I, ref positionData, ref rotationData, ref scaleData, Generator);
        }
        public virtual void Algorithm(float I, ref NativeArray<Vector3> positionData, ref NativeArray<Vector3> rotationData, ref NativeArray<Vector3> scaleData, OrnamentGenerator_Native Generator)
        {
        }

        /// <summary>
        /// Returns true once finished or erroring; false means the job is still running and force
        /// was not set.
        /// </summary>
        public bool AttemptCompletion(bool force = false)
        {
            if (HasErrors())
            {
                // A job scheduled before the settings turned bad is still completed and freed.
                if (isWorking)
                    CompleteJob(true);
                isWorking = false;
                return true;
            }
            if (!isWorking)
                return true;
            if (!CompleteJob(force))
                return false;

            isWorking = false;
            return true;
        }

        protected virtual bool CompleteJob(bool force = false)
        {
            return true;
        }

        public virtual bool ValueChanged()
        {
            return false;
        }
        public virtual bool HasErrors()
        {
            return false;
        }

        public void Reset()
        {
            isWorking = false;
        }
    }
}
