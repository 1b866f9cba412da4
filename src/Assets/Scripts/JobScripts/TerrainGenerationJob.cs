/*
 * Runs marching cubes over one block of voxel weights in a single Burst job, appending vertices,
 * per-vertex UVs and triangle indices to the caller's native lists. Cubes are visited with x
 * fastest, then y, then z. Each cube turns its eight corner weights into a case index, looks up
 * which of its twelve edges the surface crosses, places a vertex on each crossed edge and emits
 * triangles from that case's row in MCLookupTables. To avoid duplicate vertices on faces shared
 * with earlier cubes, VertexCache records are carried forward: one from the previous cube in the
 * row, a queue for the cube one row up and a queue for the cube one layer further along z.
 * voxelWeight and points use the same flat indexing, with points holding each grid corner's
 * position.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using System.Runtime.CompilerServices;

[BurstCompile]
public struct TerrainGenerationJob : IJob
{
    [ReadOnly] public int3 areaSize;
    [ReadOnly] public float isoLevel;
    /// <summary>
    /// The job system frees both input arrays when the job completes, so the caller must not
    /// dispose or read them afterwards.
    /// </summary>
    [ReadOnly, DeallocateOnJobCompletion] public NativeArray<float> voxelWeight;
    [ReadOnly, DeallocateOnJobCompletion] public NativeArray<UnityEngine.Vector3> points;

    /// <summary>
    /// vertices carries no WriteOnly because its Length is read to get the id of each vertex just
    /// added.
    /// </summary>
    public NativeList<UnityEngine.Vector3> vertices;
    [WriteOnly] public NativeList<int> triangles;
    [WriteOnly] public NativeList<UnityEngine.Vector2> uvs;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UnityEngine.Vector3 interpolateVerts(int p1, int p2, float value0, float value1)
    {
        // interp is how far along the edge isoLevel lies. With isoLevel 0.5, value0 0.2 and value1
        // 0.8 it is 0.3 / 0.6 = 0.5, the midpoint; it stays in 0..1 whenever isoLevel lies between
        // the two values.
        float interp = (isoLevel - value0) / (value1 - value0);
        return UnityEngine.Vector3.Lerp(points[p1], points[p2], interp);
    }

    #region Execute
    public void Execute()
    {
        // XY-Axis grid size
        int areaSlice = areaSize.x * areaSize.y;

        // Tmp mesh vertice holder
        UnityEngine.Vector3 vertexPos;

        // New vertices for every single triangle
        NativeArray<int> newPoints = new NativeArray<int>(12, Allocator.Temp);

        // Previous grid face cache
        VertexCache prevGridCache = new VertexCache(-1);
        // Current INPUT verts shared with newly generated vertices
        NativeList<VertexCache> vertCacheInput = new NativeList<VertexCache>(Allocator.Temp);
        // New verts in process of being created
        NativeList<VertexCache> vertCacheNew = new NativeList<VertexCache>(Allocator.Temp);

        // Each loop stops one short of its size because a cube needs its +1 neighbour on every
        // axis; a 17-point axis gives 16 cubes.
        for (int zAxis = 0; zAxis < areaSize.z - 1; zAxis++)
        {
            for (int yAxis = 0; yAxis < areaSize.y - 1; yAxis++)
            {
                for (int xAxis = 0; xAxis < areaSize.x - 1; xAxis++)
                {
                    // Cube base coord index
                    int gridIndex = zAxis * areaSlice + yAxis * areaSize.x + xAxis;

                    #region Cube Indices
                    // Corners 0 to 3 form the square at this z, and 4 to 7 the same square one
                    // slice further along z. Within a square, 1 is +x, 3 is +y and 2 is +x+y.
                    // Example for areaSize 17x17x17 (areaSlice 289) at x 1, y 2, z 0: i0 = 35, i1
                    // = 36, i3 = 52, i2 = 53, i4 = 324.
                    int i0 = gridIndex;
                    int i1 = i0 + 1;
                    int i3 = i0 + areaSize.x;
                    int i2 = i3 + 1;

                    int i4 = i0 + areaSlice;
                    int i5 = i1 + areaSlice;
                    int i7 = i3 + areaSlice;
                    int i6 = i2 + areaSlice;
                    #endregion

                    #region Cube Values
                    float voxelValue0 = voxelWeight[i0];
                    float voxelValue1 = voxelWeight[i1];
                    float voxelValue2 = voxelWeight[i2];
                    float voxelValue3 = voxelWeight[i3];
                    float voxelValue4 = voxelWeight[i4];
                    float voxelValue5 = voxelWeight[i5];
                    float voxelValue6 = voxelWeight[i6];
                    float voxelValue7 = voxelWeight[i7];
                    #endregion

                    // Determine the index into the edge table which tells us which vertices are inside of the surface
                    int cubeIndex = 0;
                    // Each corner below isoLevel sets its own bit, giving a case from 0 to 255:
                    // all corners below gives 255, none gives 0.
                    if (voxelValue0 < isoLevel) cubeIndex |= 1;
                    if (voxelValue1 < isoLevel) cubeIndex |= 2;
                    if (voxelValue2 < isoLevel) cubeIndex |= 4;
                    if (voxelValue3 < isoLevel) cubeIndex |= 8;
                    if (voxelValue4 < isoLevel) cubeIndex |= 16;
                    if (voxelValue5 < isoLevel) cubeIndex |= 32;
                    if (voxelValue6 < isoLevel) cubeIndex |= 64;
                    if (voxelValue7 < isoLevel) cubeIndex |= 128;

                    #region Vertex Caching
                    // End of row
                    if (xAxis == 0)
                    {
                        // Reset
                        prevGridCache = new VertexCache(-1);

                        // End of zAxis layer
                        if (yAxis == 0 && i0 != 0)
                        {
                            // i0 is nonzero here only for layers after the first. Entries left
                            // from the previous layer's top row aim at a row where no cube starts,
                            // so they are dropped to let the queue head match cubes in the new
                            // layer.
                            vertCacheInput.Clear();
                        }
                    }
                    // Find which edges are intersected by the surface
                    int edgeCode = MCLookupTables.EdgeTable[cubeIndex];

                    // No point creating anything on empty grid face
                    if (edgeCode == 0)
                    {
                        // Remove dead references to older IDS
                        if (vertCacheInput.Length > 0 && i0 == vertCacheInput[0].index + areaSize.x)
                        {
                            // Only the queue head is ever matched, so an empty cube must still
                            // consume the entry aimed at it; otherwise that entry would sit at the
                            // head and block matches for every later cube.
                            vertCacheInput.RemoveAt(0);
                        }

                        // The z queue is treated the same way, with entries aimed areaSlice
                        // further on.
                        if (vertCacheNew.Length > 0 && i0 == vertCacheNew[0].index + areaSlice)
                        {
                            vertCacheNew.RemoveAt(0);
                        }
                    }
                    else // Start building vertices
                    {
                        // These records collect the vertex ids this cube leaves on its +x, +y and
                        // +z faces. Each is tagged with i0 so later cubes can find it by offset,
                        // and -1 marks an edge with no vertex.
                        VertexCache newCachedVertsX = new VertexCache(i0);
                        VertexCache newCachedVertsY = new VertexCache(i0);
                        VertexCache newCachedVertsZ = new VertexCache(i0);

                        // Caches for previous cube/s depening on face we need
                        VertexCache firstEdgeCache;
                        // Entries enter the y queue in scan order, each aimed at the cube
                        // areaSize.x further on, so their targets also come in increasing order
                        // and only the head needs checking. A match is the y - 1 cube's record:
                        // its A to D are that cube's edges 2, 6, 10 and 11, which are this cube's
                        // edges 0, 4, 9 and 8.
                        if (vertCacheInput.Length > 0 && i0 == (areaSize.x) + vertCacheInput[0].index)
                        {
                            firstEdgeCache = vertCacheInput[0];
                            vertCacheInput.RemoveAt(0);
                        }
                        else
                            firstEdgeCache = new VertexCache(-1);    // Empty slate

                        VertexCache secondEdgeCache;
                        // A z queue match is the z - 1 cube's record: its A to D are that cube's
                        // edges 4, 5, 6 and 7, which are this cube's edges 0, 1, 2 and 3.
                        if (vertCacheNew.Length > 0 && i0 == areaSlice + vertCacheNew[0].index)
                        {
                            secondEdgeCache = vertCacheNew[0];
                            vertCacheNew.RemoveAt(0);
                        }
                        else
                            secondEdgeCache = new VertexCache(-1);   // Empty slate

                        #region Face Testing
                        // If point 0 is inside the surface and isn't shared
                        // Check if anything was cached from shared face
                        // Or create a new vertice

                        // Bottom face
                        // 0
                        if ((edgeCode & 1) != 0)
                        {
                            // Edge 0 (corners 0-1) is shared with both the y - 1 and the z - 1
                            // cube, so either cached id is reused. A new vertex is made only when
                            // neither cube left one.
                            if (firstEdgeCache.A != -1)
                            {
                                newPoints[0] = firstEdgeCache.A;
                            }
                            else if (secondEdgeCache.A != -1)
                            {
                                newPoints[0] = secondEdgeCache.A;
                            }
                            else
                            {
                                // Every new vertex gets a UV from its x and z position, so uvs
                                // stays the same length as vertices.
                                vertexPos = interpolateVerts(i0, i1, voxelValue0, voxelValue1);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                // The id is the index of the vertex just appended, and triangles
                                // refer to vertices by this id.
                                newPoints[0] = vertices.Length - 1;
                            }
                        }
                        // 1
                        if ((edgeCode & 2) != 0)
                        {
                            // Edge 1 (corners 1-2) can only come from the z - 1 cube, because the
                            // x - 1 and y - 1 cubes don't touch it.
                            if (secondEdgeCache.B != -1)
                            {
                                newPoints[1] = secondEdgeCache.B;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i1, i2, voxelValue1, voxelValue2);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[1] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsX.A = newPoints[1];
                        }
                        // 2
                        if ((edgeCode & 4) != 0)
                        {
                            if (secondEdgeCache.C != -1)
                            {
                                newPoints[2] = secondEdgeCache.C;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i3, i2, voxelValue3, voxelValue2);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[2] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsY.A = newPoints[2];
                        }
                        // 3
                        if ((edgeCode & 8) != 0)
                        {
                            // Edge 3 (corners 0-3) is the previous row cube's edge 1, kept in
                            // prevGridCache.A, or else the z - 1 cube's edge 7.
                            if (prevGridCache.A != -1)
                            {
                                newPoints[3] = prevGridCache.A;
                            }
                            else if (secondEdgeCache.D != -1)
                            {
                                newPoints[3] = secondEdgeCache.D;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i0, i3, voxelValue0, voxelValue3);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[3] = vertices.Length - 1;
                            }
                        }

                        // Top face
                        // 4
                        if ((edgeCode & 16) != 0)
                        {
                            // Edge 4 lies on this cube's +z face, so only the y - 1 cube can
                            // already have made it.
                            if (firstEdgeCache.B != -1)
                            {
                                newPoints[4] = firstEdgeCache.B;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i4, i5, voxelValue4, voxelValue5);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[4] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsZ.A = newPoints[4];
                        }
                        // 5
                        if ((edgeCode & 32) != 0)
                        {
                            // Edges 5, 6 and 10 touch only cubes that come later in scan order, so
                            // their vertices are always new. Each one is cached for two of the
                            // later neighbours.
                            vertexPos = interpolateVerts(i5, i6, voxelValue5, voxelValue6);
                            vertices.Add(vertexPos);
                            uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                            newPoints[5] = vertices.Length - 1;

                            // Cache
                            newCachedVertsX.B = newPoints[5];
                            newCachedVertsZ.B = newPoints[5];
                        }
                        // 6
                        if ((edgeCode & 64) != 0)
                        {
                            vertexPos = interpolateVerts(i7, i6, voxelValue7, voxelValue6);
                            vertices.Add(vertexPos);
                            uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                            newPoints[6] = vertices.Length - 1;

                            // Cache
                            newCachedVertsY.B = newPoints[6];
                            newCachedVertsZ.C = newPoints[6];
                        }
                        // 7
                        if ((edgeCode & 128) != 0)
                        {
                            // Edge 7 is the previous row cube's edge 5.
                            if (prevGridCache.B != -1)
                            {
                                newPoints[7] = prevGridCache.B;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i4, i7, voxelValue4, voxelValue7);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[7] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsZ.D = newPoints[7];
                        }

                        // Mid face
                        // 8
                        if ((edgeCode & 256) != 0)
                        {
                            // Edge 8 (corners 0-4) is the previous row cube's edge 9, or else the
                            // y - 1 cube's edge 11.
                            if (prevGridCache.C != -1)
                            {
                                newPoints[8] = prevGridCache.C;
                            }
                            else if (firstEdgeCache.D != -1)
                            {
                                newPoints[8] = firstEdgeCache.D;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i0, i4, voxelValue0, voxelValue4);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[8] = vertices.Length - 1;
                            }
                        }
                        // 9
                        if ((edgeCode & 512) != 0)
                        {
                            // Edge 9 is the y - 1 cube's edge 10.
                            if (firstEdgeCache.C != -1)
                            {
                                newPoints[9] = firstEdgeCache.C;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i1, i5, voxelValue1, voxelValue5);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[9] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsX.C = newPoints[9];
                        }
                        // 10
                        if ((edgeCode & 1024) != 0)
                        {
                            vertexPos = interpolateVerts(i2, i6, voxelValue2, voxelValue6);
                            vertices.Add(vertexPos);
                            uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                            newPoints[10] = vertices.Length - 1;

                            // Cache
                            newCachedVertsX.D = newPoints[10];
                            newCachedVertsY.C = newPoints[10];
                        }
                        // 11
                        if ((edgeCode & 2048) != 0)
                        {
                            // Edge 11 is the previous row cube's edge 10, kept in prevGridCache.D.
                            if (prevGridCache.D != -1)
                            {
                                newPoints[11] = prevGridCache.D;
                            }
                            else
                            {
                                vertexPos = interpolateVerts(i3, i7, voxelValue3, voxelValue7);
                                vertices.Add(vertexPos);
                                uvs.Add(new UnityEngine.Vector2(vertexPos.x, vertexPos.z));
                                newPoints[11] = vertices.Length - 1;
                            }

                            // Cache
                            newCachedVertsY.D = newPoints[11];
                        }
                        #endregion

                        #region Caching
                        // The +x record passes straight to the next cube in the row, while the +y
                        // and +z records are queued for the cubes areaSize.x and areaSlice further
                        // on. Only non-empty cubes add records, so a cube whose y - 1 or z - 1
                        // neighbour was empty finds no match and builds those vertices itself.
                        prevGridCache = newCachedVertsX;
                        vertCacheInput.Add(newCachedVertsY);
                        vertCacheNew.Add(newCachedVertsZ);

                        // Memory helpers
                        int triIndex = cubeIndex * 15;

                        int iter = 0;
                        // Each case owns 15 entries in TriangleTable, read three at a time as edge
                        // numbers and ended by -1, so one case gives at most five triangles.
                        // Example: if a row begins 0, 8, 3, triangles gets newPoints[0],
                        // newPoints[8] and newPoints[3].
                        while (MCLookupTables.TriangleTable[triIndex + iter] != -1 && iter < 15)
                        {
                            int t0 = MCLookupTables.TriangleTable[triIndex + iter];
                            int t1 = MCLookupTables.TriangleTable[triIndex + iter + 1];
                            int t2 = MCLookupTables.TriangleTable[triIndex + iter + 2];

                            triangles.Add(newPoints[t0]);
                            triangles.Add(newPoints[t1]);
                            triangles.Add(newPoints[t2]);

                            iter += 3;
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
