namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// One value for each corner of a marching cube, in the corner order of MarchingCubes_Data: the indexer reads
    /// corner 0..7, which is Corner1..Corner8.
    /// </summary>
    public struct VoxelCorner<T>
    {
        public T Corner1;
        public T Corner2;
        public T Corner3;
        public T Corner4;
        public T Corner5;
        public T Corner6;
        public T Corner7;
        public T Corner8;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Corner1;
                    case 1: return Corner2;
                    case 2: return Corner3;
                    case 3: return Corner4;
                    case 4: return Corner5;
                    case 5: return Corner6;
                    case 6: return Corner7;
                    case 7: return Corner8;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }
    }
}
