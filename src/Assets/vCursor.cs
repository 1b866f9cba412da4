/*
 * Moves this object one grid step per key press and edits the referenced mcChunk at the cursor,
 * using the world position directly as grid coordinates. Plus and Minus change one voxel's weight,
 * Home and End change a 3×3×3 block, and 0 and 1 set a voxel's material. Each edit is followed by
 * a full DrawCubes rebuild.
 */
using UnityEngine;

public class vCursor : MonoBehaviour
{
    /// <summary>
    /// Must be set in the inspector and must carry an mcChunk; Start reads it from here.
    /// </summary>
    public GameObject mcGameObject;

    public mcChunk mcScript;


    void Start()
    {
        mcScript = mcGameObject.GetComponent<mcChunk>();
    }

    void Update()
    {
        Vector3 p = this.transform.position;
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            p.x--;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            p.x++;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            p.z--;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            p.z++;
        }
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            p.y--;
        }
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            p.y++;
        }
        // Clamp to the chunk size
        p.x = Mathf.Clamp(p.x,0,mcScript.chunkSize.x-1);
        p.y = Mathf.Clamp(p.y, 0, mcScript.chunkSize.y - 1);
        p.z = Mathf.Clamp(p.z, 0, mcScript.chunkSize.z - 1);
        this.transform.position = p;

        if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Rounded so the position addresses the nearest voxel, and mcChunk clamps the result
            // to 0..1.
            mcScript.ChangeVoxelValue(Vector3Int.RoundToInt(p), 0.1f);
            Debug.Log("Value: " + mcScript.GetVoxelValue(Vector3Int.RoundToInt(p)));
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            mcScript.ChangeVoxelValue(Vector3Int.RoundToInt(p), -0.1f);
            Debug.Log("Value: " + mcScript.GetVoxelValue(Vector3Int.RoundToInt(p)));
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.Home))
        {
            digVertices(p, -1, 1, 0.1f);
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.End))
        {
            digVertices(p, -1, 1, -0.1f);
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            mcScript.SetBlockMaterial(Vector3Int.RoundToInt(p),0);
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            mcScript.SetBlockMaterial(Vector3Int.RoundToInt(p), 1);
            mcScript.DrawCubes();
        }
    }

    /// <summary>
    /// Applies value to every voxel within the offsets on all three axes, which is 27 voxels for
    /// -1..1. Positions are truncated with (int), and near a border mcChunk clamps out-of-range
    /// coordinates, so a border voxel can be changed more than once in one call.
    /// </summary>
    void digVertices(Vector3 position, int startOffset, int endOffset, float value)
    {
        for(int k = startOffset; k <= endOffset; ++k)
        {
            for(int i = startOffset; i <= endOffset; ++i)
            {
                for(int j = startOffset; j <= endOffset; ++j)
                {
                    mcScript.ChangeVoxelValue(new Vector3Int((int)position.x + j, (int)position.y + i, (int)position.z + k), value);
                }
            }
        }
    }
}
