/*
 * Displaces the vertices of this object's mesh into a simplex-noise heightfield whenever the
 * serialized height or scale changes. The vertices are copied once into a persistent native array.
 * When a change is seen, Update schedules a Burst parallel job that rewrites each vertex's y from
 * its x and z. LateUpdate in the same frame waits for the job, pushes the vertices to the mesh,
 * recomputes normals and reassigns the collider mesh.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Unity.Mathematics;

public class PlaneManager : MonoBehaviour
{
    [SerializeField]
    private float height = 1;
    [SerializeField]
    private float scale = 1;

    private NativeArray<Vector3> planeVertices;
    private Mesh planeMesh;

    private GenerateNoise2DJob noiseJob;
    private JobHandle noiseJobHandle;

    private float oldHeight;
    private float oldScale;
    /// <summary>
    /// oldHeight and oldScale start at 0, so any nonzero height or scale triggers a rebuild on the
    /// first frame.
    /// </summary>
    private bool needsUpdate;

    void Start()
    {
        Initialise();
    }

    void Initialise()
    {
        // Mesh
        planeMesh = GetComponent<MeshFilter>().mesh;
        // Required to modify meshed without recalculating indicies and triangles
        planeMesh.MarkDynamic();

        // This copy lives for the object's lifetime and is freed in OnDestroy.
        planeVertices = new NativeArray<Vector3>(planeMesh.vertices, Allocator.Persistent);
    }

    /// <summary>
    /// Lets do optimisation in the background
    /// </summary>
    void StartUpdateMesh()
    {
        noiseJob = new GenerateNoise2DJob()
        {
            vertices = planeVertices,
            scale = scale,
            height = height
        };

        // The job writes planeVertices in place, and the handle is kept so LateUpdate can wait on
        // it before touching the array.
        noiseJobHandle = noiseJob.Schedule(planeVertices.Length, 1);
    }

    /// <summary>
    /// Then apply it to the mesh 
    /// </summary>
    void FinishUpdateMesh()
    {
        noiseJobHandle.Complete();

        // Update mesh in one go
        planeMesh.SetVertices(noiseJob.vertices);
        planeMesh.RecalculateNormals();
        // Assigning sharedMesh again makes the collider use the moved vertices.
        GetComponent<MeshCollider>().sharedMesh = planeMesh;
    }

    void Update()
    {
        if (height != oldHeight || scale != oldScale) needsUpdate = true;

        if (needsUpdate)
        {
            StartUpdateMesh();
        }
    }

    void LateUpdate()
    {
        if (needsUpdate)
        {
            FinishUpdateMesh();

            oldHeight = height;
            oldScale = scale;
            needsUpdate = false;
        }
    }

    void OnDestroy()
    {
        planeVertices.Dispose();
    }

    [BurstCompile]
    private struct GenerateNoise2DJob : IJobParallelFor
    {
        public NativeArray<Vector3> vertices;

        [ReadOnly]
        public float scale, height;

        public void Execute(int i)
        {
            Vector3 vertex = vertices[i];

            float n = Noise(vertex.x * scale, vertex.z * scale);

            // Only y is replaced, and it depends only on x and z, so rerunning with new settings
            // does not compound earlier displacement. Example: height 2 and a noise value of 0.25
            // put the vertex at y = 0.5.
            vertices[i] = new Vector3(vertex.x, n * height, vertex.z);
        }

        private float Noise(float x, float y)
        {
            return noise.snoise(math.float2(x, y));
        }
    }
}
