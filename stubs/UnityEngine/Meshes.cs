// Stand-in for the Unity engine's (UnityEngine) meshes and their components: Mesh, MeshFilter, MeshRenderer, MeshCollider, Material.
// Nothing is rendered: a Mesh keeps what it is given, and a Material is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set { submeshes = Enumerable.Range(0, value).Select(i => i < submeshes.Count ? submeshes[i] : new int[0]).ToList(); }
        }

        /// <summary>All submeshes' triangles; setting them makes one submesh.</summary>
        public int[] triangles
        {
            get { return submeshes.SelectMany(s => s).ToArray(); }
            set { submeshes = new List<int[]> { value }; }
        }

        public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = triangles;
        public int[] GetTriangles(int submesh) => submeshes[submesh];
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetVertices(NativeArray<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
    }

    public class Material : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh => sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material[] materials = new Material[0];
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
    }
}
