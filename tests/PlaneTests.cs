/*
 * Loads the plane scene and checks that each vertex's height equals simplex noise sampled at its x
 * and z, then that setting the height to 2 doubles every y and leaves x and z unchanged.
 */
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class PlaneTests
{
    // J7
    [Fact]
    public void PlaneHeightsFollowTheNoiseAndTheHeightSetting()
    {
        Scene scene = Scene.Load("plane");
        scene.Frame("");
        Vector3[] first = scene.Plane.GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.Equal(121, first.Length);
        Assert.All(first, v => Assert.Equal(noise.snoise(new float2(v.x, v.z)), v.y, 5));
        // Rules out a flat plane, where every height would be 0.
        Assert.Contains(first, v => v.y != 0);

        scene.Frame("set height 2");
        Vector3[] doubled = scene.Plane.GetComponent<MeshFilter>().sharedMesh.vertices;
        for (int i = 0; i < first.Length; i++)
        {
            Assert.Equal(new Vector3(first[i].x, 2 * first[i].y, first[i].z), doubled[i]);
        }
    }
}
