namespace Sollevik.Utility
{
    /// <summary>
    /// One use of a vertex: the triangle it belongs to and its index in the vertex list.
    /// </summary>
    public struct VertexEntry
    {
        public int TriangleIndex;
        public int VertexIndex;

        public VertexEntry(int triangleIndex, int vertexIndex)
        {
            TriangleIndex = triangleIndex;
            VertexIndex = vertexIndex;
        }
    }
}
