/*
 * Loads the world scene, moves the player with "player x y z" lines and changes settings with "set
 * name value" lines, then checks that the MCArea objects in the scene are the 27 around the
 * player's area, each placed and meshed within its bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using Xunit;

public class WorldTests
{
    static MCArea[] Areas() => Object.FindObjectsOfType<MCArea>();

    static Mesh AreaMesh(MCArea area) => area.GetComponent<MeshFilter>().sharedMesh;

    static void Frames(Scene scene, int count)
    {
        for (int i = 0; i < count; i++) scene.Frame("");
    }

    // The areas around area (x, y, z), each at its place with its mesh inside it
    static void AssertAreasAround(int x, int y, int z, int size)
    {
        MCArea[] areas = Areas();
        IEnumerable<string> expected =
            from az in Enumerable.Range(z - 1, 3)
            from ay in Enumerable.Range(y - 1, 3)
            from ax in Enumerable.Range(x - 1, 3)
            select "MCArea[" + ax + ", " + ay + ", " + az + "]";
        // Names are sorted on both sides, so the order FindObjectsOfType returns does not matter.
        Assert.Equal(expected.OrderBy(n => n), areas.Select(a => a.name).OrderBy(n => n));
        Assert.All(areas, area =>
        {
            int3 w = area.worldPosition;
            // Position is area coordinate times size: area (1, 0, 3) with size 8 sits at (8, 0,
            // 24).
            Assert.Equal(new Vector3(w.x * size, w.y * size, w.z * size), area.transform.position);
            Assert.All(AreaMesh(area).vertices, v =>
            {
                // Vertices are local to the area, within 0..size on each axis.
                Assert.InRange(v.x, 0, size);
                Assert.InRange(v.y, 0, size);
                Assert.InRange(v.z, 0, size);
            });
        });
        // At least one area must have triangles, so an empty world fails.
        Assert.Contains(areas, area => AreaMesh(area).triangles.Length > 0);
    }

    // J4
    [Fact]
    public void AreasFollowThePlayer()
    {
        Scene scene = Scene.Load("world");
        Frames(scene, 2);
        AssertAreasAround(0, 0, 1, 16);

        scene.Frame("player 24 2 24");
        // Right after the move the count is still 27; only after one more frame is the set centred
        // on (1, 0, 1), since 24 / 16 = 1.5 lies in area 1.
        Assert.Equal(27, Areas().Length);
        Frames(scene, 1);
        AssertAreasAround(1, 0, 1, 16);

        // A player who starts in area (0, 0, 0) gets the areas around it too
        scene = Scene.Load("world");
        scene.Frame("player 8 2 8");
        Frames(scene, 1);
        AssertAreasAround(0, 0, 0, 16);
    }

    // J5
    [Fact]
    public void JobsMeshLikeTheMainThread()
    {
        Scene scene = Scene.Load("world");
        Frames(scene, 2);
        scene.Frame("set noiseScale 0.07");
        Frames(scene, 2);
        Dictionary<string, Mesh> drawn = Areas().ToDictionary(a => a.name, AreaMesh);

        scene.Frame("set useJobs true");
        Frames(scene, 2);
        Assert.True(Utils.useJobs);
        Assert.All(Areas(), area =>
        {
            // NotSame shows each mesh was rebuilt, so equal vertices and triangles show the job
            // path reproduces the main-thread result.
            Assert.NotSame(drawn[area.name], AreaMesh(area));
            Assert.Equal(drawn[area.name].vertices, AreaMesh(area).vertices);
            Assert.Equal(drawn[area.name].triangles, AreaMesh(area).triangles);
        });
        Assert.Contains(Areas(), area => AreaMesh(area).triangles.Length > 0);
    }

    // J6
    [Fact]
    public void NewSettingsRebuildEveryArea()
    {
        Scene scene = Scene.Load("world");
        Frames(scene, 2);
        // Both settings go in one line and so are applied in the same frame.
        scene.Frame("set isoLevel 0.6 set areaSize 8,8,8");
        Frames(scene, 3);

        // The player at (8, 2, 24) now stands in area (1, 0, 3)
        AssertAreasAround(1, 0, 3, 8);
        Assert.All(Areas(), area =>
        {
            Assert.Equal(0.6f, area.isoLevel);
            // An areaSize of 8 gives 9 voxels per axis, one more than the area's size.
            Assert.Equal(new int3(9, 9, 9), area.voxelSize);
        });
        // The rebuild also leaves the player's m_Jump set.
        Assert.True(scene.Player.GetComponent<FirstPersonController>().m_Jump);
    }
}
