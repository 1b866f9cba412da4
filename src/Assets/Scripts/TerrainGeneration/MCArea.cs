using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider))]
public class MCArea : MonoBehaviour
{
    public int3 voxelSize = new int3(17,17,17);
    public float isoLevel = 0.5f;
    public float noiseScale;
    public float noiseAmplitude;

    [HideInInspector] public bool isDirty;
    [HideInInspector] public bool jobStarted;
    [HideInInspector] public bool forDestroy;
    [HideInInspector] public bool reInit;
    [HideInInspector] public int3 worldPosition;

    private List<Vector3> vertices = new List<Vector3>();
    private List<int> triangles = new List<int>();
    private int[] vlist = new int[12];

    private float[] voxelWeight;     // Value of each pixel
    private int[] blockMaterial;

    private int areaSizeXY;
    private int materialSize;

    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private MeshCollider meshCollider;
    private Mesh mesh;
    private List<int>[] subtris;

    private VertexCache lastXCache;

    private TerrainGenerationJob terraGenJob;
    private JobHandle terraGenJobHandle;

    #region 
    // Marshal
    private NativeList<Vector3> jVertices;
    private NativeList<int> jTriangles;
    private NativeList<Vector2> jUVs;

    private List<Vector3> points = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();

    private List<VertexCache> yCache = new List<VertexCache>();
    private List<VertexCache> zCache = new List<VertexCache>();
    #endregion

