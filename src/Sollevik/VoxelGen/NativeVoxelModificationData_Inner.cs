namespace Sollevik.VoxelGen
{
    /// <summary>
    /// One cell of a modifier's template: its position in the generator's finest voxel units, measured from the
    /// template's first cell, the depth it was made for, and its value (0..255).
    /// </summary>
    public struct NativeVoxelModificationData_Inner
    {
        public int X;
        public int Y;
        public int Z;
        public byte Depth;
        public int ID;
    }
}
