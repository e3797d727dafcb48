// Stand-in of the Unity engine's SystemInfo, for building and running the project outside Unity.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount => System.Environment.ProcessorCount;
    }
}