    private void Awake(){
        jVertices = new NativeList<Vector3>(Allocator.Persistent);
        jTriangles = new NativeList<int>(Allocator.Persistent);
        jUVs = new NativeList<Vector2>(Allocator.Persistent);
    }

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
        materialSize = meshRenderer.materials.Length;
        subtris = new List<int>[materialSize];
        for (int i = 0; i < subtris.Length; i++){
            subtris[i] = new List<int>();
        }
    }

    private void Initialise() {
        mesh = new Mesh();
        areaSizeXY = voxelSize.x * voxelSize.y;

        voxelWeight = new float[areaSizeXY * voxelSize.z];
        blockMaterial = new int[areaSizeXY * voxelSize.z];

        isDirty = true;
    }

    private void FillChunkData(){
        int3 converWPos = new int3() { 
            x = (int)transform.position.x, 
            y = (int)transform.position.y, 
            z = (int)transform.position.z
        };
        voxelWeight = NoiseGenerator.GenerateCaves3D(voxelSize, converWPos, noiseScale, noiseAmplitude);

        points.Clear();
        for (int i = 0; i < voxelWeight.Length; i++) {
            var pos = Utils.IndexToXYZ(i, voxelSize.x, voxelSize.y);
            points.Add(new Vector3(pos.x, pos.y, pos.z));
        }
    }

    private void Update() {
        if (!jobStarted) {
            if (forDestroy) {
                Destroy(gameObject);
                return;
            }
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
            if (reInit) {
                Initialise();
                FillChunkData();
                reInit = false;
            }
        }
    }

    private void DrawCubesJob() {
        terraGenJob = new TerrainGenerationJob {
            areaSize = voxelSize,
            isoLevel = isoLevel,
            voxelWeight = new NativeArray<float>(voxelWeight, Allocator.TempJob),
            points = points.ToNativeArray(Allocator.TempJob),
            vertices = jVertices,
            triangles = jTriangles,
            uvs = jUVs,
        };

        terraGenJobHandle = terraGenJob.Schedule();
        jobStarted = true;
    }

    private void LateUpdate() {
        if (jobStarted) {
            if (terraGenJobHandle.IsCompleted){
                terraGenJobHandle.Complete();
                mesh.SetVertices(jVertices.ToArray());
                mesh.uv = jUVs.ToArray();
                mesh.triangles = jTriangles.ToArray();

                mesh.RecalculateNormals();

                meshFilter.sharedMesh = mesh;
                meshCollider.sharedMesh = mesh;

                jVertices.Clear();
                jTriangles.Clear();
                jUVs.Clear();
                jobStarted = false;
            }
        }
    }

    private void OnDestroy(){
        jVertices.Dispose();
        jTriangles.Dispose();
        jUVs.Dispose();
    }

    public void DrawCubes() {
        mesh.subMeshCount = materialSize;

        // calculate intersection position
        Vector3 interpolateVerts(int p1, int p2, float value0, float value1) {
            float mu = 0.5f;
            mu = (isoLevel - value0) / (value1 - value0);
            return Vector3.Lerp(points[p1], points[p2], mu);
        }

        int _xyzPos;
        float _voxel_wb, _voxel_et;
        float _voxel_wb_y, _voxel_et_y;
        float _voxel_wb_z, _voxel_et_z;

        for (int z_loop = 0; z_loop < voxelSize.z - 1; z_loop++) {
            for (int y_loop = 0; y_loop < voxelSize.y - 1; y_loop++) {
                for (int x_loop = 0; x_loop < voxelSize.x - 1; x_loop++) {
                    _xyzPos = z_loop * areaSizeXY + y_loop * voxelSize.x + x_loop;

                    _voxel_wb = voxelWeight[_xyzPos];
                    _voxel_et = voxelWeight[_xyzPos + 1];

                    _voxel_wb_y = voxelWeight[_xyzPos + voxelSize.x];
                    _voxel_et_y = voxelWeight[_xyzPos + voxelSize.x + 1];

                    _voxel_wb_z = voxelWeight[_xyzPos + areaSizeXY];
                    _voxel_et_z = voxelWeight[_xyzPos + areaSizeXY + 1];

                    float entryPosV6 = voxelWeight[_xyzPos + areaSizeXY + voxelSize.x + 1];

                    float entryPosV7 = voxelWeight[_xyzPos + areaSizeXY + voxelSize.x];

                    int cubeindex = 0;

                    if (_voxel_wb < isoLevel) cubeindex |= 1;
                    if (_voxel_et < isoLevel) cubeindex |= 2;
                    if (_voxel_et_y < isoLevel) cubeindex |= 4;
                    if (_voxel_wb_y < isoLevel) cubeindex |= 8;
                    if (_voxel_wb_z < isoLevel) cubeindex |= 16;
                    if (_voxel_et_z < isoLevel) cubeindex |= 32;
                    if (entryPosV6 < isoLevel) cubeindex |= 64;
                    if (entryPosV7 < isoLevel) cubeindex |= 128;

                    if (x_loop == 0) {
                        lastXCache = new VertexCache(-1);
                        if (y_loop == 0 && _xyzPos != 0) {
                            yCache.Clear();
                        }
                    }

                    // Find the edge where the crossover occurred
                    int edgeNum = MCLookupTables.EdgeTable[cubeindex];

                    if (edgeNum == 0) {
                        if (yCache.Count > 0 && _xyzPos == yCache[0].index + voxelSize.x) {
                            yCache.RemoveAt(0);
                        }
                        if (zCache.Count > 0 && _xyzPos == zCache[0].index + areaSizeXY) {
                            zCache.RemoveAt(0);
                        }
                        continue;
                    }

                    VertexCache selfCache = new VertexCache(_xyzPos);
                    VertexCache yUpCache = new VertexCache(_xyzPos);
                    VertexCache zUpCahce = new VertexCache(_xyzPos);

                    VertexCache useYCache;
                    if (yCache.Count > 0 && _xyzPos == voxelSize.x + yCache[0].index) {
                        useYCache = yCache[0];
                        yCache.RemoveAt(0);
                    }
                    else {
                        useYCache = new VertexCache(-1);
                    }

                    VertexCache useZCache;
                    if (zCache.Count > 0 && _xyzPos == areaSizeXY + zCache[0].index) {
                        useZCache = zCache[0];
                        zCache.RemoveAt(0);
                    }
                    else {
                        useZCache = new VertexCache(-1);
                    }

                    #region Calculate vertex coordinates and UV
                    if ((edgeNum & 1) != 0) {
                        Vector3 _v1;

                        if (useYCache.A != -1) {
                            vlist[0] = useYCache.A;
                        }
                        else if (useZCache.A != -1) {
                            vlist[0] = useZCache.A;
                        }
                        else {
                            _v1 = interpolateVerts(_xyzPos, _xyzPos + 1, _voxel_wb, _voxel_et);
                            vertices.Add(_v1);
                            uvs.Add(new Vector2(_v1.x, _v1.z));
                            vlist[0] = vertices.Count - 1;
                        }
                    }
                    if ((edgeNum & 0b000000010) != 0) {
                        if (useZCache.B != -1) {
                            vlist[1] = useZCache.B;
                        }
                        else {
                            Vector3 _v2 = interpolateVerts(_xyzPos + 1, _xyzPos + voxelSize.x + 1,
                                _voxel_et, _voxel_et_y);
                            vertices.Add(_v2);
                            uvs.Add(new Vector2(_v2.x, _v2.z));
                            vlist[1] = vertices.Count - 1;
                        }
                        selfCache.A = vlist[1];
                    }
                    if ((edgeNum & 0b000000100) != 0) {
                        if (useZCache.C != -1) {
                            vlist[2] = useZCache.C;
                        }
                        else {
                            Vector3 _v3 = interpolateVerts(_xyzPos + voxelSize.x, _xyzPos + voxelSize.x + 1,
                                _voxel_wb_y, _voxel_et_y);
                            vertices.Add(_v3);
                            uvs.Add(new Vector2(_v3.x, _v3.z));
                            vlist[2] = vertices.Count - 1;
                        }
                        yUpCache.A = vlist[2];
                    }
                    if ((edgeNum & 0b000001000) != 0) {
                        if (lastXCache.A != -1) {
                            vlist[3] = lastXCache.A;
                        }
                        else if (useZCache.D != -1) {
                            vlist[3] = useZCache.D;
                        }
                        else {
                            Vector3 _v4 = interpolateVerts(_xyzPos, _xyzPos + voxelSize.x,
                                _voxel_wb, _voxel_wb_y);
                            vertices.Add(_v4);
                            uvs.Add(new Vector2(_v4.x, _v4.z));
                            vlist[3] = vertices.Count - 1;
                        }
                    }
                    if ((edgeNum & 0b000010000) != 0) {
                        if (useYCache.B != -1) {
                            vlist[4] = useYCache.B;
                        }
                        else {
                            Vector3 _v5 = interpolateVerts(_xyzPos + areaSizeXY, _xyzPos + areaSizeXY + 1,
                                _voxel_wb_z, _voxel_et_z);
                            vertices.Add(_v5);
                            uvs.Add(new Vector2(_v5.x, _v5.z));
                            vlist[4] = vertices.Count - 1;
                        }
                        zUpCahce.A = vlist[4];
                    }
                    if ((edgeNum & 0b000100000) != 0) {
                        Vector3 _v6 = interpolateVerts(_xyzPos + areaSizeXY + 1, _xyzPos + areaSizeXY + voxelSize.x + 1,
                                _voxel_et_z, entryPosV6);
                        vertices.Add(_v6);
                        uvs.Add(new Vector2(_v6.x, _v6.z));
                        vlist[5] = vertices.Count - 1;
                        selfCache.B = vlist[5];
                        zUpCahce.B = vlist[5];
                    }
                    if ((edgeNum & 0b001000000) != 0) {
                        Vector3 _v7 = interpolateVerts(_xyzPos + areaSizeXY + voxelSize.x, _xyzPos + areaSizeXY + voxelSize.x + 1,
                                entryPosV7, entryPosV6);
                        vertices.Add(_v7);
                        uvs.Add(new Vector2(_v7.x, _v7.z));
                        vlist[6] = vertices.Count - 1;
                        yUpCache.B = vlist[6];
                        zUpCahce.C = vlist[6];
                    }
                    if ((edgeNum & 0b010000000) != 0) {
                        if (lastXCache.B != -1) {
                            vlist[7] = lastXCache.B;
                        }
                        else {
                            Vector3 _v8 = interpolateVerts(_xyzPos + areaSizeXY, _xyzPos + areaSizeXY + voxelSize.x,
                                _voxel_wb_z, entryPosV7);
                            vertices.Add(_v8);
                            uvs.Add(new Vector2(_v8.x, _v8.z));
                            vlist[7] = vertices.Count - 1;
                        }
                        zUpCahce.D = vlist[7];
                    }
                    if ((edgeNum & 0b100000000) != 0) {
                        if (lastXCache.C != -1) {
                            vlist[8] = lastXCache.C;
                        }
                        else if (useYCache.D != -1) {
                            vlist[8] = useYCache.D;
                        }
                        else {
                            Vector3 _v9 = interpolateVerts(_xyzPos, _xyzPos + areaSizeXY,
                                _voxel_wb, _voxel_wb_z);
                            vertices.Add(_v9);
                            uvs.Add(new Vector2(_v9.x, _v9.z));
                            vlist[8] = vertices.Count - 1;
                        }
                    }
                    if ((edgeNum & 0b1000000000) != 0) {
                        if (useYCache.C != -1) {
                            vlist[9] = useYCache.C;
                        }
                        else {
                            Vector3 _v10 = interpolateVerts(_xyzPos + 1, _xyzPos + areaSizeXY + 1,
                                _voxel_et, _voxel_et_z);
                            vertices.Add(_v10);
                            uvs.Add(new Vector2(_v10.x, _v10.z));
                            vlist[9] = vertices.Count - 1;
                        }
                        selfCache.C = vlist[9];
                    }
                    if ((edgeNum & 0b10000000000) != 0) {
                        Vector3 _v11 = interpolateVerts(_xyzPos + voxelSize.x + 1, _xyzPos + areaSizeXY + voxelSize.x + 1,
                                _voxel_et_y, entryPosV6);
                        vertices.Add(_v11);
                        uvs.Add(new Vector2(_v11.x, _v11.z));
                        vlist[10] = vertices.Count - 1;
                        selfCache.D = vlist[10];
                        yUpCache.C = vlist[10];
                    }
                    if ((edgeNum & 0b100000000000) != 0) {
                        if (lastXCache.D != -1) {
                            vlist[11] = lastXCache.D;
                        }
                        else {
                            Vector3 _v12 = interpolateVerts(_xyzPos + voxelSize.x, _xyzPos + areaSizeXY + voxelSize.x,
                                _voxel_wb_y, entryPosV7);
                            vertices.Add(_v12);
                            uvs.Add(new Vector2(_v12.x, _v12.z));
                            vlist[11] = vertices.Count - 1;
                        }
                        yUpCache.D = vlist[11];
                    }
                    #endregion

                    lastXCache = selfCache;
                    yCache.Add(yUpCache);
                    zCache.Add(zUpCahce);

                    int _cubePos = cubeindex * 15;
                    int _loop = 0;
                    while (MCLookupTables.TriangleTable[_cubePos + _loop] != -1 && _loop < 15) {
                        int _v1 = MCLookupTables.TriangleTable[_cubePos + _loop];
                        int _v2 = MCLookupTables.TriangleTable[_cubePos + _loop + 1];
                        int _v3 = MCLookupTables.TriangleTable[_cubePos + _loop + 2];

                        triangles.Add(vlist[_v1]);
                        triangles.Add(vlist[_v2]);
                        triangles.Add(vlist[_v3]);
                        _loop += 3;
                    }
                }
            }
        }
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.RecalculateNormals();

        meshFilter.sharedMesh = mesh;
        gameObject.GetComponent<MeshCollider>().sharedMesh = mesh;

        vertices.Clear();
        uvs.Clear();
        triangles.Clear();
        yCache.Clear();
        zCache.Clear();
    }
}
