/*
 * Builds a mesh for one chunk of a voxel grid with marching cubes. Start fills the density array
 * voxelWeight and the per-voxel material array blockMaterial. DrawCubes then walks every cell,
 * compares its eight corners with isoLevel, places vertices on the crossed edges and groups the
 * triangles into one submesh per renderer material. Vertices on edges that a cell shares with an
 * already visited cell are reused through lastXBuffer, yBuffer and zBuffer, so each crossing is
 * created once. The public Get, Set and Change methods only edit the arrays, and callers must call
 * DrawCubes afterwards, because it rebuilds the whole mesh from them.
 */
using System.Collections.Generic;
using UnityEngine;

public class mcChunk : MonoBehaviour
{
    // Chunk dimensions
    public Vector3Int chunkSize = new Vector3Int(16, 8, 16);
    /// <summary>
    /// A corner counts as below the surface when its weight is strictly less than this value, and
    /// edge vertices are placed where the interpolated weight equals it.
    /// </summary>
    public float isoLevel = 0.5f;

    // Mesh data
    private MeshFilter meshFilter;
    private Mesh mesh;
    private List<Vector3> vertices = new List<Vector3>();
    private List<int> triangles = new List<int>();

    /// <summary>
    /// Scratch table that maps each of the 12 cube edges to a vertex index for the current cell;
    /// entries written by earlier cells remain until they are overwritten.
    /// </summary>
    private int[] vlist = new int[12];

    /// <summary>
    /// Density per voxel, indexed x + y*chunkSize.x + z*chunkSizeXY; SetVoxelValue keeps edited
    /// values in 0..1.
    /// </summary>
    private float[] voxelWeight;
    /// <summary>
    /// Submesh index per voxel, with the same indexing; each cell takes the value stored at its
    /// lowest corner.
    /// </summary>
    private int[] blockMaterial;

    // Marching Cubes data
    private List<Vector3> points = new List<Vector3>();
    /// <summary>
    /// Runs parallel to vertices: each vertex gets its own x and z as UV, which is a top-down
    /// projection.
    /// </summary>
    private List<Vector2> uvs = new List<Vector2>();

    /// <summary>
    /// Number of voxels in one z layer, which is the index stride between neighbours along z.
    /// </summary>
    private int chunkSizeXY;

    /// <summary>
    /// Number of renderer materials, which is also used as the submesh count.
    /// </summary>
    private int materialSize;
    /// <summary>
    /// One index list per submesh; DrawCubes fills the lists and empties them after handing them to
    /// the mesh.
    /// </summary>
    private List<int>[] subtris;
    /// <summary>
    /// FIFO queues of edge vertices that a cell passes to its neighbour one row up (yBuffer,
    /// cubeIndex + chunkSize.x) and one layer up (zBuffer, cubeIndex + chunkSizeXY). Entries are
    /// pushed in scan order, and the consumer pops the head when its own index matches.
    /// </summary>
    private List<VertexCache> yBuffer = new List<VertexCache>(), zBuffer = new List<VertexCache>();
    /// <summary>
    /// Edge vertices of the previous cell in the same row, read by the cell at cubeIndex + 1.
    /// </summary>
    private VertexCache lastXBuffer;

    /// <summary>
    /// The order of steps matters. materialSize sizes subtris, chunkSizeXY sizes the arrays, and
    /// FillChunkData must fill voxelWeight and points before DrawCubes reads them. The MeshRenderer
    /// and MeshCollider are fetched rather than added, so they must already be on this GameObject.
    /// </summary>
    void Start()
    {
        materialSize = GetComponent<MeshRenderer>().materials.Length;
        subtris = new List<int>[materialSize];
        for (int i = 0; i < subtris.Length; ++i)
        {
            subtris[i] = new List<int>();
        }

        chunkSizeXY = chunkSize.x * chunkSize.y;
        meshFilter = gameObject.AddComponent<MeshFilter>();
        voxelWeight = new float[chunkSizeXY * chunkSize.z];
        blockMaterial = new int[chunkSizeXY * chunkSize.z];

        FillChunkData();
        DrawCubes();
        return;
    }

