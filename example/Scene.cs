/*
 * Builds one of four test scenes from plain GameObjects, turns each typed line into input for one
 * frame and reports a one-line status. Load clears the host scene and wires up the chosen scene's
 * objects. Frame applies player moves, field sets and key presses in word order, then runs
 * Host.Frame once. Status reads the chunk's voxel under the cursor, the areas' mesh totals or the
 * plane's height range, chosen by which fields Load filled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

/// <summary>
/// The host's part that Unity plays: builds a scene in code (no .unity files), runs its frames
/// on typed lines and tells what the scene shows.
/// </summary>
public class Scene
{
    public GameObject Chunk, Cursor, World, Player, Plane;

    public static Scene Load(string name)
    {
        // Clearing the host first drops the objects, keys and pending destroys of any earlier
        // scene.
        Host.NewScene();
        Scene scene = new Scene();
        switch (name)
        {
            case "vcursor":
                scene.LoadChunk(typeof(vCursor), new Vector3(8, 4, 8));
                break;
            case "bcursor":
                scene.LoadChunk(typeof(bCursor), new Vector3(8.5f, 4.5f, 8.5f));
                break;
            case "world":
                // The prefab is kept out of the scene, so it never runs and FindObjectsOfType in
                // Status never counts it; Instantiate copies its components and serialized fields.
                GameObject prefab = Host.Prefab("MCArea");
                prefab.AddComponent<MeshRenderer>().materials = new[] { new Material() };
                prefab.AddComponent<MeshFilter>();
                prefab.AddComponent<MeshCollider>();
                prefab.AddComponent<MCArea>();

                scene.Player = new GameObject("Player");
                scene.Player.AddComponent<FirstPersonController>();
                scene.Player.transform.position = new Vector3(8, 2, 24);

                scene.World = new GameObject("World");
                // AddComponent sends Awake at once, before mcAreaPrefab and player are assigned
                // below, so Awake sees neither; Start, sent in the first Frame, comes after both
                // are set.
                WorldManager manager = scene.World.AddComponent<WorldManager>();
                manager.mcAreaPrefab = prefab;
                manager.player = scene.Player.transform;
                break;
            case "plane":
                scene.Plane = new GameObject("Plane");
                scene.Plane.AddComponent<MeshFilter>().sharedMesh = FlatPlane();
                scene.Plane.AddComponent<MeshCollider>();
                scene.Plane.AddComponent<PlaneManager>();
                break;
            default:
                // Null makes Program print the usage and exit with 2.
                return null;
        }
        return scene;
    }

    // A chunk with three blank materials and a cursor inside it
    private void LoadChunk(Type cursorType, Vector3 position)
    {
        Chunk = new GameObject("Chunk");
        Chunk.AddComponent<MeshRenderer>().materials = new[] { new Material(), new Material(), new Material() };
        Chunk.AddComponent<MeshCollider>();
        Chunk.AddComponent<mcChunk>();

        Cursor = new GameObject("Cursor");
        Cursor.transform.position = position;
        Component cursor = Cursor.AddComponent(cursorType);
        // AddComponent has already sent Awake before mcGameObject is set here; the field must be
        // public on the cursor type, or GetField gives null.
        cursorType.GetField("mcGameObject").SetValue(cursor, Chunk);
    }

    // Like Unity's built-in plane: 11 x 11 vertices over 10 x 10 units, centred
    private static Mesh FlatPlane()
    {
        Mesh mesh = new Mesh();
        // Vertex i lies at column i % 11 and row i / 11, each shifted by -5: i = 12 gives (-4, 0,
        // -4).
        mesh.vertices = Enumerable.Range(0, 121).Select(i => new Vector3(i % 11 - 5, 0, i / 11 - 5)).ToArray();
        // Quad q has lower-left vertex v = q % 10 + q / 10 * 11 and becomes two triangles: q = 13
        // gives v = 14, so (14, 25, 15) and (15, 25, 26), 600 indices in all.
        mesh.triangles = Enumerable.Range(0, 100)
            .Select(q => q % 10 + q / 10 * 11)
            .SelectMany(v => new[] { v, v + 11, v + 1, v + 1, v + 11, v + 12 })
            .ToArray();
        return mesh;
    }

    /// <summary>
    /// One frame from a typed line: "player X Y Z" puts the player there, "set FIELD VALUE" sets a field as the
    /// inspector would and sends OnValidate, any other word names a key pressed in this frame.
    /// </summary>
    public string Frame(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {
            // Without three parsable numbers after it, player falls through and is reported as
            // unknown, and its numbers are then tried as words of their own.
            if (words[i] == "player" && Player != null && i + 3 < words.Length &&
                float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                float.TryParse(words[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
                float.TryParse(words[i + 3], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
            {
                Player.transform.position = new Vector3(x, y, z);
                i += 3;
            }
            else if (words[i] == "set" && i + 2 < words.Length)
            {
                if (!Set(words[i + 1], words[i + 2]))
                {
                    Console.WriteLine("cannot set " + words[i + 1] + " to " + words[i + 2]);
                }
                // Both words are consumed even when the set fails.
                i += 2;
            }
            else if (Enum.TryParse(words[i], out KeyCode key) && key.ToString() == words[i])
            {
                // Only words spelled exactly as a KeyCode name reach here: "2" parses to UpArrow
                // but prints as UpArrow, so it is skipped.
                Host.Press(key);
            }
            else
            {
                Console.WriteLine("unknown word skipped: " + words[i]);
            }
        }
        // Keys pressed above count in this frame only; the host clears them at its end.
        Host.Frame();
        return Status();
    }

    // Sets a public or [SerializeField] field of the scene's WorldManager or PlaneManager, then sends OnValidate
    private bool Set(string fieldName, string text)
    {
        // Chunk scenes have neither object, so every set there fails.
        GameObject target = World ?? Plane;
        // Transform, MeshFilter and MeshCollider are not MonoBehaviours, so the first behaviour is
        // the WorldManager or the PlaneManager.
        MonoBehaviour manager = target?.GetComponent<MonoBehaviour>();
        FieldInfo field = manager?.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A private field without [SerializeField] is refused, as the inspector would not show it.
        if (field == null || !Host.Serialized(field))
        {
            return false;
        }
        try
        {
            // An int3 takes "x,y,z": "2,1,3" gives (2, 1, 3). Fewer parts throw
            // IndexOutOfRangeException, which is caught below, and extra parts are ignored.
            int[] v = field.FieldType == typeof(int3) ? text.Split(',').Select(int.Parse).ToArray() : null;
            field.SetValue(manager, v != null ? new int3(v[0], v[1], v[2]) : Convert.ChangeType(text, field.FieldType, CultureInfo.InvariantCulture));
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is IndexOutOfRangeException)
        {
            return false;
        }
        target.SendMessage("OnValidate");
        return true;
    }

    /// <summary>What the scene shows after a frame.</summary>
    public string Status()
    {
        if (Chunk != null)
        {
            Vector3 p = Cursor.transform.position;
            // Rounding takes a half to the even integer, so the bcursor start (8.5, 4.5, 8.5)
            // reads voxel (8, 4, 8).
            float value = Chunk.GetComponent<mcChunk>().GetVoxelValue(Vector3Int.RoundToInt(p));
            return FormattableString.Invariant($"Cursor ({p.x}, {p.y}, {p.z}) value {value}");
        }
        if (World != null)
        {
            Mesh[] meshes = UnityEngine.Object.FindObjectsOfType<MCArea>().Select(a => a.GetComponent<MeshFilter>().sharedMesh).ToArray();
            return "Areas: " + meshes.Length +
                "  Verts: " + meshes.Sum(m => m?.vertices.Length ?? 0) +
                "  Tris: " + meshes.Sum(m => m?.triangles.Length / 3 ?? 0);
        }
        // Only the plane scene is left here; an untouched flat plane reports 0 .. 0.
        float[] heights = Plane.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.y).ToArray();
        return FormattableString.Invariant($"Heights: {heights.Min()} .. {heights.Max()}");
    }
}
