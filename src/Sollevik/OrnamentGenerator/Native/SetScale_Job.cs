using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

namespace Sollevik.OrnamentGenerator.Native
{
    /// <summary>
    /// Sets every copy's scale to the generator's ScaleMultiplier before the algorithms run, so the
    /// ones that multiply the scale start from it on each build.
    /// </summary>
    [BurstCompile]
    public struct SetScale_Job : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<NativeGenerator_Data> gdata;
        public NativeArray<Vector3> scaleData;

        public void Initialize(OrnamentGenerator_Native generator)
        {
            gdata = new NativeArray<NativeGenerator_Data>(1, Allocator.TempJob);
            gdata[0] = new NativeGenerator_Data(generator);
        }

        public void Execute(int index)
        {
            scaleData[index] = Vector3.one * gdata[0].ScaleMultiplier;
        }

        public void CleanUp()
        {
            gdata.Dispose();
        }
    }
}