    // Populate the grid arrays
    void FillChunkData()
    {
        for (int z = 0; z < chunkSize.z; z++)
        {
            for (int y = 0; y < chunkSize.y; y++)
            {
                for (int x = 0; x < chunkSize.x; x++)
                {
                    // Linear index with x running fastest. For example, in a 16×8×16 chunk
                    // chunkSizeXY is 128, so voxel (3,2,1) maps to 128 + 32 + 3 = 163.
                    int n = z * chunkSizeXY + y * chunkSize.x + x;
                    // The outer shell of voxels is set to 0, below isoLevel, so the surface closes
                    // inside the chunk.
                    if (z == 0 || z == chunkSize.z - 1 || y == 0 || y == chunkSize.y - 1 ||
                        x == 0 || x == chunkSize.x - 1)
                    {
                        voxelWeight[n] = 0;
                    }
                    else if (z == 1 || z == chunkSize.z - 2 || y == 1 || y == chunkSize.y - 2 ||
                        x == 1 || x == chunkSize.x - 2)
                    {
                        // The second shell gets a random weight w in 0.5..1, so it counts as
                        // solid. The crossing toward the outer shell lands at mu = 0.5 / w,
                        // anywhere from halfway (w = 1) to right on this voxel (w = 0.5), which
                        // roughens the surface.
                        voxelWeight[n] = 0.5f + UnityEngine.Random.value * 0.5f;
                    }
                    else
                    {
                        voxelWeight[n] = 1;
                        // Only interior voxels get a random material. Random.value * (materialSize
                        // - 2) + 1.5 truncates to 1..materialSize-1; with 3 materials it spans
                        // 1.5..2.5 and gives 1 or 2.
                        blockMaterial[n] = (int)(UnityEngine.Random.value * (materialSize - 2) + 1.5f);
                    }
                    // Appended in the same z, y, x order as n, so points[n] is the position of
                    // voxel n, which interpolateVerts relies on.
                    points.Add(new Vector3(x, y, z));
                }
            }
        }
        return;
    }

