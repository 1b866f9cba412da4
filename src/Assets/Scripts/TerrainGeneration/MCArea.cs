/*
 * Builds a mesh for one block of a voxel field with marching cubes, either on the main thread or
 * through a scheduled TerrainGenerationJob. Start names the object, allocates the weight array and
 * fills it from NoiseGenerator, along with a matching list of local grid positions. While a job is
 * running, Update does nothing. Otherwise it destroys the object, rebuilds a dirty mesh or
 * reinitialises, in that priority. A job writes into three persistent native lists, which
 * LateUpdate copies into the shared Mesh once the job reports completion and then clears for the
 * next run.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider))]
public class MCArea : MonoBehaviour
{
    /// <summary>
    /// Number of sample points per axis. There is one fewer cell than samples on each axis, so the
    /// default 17 gives 16×16×16 cells and 4913 weights.
    /// </summary>
    public int3 voxelSize = new int3(17,17,17);
    /// <summary>
    /// Threshold between the two sides of the surface: a corner whose weight is below it sets its
    /// bit in the cube index.
    /// </summary>
    public float isoLevel = 0.5f;
    public float noiseScale;
    public float noiseAmplitude;

    /// <summary>
    /// Set by Initialise and cleared by Update once it starts a rebuild; when jobs are on, the mesh
    /// only changes later, in LateUpdate.
    /// </summary>
    [HideInInspector] public bool isDirty;
    /// <summary>
    /// True from scheduling until LateUpdate applies the result; while it is set, Update ignores
    /// every other flag, so the shared native lists never have two writers.
    /// </summary>
    [HideInInspector] public bool jobStarted;
    /// <summary>
    /// Checked only when no job is running, so a pending job finishes before the object is
    /// destroyed.
    /// </summary>
    [HideInInspector] public bool forDestroy;
    /// <summary>
    /// Makes Update reallocate and refill the weights; because Initialise sets isDirty, the mesh is
    /// rebuilt on a following frame.
    /// </summary>
    [HideInInspector] public bool reInit;
    /// <summary>
    /// Used only for the object's name; the noise sample origin comes from transform.position
    /// instead.
    /// </summary>
    [HideInInspector] public int3 worldPosition;

    private List<Vector3> vertices = new List<Vector3>();
    private List<int> triangles = new List<int>();
    /// <summary>
    /// Vertex index for each of the 12 cube edges of the current cell, reused across cells; each
    /// flagged edge overwrites its slot before the triangle loop reads it.
    /// </summary>
    private int[] vlist = new int[12];

    /// <summary>
    /// Indexed as z * areaSizeXY + y * voxelSize.x + x, as DrawCubes walks it.
    /// </summary>
    private float[] voxelWeight;     // Value of each pixel
    private int[] blockMaterial;

    /// <summary>
    /// voxelSize.x * voxelSize.y, the index step between z slices; with the default size it is 289.
    /// </summary>
    private int areaSizeXY;
    private int materialSize;

    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private MeshCollider meshCollider;
    private Mesh mesh;
    private List<int>[] subtris;

    /// <summary>
    /// Edge vertices of the previous cell in the same row; its A–D slots feed this cell's edges 3,
    /// 7, 8 and 11.
    /// </summary>
    private VertexCache lastXCache;

    private TerrainGenerationJob terraGenJob;
    private JobHandle terraGenJobHandle;

    #region 
    // Marshal
    private NativeList<Vector3> jVertices;
    private NativeList<int> jTriangles;
    private NativeList<Vector2> jUVs;

    /// <summary>
    /// Local grid position of each weight, in the same order as voxelWeight, used as the endpoints
    /// for edge interpolation.
    /// </summary>
    private List<Vector3> points = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();

    /// <summary>
    /// Queues of vertex indices waiting for the cell one row up in y (yCache) or one slice up in z
    /// (zCache); entries are pushed in cell order and only the front is matched, by index.
    /// </summary>
    private List<VertexCache> yCache = new List<VertexCache>();
    private List<VertexCache> zCache = new List<VertexCache>();
    #endregion

    private void Awake(){
        // Persistent lists outlive single frames and are reused by every job run; OnDestroy
        // disposes them.
        jVertices = new NativeList<Vector3>(Allocator.Persistent);
        jTriangles = new NativeList<int>(Allocator.Persistent);
        jUVs = new NativeList<Vector2>(Allocator.Persistent);
    }

    /// <summary>
    /// InitObject must fetch the components before anything draws, and Initialise sets isDirty so
    /// the first Update builds the mesh.
    /// </summary>
    private void Start() {
        InitObject();
        Initialise();
        FillChunkData();
    }

    private void InitObject() {
        name = "MCArea[" + worldPosition.x + ", " + worldPosition.y + ", " + worldPosition.z + "]";
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        meshCollider = GetComponent<MeshCollider>();
        // One triangle list per material on the renderer; DrawCubes also sets the submesh count
        // from this value.
        materialSize = meshRenderer.materials.Length;
        subtris = new List<int>[materialSize];
        for (int i = 0; i < subtris.Length; i++){
            subtris[i] = new List<int>();
        }
    }

    private void Initialise() {
        mesh = new Mesh();
        areaSizeXY = voxelSize.x * voxelSize.y;

        // Both arrays hold one entry per sample point, for example 17·17·17 = 4913.
        voxelWeight = new float[areaSizeXY * voxelSize.z];
        blockMaterial = new int[areaSizeXY * voxelSize.z];

        isDirty = true;
    }

    private void FillChunkData(){
        // The casts truncate toward zero, so a position x of -2.7 becomes -2.
        int3 worldPos = new int3() { 
            x = (int)transform.position.x, 
            y = (int)transform.position.y, 
            z = (int)transform.position.z
        };
        // The noise result replaces the array from Initialise; the code below assumes it has
        // voxelSize.x·y·z entries.
        voxelWeight = NoiseGenerator.GenerateCaves3D(voxelSize, worldPos, noiseScale, noiseAmplitude);

        points.Clear();
        // Builds one position per weight so points[i] matches voxelWeight[i], using
        // Utils.IndexToXYZ with the x and y sizes.
        for (int i = 0; i < voxelWeight.Length; i++) {
            var pos = Utils.IndexToXYZ(i, voxelSize.x, voxelSize.y);
            points.Add(new Vector3(pos.x, pos.y, pos.z));
        }
    }

    private void Update() {
        // Nothing is done while a job is running, so neither the mesh nor the arrays change under
        // it.
        if (!jobStarted) {
            if (forDestroy) {
                Destroy(gameObject);
                return;
            }
            // Returns after starting a rebuild, so a reInit set in the same frame waits for a
            // later frame.
            if (isDirty) {
                if (Utils.useJobs) {
                    DrawCubesJob();
                }
                else {
                    DrawCubes();
                }
                isDirty = false;
                return;
            }
            // Reached only when the mesh is not dirty.
            if (reInit) {
                Initialise();
                FillChunkData();
                reInit = false;
            }
        }
    }

    private void DrawCubesJob() {
        // The job gets copies of the weights and positions, while the three output lists are the
        // persistent ones read back in LateUpdate.
        terraGenJob = new TerrainGenerationJob {
            areaSize = voxelSize,
            isoLevel = isoLevel,
            voxelWeight = new NativeArray<float>(voxelWeight, Allocator.TempJob),
            points = points.ToNativeArray(Allocator.TempJob),
            vertices = jVertices,
            triangles = jTriangles,
            uvs = jUVs,
        };

        // Only scheduled, not completed, so the main thread keeps running; jobStarted holds off
        // further work until LateUpdate sees completion.
        terraGenJobHandle = terraGenJob.Schedule();
        jobStarted = true;
    }

    private void LateUpdate() {
        if (jobStarted) {
            // Polling IsCompleted avoids stalling the frame; Complete is still called before the
            // native lists are read.
            if (terraGenJobHandle.IsCompleted){
                terraGenJobHandle.Complete();
                mesh.SetVertices(jVertices.ToArray());
                mesh.uv = jUVs.ToArray();
                mesh.triangles = jTriangles.ToArray();

                mesh.RecalculateNormals();

                // Renderer and collider both get the single Mesh instance owned by this component.
                meshFilter.sharedMesh = mesh;
                meshCollider.sharedMesh = mesh;

                // Emptied after copying so the next job run starts from empty lists.
                jVertices.Clear();
                jTriangles.Clear();
                jUVs.Clear();
                jobStarted = false;
            }
        }
    }

    private void OnDestroy(){
        // Releases the persistent lists allocated in Awake.
        jVertices.Dispose();
        jTriangles.Dispose();
        jUVs.Dispose();
    }

    /// <summary>
    /// Main-thread marching cubes: visits every cell in z, y, x order and classifies its eight
    /// corners. Each edge vertex is emitted once and handed to neighbouring cells through
    /// lastXCache, yCache and zCache.
    /// </summary>
    public void DrawCubes() {
        mesh.subMeshCount = materialSize;

        // calculate intersection position
        Vector3 interpolateVerts(int p1, int p2, float value0, float value1) {
            // Fraction along the edge where the weight crosses isoLevel; for example, isoLevel 0.5
            // with weights 0.2 and 0.8 gives mu 0.5, the edge midpoint.
            float mu = (isoLevel - value0) / (value1 - value0);
            return Vector3.Lerp(points[p1], points[p2], mu);
        }

        int gridIndex;
        float voxelValue0, voxelValue1;
        float voxelValue2, voxelValue3;
        float voxelValue4, voxelValue5;

        // The loops stop one short of each size because a cell needs the next sample on every
        // axis.
        for (int zAxis = 0; zAxis < voxelSize.z - 1; zAxis++) {
            for (int yAxis = 0; yAxis < voxelSize.y - 1; yAxis++) {
                for (int xAxis = 0; xAxis < voxelSize.x - 1; xAxis++) {
                    // With voxelSize 17, cell (x 2, y 1, z 1) has gridIndex 289 + 17 + 2 = 308.
                    gridIndex = zAxis * areaSizeXY + yAxis * voxelSize.x + xAxis;

                    // Corners 0–3 lie on the cell's lower z face, with 1 at (x+1,y), 2 at
                    // (x+1,y+1) and 3 at (x,y+1); corners 4–7 repeat them one slice up.
                    voxelValue0 = voxelWeight[gridIndex];
                    voxelValue1 = voxelWeight[gridIndex + 1];

                    voxelValue3 = voxelWeight[gridIndex + voxelSize.x];
                    voxelValue2 = voxelWeight[gridIndex + voxelSize.x + 1];

                    voxelValue4 = voxelWeight[gridIndex + areaSizeXY];
                    voxelValue5 = voxelWeight[gridIndex + areaSizeXY + 1];

                    float voxelValue6 = voxelWeight[gridIndex + areaSizeXY + voxelSize.x + 1];

                    float voxelValue7 = voxelWeight[gridIndex + areaSizeXY + voxelSize.x];

                    int cubeIndex = 0;

                    // Each corner below isoLevel sets one bit. If only corners 0 and 1 are below,
                    // cubeIndex is 3; 0 or 255 means the whole cell is on one side.
                    if (voxelValue0 < isoLevel) cubeIndex |= 1;
                    if (voxelValue1 < isoLevel) cubeIndex |= 2;
                    if (voxelValue2 < isoLevel) cubeIndex |= 4;
                    if (voxelValue3 < isoLevel) cubeIndex |= 8;
                    if (voxelValue4 < isoLevel) cubeIndex |= 16;
                    if (voxelValue5 < isoLevel) cubeIndex |= 32;
                    if (voxelValue6 < isoLevel) cubeIndex |= 64;
                    if (voxelValue7 < isoLevel) cubeIndex |= 128;

                    // A new row has no previous x cell to share from. The first cell of each z
                    // slice also drops y entries left from the previous slice's top row, which no
                    // cell can consume.
                    if (xAxis == 0) {
                        lastXCache = new VertexCache(-1);
                        if (yAxis == 0 && gridIndex != 0) {
                            yCache.Clear();
                        }
                    }

                    // Find the edge where the crossover occurred
                    int edgeCode = MCLookupTables.EdgeTable[cubeIndex];

                    // An empty cell pushes no cache entries, but it must still discard the front
                    // entries aimed at it, or they would block the queues for later cells.
                    if (edgeCode == 0) {
                        if (yCache.Count > 0 && gridIndex == yCache[0].index + voxelSize.x) {
                            yCache.RemoveAt(0);
                        }
                        if (zCache.Count > 0 && gridIndex == zCache[0].index + areaSizeXY) {
                            zCache.RemoveAt(0);
                        }
                        continue;
                    }

                    // Entries this cell hands on: selfCache goes to the next x cell, yUpCache to
                    // the cell one row up, zUpCache to the cell one slice up, each tagged with
                    // this cell's index.
                    VertexCache selfCache = new VertexCache(gridIndex);
                    VertexCache yUpCache = new VertexCache(gridIndex);
                    VertexCache zUpCache = new VertexCache(gridIndex);

                    VertexCache useYCache;
                    // The front entry is used only if it came from the cell exactly one row below;
                    // otherwise an entry built with -1 stands in, and the code treats -1 in a slot
                    // as no shared vertex.
                    if (yCache.Count > 0 && gridIndex == voxelSize.x + yCache[0].index) {
                        useYCache = yCache[0];
                        yCache.RemoveAt(0);
                    }
                    else {
                        useYCache = new VertexCache(-1);
                    }

                    VertexCache useZCache;
                    if (zCache.Count > 0 && gridIndex == areaSizeXY + zCache[0].index) {
                        useZCache = zCache[0];
                        zCache.RemoveAt(0);
                    }
                    else {
                        useZCache = new VertexCache(-1);
                    }

                    #region Calculate vertex coordinates and UV
                    if ((edgeCode & 1) != 0) {
                        Vector3 vertex0;

                        // Edge 0 is edge 2 of the cell below in y and edge 4 of the cell below in
                        // z, so either may already hold it.
                        if (useYCache.A != -1) {
                            vlist[0] = useYCache.A;
                        }
                        else if (useZCache.A != -1) {
                            vlist[0] = useZCache.A;
                        }
                        else {
                            vertex0 = interpolateVerts(gridIndex, gridIndex + 1, voxelValue0, voxelValue1);
                            vertices.Add(vertex0);
                            uvs.Add(new Vector2(vertex0.x, vertex0.z));
                            vlist[0] = vertices.Count - 1;
                        }
                    }
                    if ((edgeCode & 0b000000010) != 0) {
                        if (useZCache.B != -1) {
                            vlist[1] = useZCache.B;
                        }
                        else {
                            Vector3 vertex1 = interpolateVerts(gridIndex + 1, gridIndex + voxelSize.x + 1,
                                voxelValue1, voxelValue2);
                            vertices.Add(vertex1);
                            uvs.Add(new Vector2(vertex1.x, vertex1.z));
                            vlist[1] = vertices.Count - 1;
                        }
                        // Edge 1 is edge 3 of the next x cell.
                        selfCache.A = vlist[1];
                    }
                    if ((edgeCode & 0b000000100) != 0) {
                        if (useZCache.C != -1) {
                            vlist[2] = useZCache.C;
                        }
                        else {
                            Vector3 vertex2 = interpolateVerts(gridIndex + voxelSize.x, gridIndex + voxelSize.x + 1,
                                voxelValue3, voxelValue2);
                            vertices.Add(vertex2);
                            uvs.Add(new Vector2(vertex2.x, vertex2.z));
                            vlist[2] = vertices.Count - 1;
                        }
                        // Edge 2 becomes edge 0 of the cell one row up.
                        yUpCache.A = vlist[2];
                    }
                    if ((edgeCode & 0b000001000) != 0) {
                        if (lastXCache.A != -1) {
                            vlist[3] = lastXCache.A;
                        }
                        else if (useZCache.D != -1) {
                            vlist[3] = useZCache.D;
                        }
                        else {
                            Vector3 vertex3 = interpolateVerts(gridIndex, gridIndex + voxelSize.x,
                                voxelValue0, voxelValue3);
                            vertices.Add(vertex3);
                            uvs.Add(new Vector2(vertex3.x, vertex3.z));
                            vlist[3] = vertices.Count - 1;
                        }
                    }
                    if ((edgeCode & 0b000010000) != 0) {
                        if (useYCache.B != -1) {
                            vlist[4] = useYCache.B;
                        }
                        else {
                            Vector3 vertex4 = interpolateVerts(gridIndex + areaSizeXY, gridIndex + areaSizeXY + 1,
                                voxelValue4, voxelValue5);
                            vertices.Add(vertex4);
                            uvs.Add(new Vector2(vertex4.x, vertex4.z));
                            vlist[4] = vertices.Count - 1;
                        }
                        zUpCache.A = vlist[4];
                    }
                    // Edge 5 has no earlier neighbour in scan order, so it is always computed
                    // here, then passed on as the next x cell's edge 7 and the upper z cell's edge
                    // 1.
                    if ((edgeCode & 0b000100000) != 0) {
                        Vector3 vertex5 = interpolateVerts(gridIndex + areaSizeXY + 1, gridIndex + areaSizeXY + voxelSize.x + 1,
                                voxelValue5, voxelValue6);
                        vertices.Add(vertex5);
                        uvs.Add(new Vector2(vertex5.x, vertex5.z));
                        vlist[5] = vertices.Count - 1;
                        selfCache.B = vlist[5];
                        zUpCache.B = vlist[5];
                    }
                    // Edge 6 is always new; it serves as edge 4 one row up and edge 2 one slice
                    // up.
                    if ((edgeCode & 0b001000000) != 0) {
                        Vector3 vertex6 = interpolateVerts(gridIndex + areaSizeXY + voxelSize.x, gridIndex + areaSizeXY + voxelSize.x + 1,
                                voxelValue7, voxelValue6);
                        vertices.Add(vertex6);
                        uvs.Add(new Vector2(vertex6.x, vertex6.z));
                        vlist[6] = vertices.Count - 1;
                        yUpCache.B = vlist[6];
                        zUpCache.C = vlist[6];
                    }
                    if ((edgeCode & 0b010000000) != 0) {
                        if (lastXCache.B != -1) {
                            vlist[7] = lastXCache.B;
                        }
                        else {
                            Vector3 vertex7 = interpolateVerts(gridIndex + areaSizeXY, gridIndex + areaSizeXY + voxelSize.x,
                                voxelValue4, voxelValue7);
                            vertices.Add(vertex7);
                            uvs.Add(new Vector2(vertex7.x, vertex7.z));
                            vlist[7] = vertices.Count - 1;
                        }
                        zUpCache.D = vlist[7];
                    }
                    // Edge 8 matches edge 9 of the previous x cell and edge 11 of the cell one row
                    // below.
                    if ((edgeCode & 0b100000000) != 0) {
                        if (lastXCache.C != -1) {
                            vlist[8] = lastXCache.C;
                        }
                        else if (useYCache.D != -1) {
                            vlist[8] = useYCache.D;
                        }
                        else {
                            Vector3 vertex8 = interpolateVerts(gridIndex, gridIndex + areaSizeXY,
                                voxelValue0, voxelValue4);
                            vertices.Add(vertex8);
                            uvs.Add(new Vector2(vertex8.x, vertex8.z));
                            vlist[8] = vertices.Count - 1;
                        }
                    }
                    if ((edgeCode & 0b1000000000) != 0) {
                        if (useYCache.C != -1) {
                            vlist[9] = useYCache.C;
                        }
                        else {
                            Vector3 vertex9 = interpolateVerts(gridIndex + 1, gridIndex + areaSizeXY + 1,
                                voxelValue1, voxelValue5);
                            vertices.Add(vertex9);
                            uvs.Add(new Vector2(vertex9.x, vertex9.z));
                            vlist[9] = vertices.Count - 1;
                        }
                        selfCache.C = vlist[9];
                    }
                    // Edge 10 is always new and feeds edge 11 of the next x cell and edge 9 one
                    // row up.
                    if ((edgeCode & 0b10000000000) != 0) {
                        Vector3 vertex10 = interpolateVerts(gridIndex + voxelSize.x + 1, gridIndex + areaSizeXY + voxelSize.x + 1,
                                voxelValue2, voxelValue6);
                        vertices.Add(vertex10);
                        uvs.Add(new Vector2(vertex10.x, vertex10.z));
                        vlist[10] = vertices.Count - 1;
                        selfCache.D = vlist[10];
                        yUpCache.C = vlist[10];
                    }
                    if ((edgeCode & 0b100000000000) != 0) {
                        if (lastXCache.D != -1) {
                            vlist[11] = lastXCache.D;
                        }
                        else {
                            Vector3 vertex11 = interpolateVerts(gridIndex + voxelSize.x, gridIndex + areaSizeXY + voxelSize.x,
                                voxelValue3, voxelValue7);
                            vertices.Add(vertex11);
                            uvs.Add(new Vector2(vertex11.x, vertex11.z));
                            vlist[11] = vertices.Count - 1;
                        }
                        yUpCache.D = vlist[11];
                    }
                    #endregion

                    // Entries are pushed even when some slots are empty, keeping both queues in
                    // increasing index order for front-only matching.
                    lastXCache = selfCache;
                    yCache.Add(yUpCache);
                    zCache.Add(zUpCache);

                    // Each cube index owns 15 slots of the triangle table: up to five triples of
                    // edge numbers, ended early by -1.
                    int triIndex = cubeIndex * 15;
                    int iter = 0;
                    while (MCLookupTables.TriangleTable[triIndex + iter] != -1 && iter < 15) {
                        int t0 = MCLookupTables.TriangleTable[triIndex + iter];
                        int t1 = MCLookupTables.TriangleTable[triIndex + iter + 1];
                        int t2 = MCLookupTables.TriangleTable[triIndex + iter + 2];

                        // Edge numbers are mapped through vlist to shared vertex indices.
                        triangles.Add(vlist[t0]);
                        triangles.Add(vlist[t1]);
                        triangles.Add(vlist[t2]);
                        iter += 3;
                    }
                }
            }
        }
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();
        // Normals are recalculated after vertices and triangles are set, since they are derived
        // from them.
        mesh.RecalculateNormals();

        meshFilter.sharedMesh = mesh;
        gameObject.GetComponent<MeshCollider>().sharedMesh = mesh;

        // Clears the working lists so the next call starts empty; shared vertices are only reused
        // within one call.
        vertices.Clear();
        uvs.Clear();
        triangles.Clear();
        yCache.Clear();
        zCache.Clear();
    }
}
