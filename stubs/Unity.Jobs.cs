// Stand-in of Unity.Jobs and Unity.Burst, for building and running the project outside Unity.
// Schedule and Run execute the job at once (every index of a parallel job, in order); handles are always complete.
using System;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }
    public interface IJobFor { void Execute(int index); }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
        public static void CompleteAll(ref JobHandle a, ref JobHandle b) { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJob { job.Execute(); return default; }
        public static void Run<T>(this T job) where T : struct, IJob => job.Execute();
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) job.Execute(i);
            return default;
        }
        public static void Run<T>(this T job, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) job.Execute(i);
        }
    }
}

namespace Unity.Burst
{
    public enum FloatMode { Default, Strict, Deterministic, Fast }
    public enum FloatPrecision { Standard, High, Medium, Low }
    public enum OptimizeFor { Default, Performance, Size, FastCompilation, Balanced }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
        public BurstCompileAttribute(FloatPrecision floatPrecision, FloatMode floatMode) { }
        public FloatMode FloatMode { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
        public bool CompileSynchronously { get; set; }
        public bool DisableSafetyChecks { get; set; }
        public OptimizeFor OptimizeFor { get; set; }
    }
    [AttributeUsage(AttributeTargets.Method)] public sealed class BurstDiscardAttribute : Attribute { }
}
