namespace Sollevik.VoxelGen
{
    /// <summary>
    /// One voxel sample handed to a voxel generator: its position, the depth level it belongs to and its value
    /// (0..255).
    /// </summary>
    public struct NativeVoxelModificationData
    {
        public float X;
        public float Y;
        public float Z;
        public byte Depth;
        public byte ID;
    }
}
