/*
 * Drives a chunk scene through Scene.Load and Scene.Frame, whose lines name the keys held in each
 * frame, and checks the chunk's mesh and voxel values. Capture keeps the console output so logged
 * text can be asserted on, and AssertClosed checks the mesh edge by edge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChunkTests
{
    /// <summary>
    /// Redirects Console.Out to a StringWriter while the action runs; the finally restores the old
    /// writer even when the action throws, so later output is not lost.
    /// </summary>
    internal static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    // Closed and consistently wound: each directed edge once, and its reverse once
    static void AssertClosed(Mesh mesh)
    {
        // Flattened across submeshes, so all materials are checked as one surface.
        int[] t = mesh.triangles;
        Dictionary<(int, int), int> edges = new Dictionary<(int, int), int>();
        for (int i = 0; i < t.Length; i += 3)
        {
            for (int k = 0; k < 3; k++)
            {
                (int, int) edge = (t[i + k], t[i + (k + 1) % 3]);
                edges[edge] = edges.GetValueOrDefault(edge) + 1;
            }
        }
        Assert.NotEmpty(edges);
        Assert.All(edges, e =>
        {
            Assert.NotEqual(e.Key.Item1, e.Key.Item2);
            // A count of 1 plus a reverse edge means each edge joins two oppositely wound
            // triangles: the open pair (0, 1, 2), (0, 2, 3) fails, because edge 0 to 1 has no edge
            // 1 to 0.
            Assert.Equal(1, e.Value);
            Assert.True(edges.ContainsKey((e.Key.Item2, e.Key.Item1)));
        });
    }

    static Mesh ChunkMesh(Scene scene) => scene.Chunk.GetComponent<MeshFilter>().sharedMesh;

    static float Value(Scene scene, int x, int y, int z) => scene.Chunk.GetComponent<mcChunk>().GetVoxelValue(new Vector3Int(x, y, z));

    // J1
    [Fact]
    public void ChunkMeshIsClosedInsideTheChunkAndSplitByMaterial()
    {
        Scene scene = null;
        string log = Capture(() => { scene = Scene.Load("vcursor"); scene.Frame(""); });

        Mesh mesh = ChunkMesh(scene);
        AssertClosed(mesh);
        Assert.All(mesh.vertices, v =>
        {
            Assert.InRange(v.x, 0, 15);
            Assert.InRange(v.y, 0, 7);
            Assert.InRange(v.z, 0, 15);
        });
        Assert.Equal(3, mesh.subMeshCount);
        // Index counts summed over all three submeshes, divided by three, give the logged triangle
        // count.
        int tris = Enumerable.Range(0, 3).Sum(i => mesh.GetTriangles(i).Length) / 3;
        Assert.Contains("Verts: " + mesh.vertices.Length + Environment.NewLine + "Tris: " + tris + Environment.NewLine + "Submeshes: 3", log);
    }

    // The lookup tables and the shared vertices: any pattern of full and empty voxels meshes closed
    [Fact]
    public void RandomlyFilledChunkMeshesClosed()
    {
        Scene scene = Scene.Load("vcursor");
        Capture(() => scene.Frame(""));
        mcChunk chunk = scene.Chunk.GetComponent<mcChunk>();
        System.Random random = new System.Random(5);
        // Only interior voxels, 1..14 by 1..6 by 1..14, become 0 or 1, and the fixed seed repeats
        // the same pattern on every run.
        for (int z = 1; z < 15; z++)
        {
            for (int y = 1; y < 7; y++)
            {
                for (int x = 1; x < 15; x++)
                {
                    chunk.SetVoxelValue(new Vector3Int(x, y, z), random.Next(2));
                }
            }
        }
        Capture(() => chunk.DrawCubes());
        AssertClosed(ChunkMesh(scene));
    }

    // J2
    [Fact]
    public void VertexCursorMovesEditsAndRedraws()
    {
        Scene scene = Scene.Load("vcursor");
        Capture(() =>
        {
            scene.Frame("");
            // After ten steps the cursor is expected at x 0 and y 7, so moves past the chunk's
            // edge stop there.
            for (int i = 0; i < 10; i++) scene.Frame("LeftArrow PageUp");
        });
        Assert.Equal(new Vector3(0, 7, 8), scene.Cursor.transform.position);

        // Three PageDown steps take y from 7 to 4.
        Capture(() => { for (int i = 0; i < 3; i++) scene.Frame("PageDown"); });
        Mesh before = ChunkMesh(scene);
        float value = Value(scene, 0, 4, 8);
        string log = Capture(() => scene.Frame("KeypadPlus"));
        Assert.Equal(value + 0.1f, Value(scene, 0, 4, 8), 5);
        Assert.Contains("Value: " + Value(scene, 0, 4, 8), log);
        Assert.NotSame(before, ChunkMesh(scene));

        // Border blocks start with material 0; 1 moves this block's triangles to the second submesh
        Assert.Empty(ChunkMesh(scene).GetTriangles(1));
        Capture(() => scene.Frame("Alpha1"));
        Assert.NotEmpty(ChunkMesh(scene).GetTriangles(1));

        Capture(() => { for (int i = 0; i < 4; i++) scene.Frame("RightArrow"); });
        float[] around = Around(scene, 4, 4, 8, -1, 1);
        Capture(() => scene.Frame("End"));
        // End lowers the 27 values around (4, 4, 8) by 0.1, stopping at 0, so 0.05 becomes 0 and 1
        // becomes 0.9; (6, 4, 8), outside that block, reads 1.
        Assert.Equal(around.Select(v => Math.Max(0, v - 0.1f)), Around(scene, 4, 4, 8, -1, 1), (a, b) => Math.Abs(a - b) < 1e-5f);
        Assert.Equal(1, Value(scene, 6, 4, 8));
    }

    /// <summary>
    /// Reads the cube from offset from to offset to on each axis, x fastest, then y, then z, so two
    /// reads of one cube line up value by value.
    /// </summary>
    static float[] Around(Scene scene, int x, int y, int z, int from, int to)
    {
        List<float> values = new List<float>();
        for (int k = from; k <= to; k++)
            for (int j = from; j <= to; j++)
                for (int i = from; i <= to; i++)
                    values.Add(Value(scene, x + i, y + j, z + k));
        return values.ToArray();
    }

    // J3
    [Fact]
    public void BlockCursorStopsHalfABlockInsideAndDigsItsBlock()
    {
        Scene scene = Scene.Load("bcursor");
        Capture(() => scene.Frame(""));
        float[] block = Around(scene, 8, 4, 8, 0, 1);
        Capture(() => scene.Frame("Minus"));
        // Minus lowers only the 8 corners (8..9, 4..5, 8..9) by 0.1, with no floor checked here; x
        // 10, beyond them, reads 1.
        Assert.Equal(block.Select(v => v - 0.1f), Around(scene, 8, 4, 8, 0, 1), (a, b) => Math.Abs(a - b) < 1e-5f);
        Assert.Equal(1, Value(scene, 10, 4, 8));

        // Ten steps toward the low corner leave the cursor at 0.5 on each axis, half a block
        // inside; twenty steps the other way stop at 15.5, 7.5, 15.5.
        Capture(() => { for (int i = 0; i < 10; i++) scene.Frame("LeftArrow DownArrow PageDown"); });
        Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), scene.Cursor.transform.position);
        Capture(() => { for (int i = 0; i < 20; i++) scene.Frame("RightArrow UpArrow PageUp"); });
        Assert.Equal(new Vector3(15.5f, 7.5f, 15.5f), scene.Cursor.transform.position);
    }
}
