namespace dp
{
    /// <summary>
    /// The three vertex indices of a terrain triangle.
    /// </summary>
    public struct TriangleIndices
    {
        /// <summary>
        /// Nothing here checks the range; each index must lie within the vertex list it is used
        /// with.
        /// </summary>
        public int I0;
        public int I1;
        public int I2;
    }
}
