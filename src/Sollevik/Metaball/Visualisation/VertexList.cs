/*
 * Holds twelve values of one type in named fields and maps an edge index from 0 to 11 to its field
 * through a switch; as a struct, it carries no array and is copied by value.
 */
namespace Sollevik.Metaball.Visualisation
{
    /// <summary>
    /// One value for each of the twelve edges of a marching cube, read and written by edge index.
    /// </summary>
    public struct VertexList<T>
    {
        /// <summary>
        /// Field EdgeN belongs to edge N, and both switches below rely on this match between name
        /// and index.
        /// </summary>
        public T Edge0;
        public T Edge1;
        public T Edge2;
        public T Edge3;
        public T Edge4;
        public T Edge5;
        public T Edge6;
        public T Edge7;
        public T Edge8;
        public T Edge9;
        public T Edge10;
        public T Edge11;

        /// <summary>
        /// Only indices 0 through 11 are valid; any other index, negative ones included, throws
        /// IndexOutOfRangeException on both read and write.
        /// </summary>
        public T this[int index]
        {
            get
            {
                // For example, index 7 returns Edge7, while index 12 falls to the default case and
                // throws.
                switch (index)
                {
                    case 0: return Edge0;
                    case 1: return Edge1;
                    case 2: return Edge2;
                    case 3: return Edge3;
                    case 4: return Edge4;
                    case 5: return Edge5;
                    case 6: return Edge6;
                    case 7: return Edge7;
                    case 8: return Edge8;
                    case 9: return Edge9;
                    case 10: return Edge10;
                    case 11: return Edge11;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
            // Writing changes only this copy, so a VertexList returned by value must be stored
            // back for the new edge value to stay.
            set
            {
                switch (index)
                {
                    case 0: Edge0 = value; break;
                    case 1: Edge1 = value; break;
                    case 2: Edge2 = value; break;
                    case 3: Edge3 = value; break;
                    case 4: Edge4 = value; break;
                    case 5: Edge5 = value; break;
                    case 6: Edge6 = value; break;
                    case 7: Edge7 = value; break;
                    case 8: Edge8 = value; break;
                    case 9: Edge9 = value; break;
                    case 10: Edge10 = value; break;
                    case 11: Edge11 = value; break;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }
    }
}
