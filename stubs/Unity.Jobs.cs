// Stand-in of Unity.Jobs and Unity.Burst, for building and running the project outside Unity.
// Schedule executes the job at once (every index of a parallel job, in order); handles are always complete.
using System;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJob { job.Execute(); return default; }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) job.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class BurstDiscardAttribute : Attribute { }
}
