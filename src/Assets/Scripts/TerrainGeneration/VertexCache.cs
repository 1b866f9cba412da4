/// <summary>
/// Vertex indices cached for the next cube. index is the i0 of the cube that owns them.
/// </summary>
public struct VertexCache
{
    /// <summary>
    /// ID of gridpoint 0
    /// </summary>
    public int index;
    /// <summary>
    /// Vertices ID in order to initiate face creation - starts from 0 to 11
    /// <para>Face - is a section of the grid which can contain up to 12 new vertices</para>
    /// 
    /// <para>You can divide grid into 3 sections: Bottom, Middle and Top</para>
    /// <para>Bottom - verts: 0 - 3</para>
    /// <para>Top - verts: 4 - 7</para>
    /// <para>Mid - verts: 8 - 11</para>
    /// </summary>
    public int A, B, C, D;

    /// <summary>
    /// -1 marks an empty slot. An index of -1 is used for caches that belong to no cube.
    /// </summary>
    public VertexCache(int i)
    {
        index = i;
        A = B = C = D = -1;
    }
}