    /// <summary>
    /// Rebuilds the whole mesh from voxelWeight and blockMaterial and assigns it to the MeshFilter
    /// and MeshCollider. The vertex, uv and buffer lists are cleared at the end, so each call
    /// starts empty.
    /// </summary>
    public void DrawCubes()
    {
        mesh = new Mesh();
        mesh.subMeshCount = materialSize;

        // The loops stop one short on each axis because every cell reads its +1 neighbours in x, y
        // and z.
        for (int z = 0; z < chunkSize.z - 1; z++)
        {
            Vector3 vertexPosition;

            for (int y = 0; y < chunkSize.y - 1; y++)
            {
                for (int x = 0; x < chunkSize.x - 1; x++)
                {
                    int cubeIndex = z * chunkSizeXY + y * chunkSize.x + x;

                    // Volume cube
                    int i0 = cubeIndex, i1 = cubeIndex + 1, i2 = cubeIndex + chunkSize.x, i3 = cubeIndex + chunkSize.x + 1;
                    // i0..i3 lie in layer z and i4..i7 in layer z+1; +1 steps in x and
                    // +chunkSize.x steps in y.
                    int i4 = cubeIndex + chunkSizeXY, i5 = cubeIndex + chunkSizeXY + 1, i6 = cubeIndex + chunkSizeXY + chunkSize.x + 1, i7 = cubeIndex + chunkSizeXY + chunkSize.x;

                    // value2 reads i3 and value3 reads i2, so value0..value3 and value4..value7
                    // each go around a face in corner order.
                    float value0 = voxelWeight[i0], value1 = voxelWeight[i1], value2 = voxelWeight[i3], value3 = voxelWeight[i2];
                    float value4 = voxelWeight[i4], value5 = voxelWeight[i5], value6 = voxelWeight[i6], value7 = voxelWeight[i7];

                    int cubeFlags = 0;
                    // Bit k is set when corner k is below isoLevel, and the resulting code 0..255
                    // selects the rows in both lookup tables.
                    if (value0 < isoLevel) cubeFlags |= 1;
                    if (value1 < isoLevel) cubeFlags |= 2;
                    if (value2 < isoLevel) cubeFlags |= 4;
                    if (value3 < isoLevel) cubeFlags |= 8;
                    if (value4 < isoLevel) cubeFlags |= 16;
                    if (value5 < isoLevel) cubeFlags |= 32;
                    if (value6 < isoLevel) cubeFlags |= 64;
                    if (value7 < isoLevel) cubeFlags |= 128;

                    // A row starts here with no previous cell in x, so the x cache is emptied.
                    if (x == 0)
                    {
                        lastXBuffer = new VertexCache(-1);
                        // A new z layer starts, and the previous layer's top-row yBuffer entries
                        // have no consumer, so they are dropped.
                        if (y == 0 && cubeIndex != 0)
                        {
                            yBuffer.Clear();
                        }
                    }

                    // Cell has no surface. Make sure to update buffer lists before continuing.
                    int edgeFlags = MCLookupTables.EdgeTable[cubeFlags];
                    // EdgeTable gives a 12-bit mask of the crossed edges; a mask of 0 means no
                    // edge of this cell is crossed.
                    if (edgeFlags == 0)
                    {
                        // Even without a surface, this cell pops any entry addressed to it.
                        // Otherwise that head would stay in the queue and block every entry behind
                        // it.
                        if (yBuffer.Count > 0 && cubeIndex == yBuffer[0].index + chunkSize.x)
                        {
                            yBuffer.RemoveAt(0);
                        }
                        if (zBuffer.Count > 0 && cubeIndex == zBuffer[0].index + chunkSizeXY)
                        {
                            zBuffer.RemoveAt(0);
                        }
                        continue;
                    }
                    // Caches for the next x, y and z neighbours, tagged with this cell's index so
                    // the consumers can match them.
                    VertexCache xVertCache = new VertexCache(cubeIndex),
                        yVertCache = new VertexCache(cubeIndex),
                        zVertCache = new VertexCache(cubeIndex);
                    // Entries addressed to this cell from below in y and z. A VertexCache(-1)
                    // stands for none, and -1 in a field means no vertex.
                    VertexCache inYBuffer, inZBuffer;
                    if (yBuffer.Count > 0 && cubeIndex == chunkSize.x + yBuffer[0].index)
                    {
                        inYBuffer = yBuffer[0];
                        yBuffer.RemoveAt(0);
                    }
                    else
                    {
                        inYBuffer = new VertexCache(-1);
                    }
                    if(zBuffer.Count > 0 && cubeIndex == chunkSizeXY + zBuffer[0].index)
                    {
                        inZBuffer = zBuffer[0];
                        zBuffer.RemoveAt(0);
                    }
                    else
                    {
                        inZBuffer = new VertexCache(-1);
                    }


                    // Edge 0 (corners 0–1) is edge 2 of the y neighbour and edge 4 of the z
                    // neighbour, so it is reused from either before a new vertex is made.
                    if ((edgeFlags & 1) != 0)
                    {
                        if (inYBuffer.A != -1)
                        {
                            vlist[0] = inYBuffer.A;
                        }
                        else if (inZBuffer.A != -1)
                        {
                            vlist[0] = inZBuffer.A;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i0, i1, value0, value1);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[0] = vertices.Count - 1;
                        }
                    }
                    // Edge 1 (corners 1–2) can only come from the z neighbour's edge 5, and it
                    // becomes edge 3 of the next x cell.
                    if ((edgeFlags & 2) != 0)
                    {
                        if (inZBuffer.B != -1)
                        {
                            vlist[1] = inZBuffer.B;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i1, i3, value1, value2);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[1] = vertices.Count - 1;
                        }
                        xVertCache.A = vlist[1];
                    }
                    // Edge 2 (corners 3–2) is the z neighbour's edge 6, and it becomes edge 0 of
                    // the next y cell.
                    if ((edgeFlags & 4) != 0)
                    {
                        if (inZBuffer.C != -1)
                        {
                            vlist[2] = inZBuffer.C;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i2, i3, value3, value2);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[2] = vertices.Count - 1;
                        }
                        yVertCache.A = vlist[2];
                    }
                    // Edge 3 (corners 0–3) was edge 1 of the previous cell in the row or edge 7 of
                    // the z neighbour.
                    if ((edgeFlags & 8) != 0)
                    {
                        if (lastXBuffer.A != -1)
                        {
                            vlist[3] = lastXBuffer.A;
                        }
                        else if (inZBuffer.D != -1)
                        {
                            vlist[3] = inZBuffer.D;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i0, i2, value0, value3);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[3] = vertices.Count - 1;
                        }
                    }
                    // Edge 4 (corners 4–5) comes from the y neighbour's edge 6 and becomes edge 0
                    // of the next z cell.
                    if ((edgeFlags & 16) != 0)
                    {
                        if (inYBuffer.B != -1)
                        {
                            vlist[4] = inYBuffer.B;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i4, i5, value4, value5);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[4] = vertices.Count - 1;
                        }
                        zVertCache.A = vlist[4];
                    }
                    // Edges 5, 6 and 10 lie where no visited cell reaches, so their vertices are
                    // always new. Each of these edges is handed on to two later neighbours.
                    if ((edgeFlags & 32) != 0)
                    {
                        vertexPosition = interpolateVerts(i5, i6, value5, value6);
                        vertices.Add(vertexPosition);
                        uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                        vlist[5] = vertices.Count - 1;
                        xVertCache.B = vlist[5];
                        zVertCache.B = vlist[5];
                    }
                    if ((edgeFlags & 64) != 0)
                    {
                        vertexPosition = interpolateVerts(i7, i6, value7, value6);
                        vertices.Add(vertexPosition);
                        uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                        vlist[6] = vertices.Count - 1;
                        yVertCache.B = vlist[6];
                        zVertCache.C = vlist[6];
                    }
                    // Edge 7 (corners 4–7) was edge 5 of the previous x cell, and it becomes edge
                    // 3 of the next z cell.
                    if ((edgeFlags & 128) != 0)
                    {
                        if (lastXBuffer.B != -1)
                        {
                            vlist[7] = lastXBuffer.B;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i4, i7, value4, value7);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[7] = vertices.Count - 1;

                        }
                        zVertCache.D = vlist[7];
                    }
                    // Edge 8 (corners 0–4) matches edge 9 of the previous x cell or edge 11 of the
                    // y neighbour.
                    if ((edgeFlags & 256) != 0)
                    {
                        if (lastXBuffer.C != -1)
                        {
                            vlist[8] = lastXBuffer.C;
                        }
                        else if (inYBuffer.D != -1)
                        {
                            vlist[8] = inYBuffer.D;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i0, i4, value0, value4);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[8] = vertices.Count - 1;

                        }
                    }
                    // Edge 9 (corners 1–5) matches edge 10 of the y neighbour and becomes edge 8
                    // of the next x cell.
                    if ((edgeFlags & 512) != 0)
                    {
                        if (inYBuffer.C != -1)
                        {
                            vlist[9] = inYBuffer.C;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i1, i5, value1, value5);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[9] = vertices.Count - 1;

                        }
                        xVertCache.C = vlist[9];
                    }
                    if ((edgeFlags & 1024) != 0)
                    {
                        vertexPosition = interpolateVerts(i3, i6, value2, value6);
                        vertices.Add(vertexPosition);
                        uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                        vlist[10] = vertices.Count - 1;
                        xVertCache.D = vlist[10];
                        yVertCache.C = vlist[10];
                    }
                    // Edge 11 (corners 3–7) matches edge 10 of the previous x cell and becomes
                    // edge 8 of the next y cell.
                    if ((edgeFlags & 2048) != 0)
                    {
                        if (lastXBuffer.D != -1)
                        {
                            vlist[11] = lastXBuffer.D;
                        }
                        else
                        {
                            vertexPosition = interpolateVerts(i2, i7, value3, value7);
                            vertices.Add(vertexPosition);
                            uvs.Add(new Vector2(vertexPosition.x, vertexPosition.z));
                            vlist[11] = vertices.Count - 1;

                        }
                        yVertCache.D = vlist[11];
                    }

                    // These are pushed even when some fields are unset, so every surface cell
                    // leaves one entry in each queue, in scan order.
                    lastXBuffer = xVertCache;
                    yBuffer.Add(yVertCache);
                    zBuffer.Add(zVertCache);


                    // Fill the actual tris/materials. All the verts have been created.
                    // Get the triangle set [out of 5 possible] that is relevant to our given situation
                    for (int i = 15 * cubeFlags, j = 0; MCLookupTables.TriangleTable[i + j] != -1 && j < 15; j += 3)
                    {
                        // TriangleTable holds 15 slots per case, as edge numbers in triples, ended
                        // by -1 or after five triangles. Each edge number is turned into a vertex
                        // index through vlist.
                        int ind0 = MCLookupTables.TriangleTable[i + j],
                            ind1 = MCLookupTables.TriangleTable[i + j + 1],
                            ind2 = MCLookupTables.TriangleTable[i + j + 2];
                        // triangles only feeds the logged count; the mesh takes its indices from
                        // subtris.
                        triangles.Add(vlist[ind0]);
                        triangles.Add(vlist[ind1]);
                        triangles.Add(vlist[ind2]);

                        // A cell uses the material at cubeIndex. FillChunkData sets materials only
                        // for interior voxels, so cells starting on the two outer shells use index
                        // 0 unless SetBlockMaterial changes them. The value must be below
                        // materialSize.
                        int ind = blockMaterial[cubeIndex];
                        subtris[ind].Add(vlist[ind0]);
                        subtris[ind].Add(vlist[ind1]);
                        subtris[ind].Add(vlist[ind2]);
                    }
                }
            }
        }

        Debug.Log("Verts: " + vertices.Count);
        Debug.Log("Tris: " + triangles.Count/3);
        Debug.Log("Submeshes: " + mesh.subMeshCount);

        // Bind the mesh data
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        // Submesh i is paired with renderer material i, and each list is emptied for the next
        // rebuild.
        for (int i = 0; i < materialSize; ++i)
        {
            mesh.SetTriangles(subtris[i].ToArray(), i);
            subtris[i].Clear();
        }
        // Runs after the indices are set; because edge vertices are shared, their normals are
        // averaged across neighbouring cells.
        mesh.RecalculateNormals();
        meshFilter.sharedMesh = mesh;
        // The collider gets the same mesh, so edits also change collision.
        gameObject.GetComponent<MeshCollider>().sharedMesh = mesh;

        // points is not cleared because voxel positions never change and interpolateVerts still
        // needs it.
        vertices.Clear();
        uvs.Clear();
        triangles.Clear();
        yBuffer.Clear();
        zBuffer.Clear();

        return;

        // Local function that finds where the weight crosses isoLevel along an edge. For example,
        // isoLevel 0.5 with weights 0 and 0.8 gives mu = 0.625, and Vector3.Lerp clamps mu to
        // 0..1.
        Vector3 interpolateVerts(int p1, int p2, float value0, float value1)
        {
            float mu = (isoLevel - value0) / (value1 - value0);
            return Vector3.Lerp(points[p1], points[p2], mu);
        }
    }

    /// <summary>
    /// Clamps the coordinates into the grid first, so an out-of-range voxel reads the nearest
    /// border voxel. For example, (-3, 5, 20) in a 16×8×16 chunk reads (0, 5, 15).
    /// </summary>
    public float GetVoxelValue(Vector3Int voxel)
    {
        float value;
        voxel.Clamp(Vector3Int.zero, new Vector3Int(chunkSize.x - 1, chunkSize.y - 1, chunkSize.z - 1));
        value = voxelWeight[voxel.x + voxel.y * chunkSize.x + voxel.z * chunkSizeXY];

        return value;
    }

    /// <summary>
    /// Clamps both the coordinates and the weight; the mesh is not rebuilt here.
    /// </summary>
    public void SetVoxelValue(Vector3Int voxel, float value)
    {
        voxel.Clamp(Vector3Int.zero, new Vector3Int(chunkSize.x - 1, chunkSize.y - 1, chunkSize.z - 1));
        value = Mathf.Clamp01(value);
        voxelWeight[voxel.x + voxel.y * chunkSize.x + voxel.z * chunkSizeXY] = value;
    }

    /// <summary>
    /// Adds a delta, and SetVoxelValue keeps the sum in 0..1, so 0.95 + 0.1 stores 1.
    /// </summary>
    public void ChangeVoxelValue(Vector3Int block, float value)
    {
        SetVoxelValue(block, GetVoxelValue(block) + value);
    }

    /// <summary>
    /// The coordinates are clamped, but materialIndex is stored as given, and DrawCubes later uses
    /// it as a submesh index.
    /// </summary>
    public void SetBlockMaterial(Vector3Int block, int materialIndex)
    {
        block.Clamp(Vector3Int.zero, new Vector3Int(chunkSize.x - 1, chunkSize.y - 1, chunkSize.z - 1));
        blockMaterial[block.x + block.y * chunkSize.x + block.z * chunkSizeXY] = materialIndex;
    }

    void Update()
    {
        
    }
}
