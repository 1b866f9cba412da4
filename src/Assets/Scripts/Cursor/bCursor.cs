using UnityEngine;

public class bCursor : MonoBehaviour
{
    /// <summary>Drag created MeshChunk GameObject into here</summary>
    public GameObject mcGameObject;
    public mcChunk mcScript;


    // Use this for initialization
    void Start()
    {
        // We'll need a referance to the scrip that holds our marching cubes mesh chunk
        mcScript = mcGameObject.GetComponent<mcChunk>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 position = transform.position;

        // GetKeyDown is true only on the frame a key goes down, so each press moves the cursor
        // exactly one unit.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
            position.x--;
        if (Input.GetKeyDown(KeyCode.RightArrow))
            position.x++;
        if (Input.GetKeyDown(KeyCode.DownArrow))
            position.z--;
        if (Input.GetKeyDown(KeyCode.UpArrow))
            position.z++;
        if (Input.GetKeyDown(KeyCode.PageDown))
            position.y--;
        if (Input.GetKeyDown(KeyCode.PageUp))
            position.y++;

        //Just to prevent walls from closing and to be able to drill to the boundaries of our landscape 
        position.x = Mathf.Clamp(position.x, 0.5f, mcScript.chunkSize.x - 0.5f);
        // Each axis stays half a unit inside the chunk. With chunkSize.x = 16, x is limited to
        // 0.5..15.5, so digBlocks always starts at least one voxel from the edge.
        position.y = Mathf.Clamp(position.y, 0.5f, mcScript.chunkSize.y - 0.5f);
        position.z = Mathf.Clamp(position.z, 0.5f, mcScript.chunkSize.z - 0.5f);

        //Have our cursor follow the position we stored above 
        transform.position = position;

        //Adding blocks when '+' is pressed
        if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Offsets 0..1 change a 2x2x2 block of eight voxels. The density goes up by 0.1 per
            // press here, and down by 0.1 for '-'.
            digBlocks(position, 0, 1, 0.1f);
            // Each edit is followed by a redraw so the mesh shows the new voxel values on the same
            // frame.
            mcScript.DrawCubes();

        }

        //Taking blocks away when '-' is pressed
        if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            digBlocks(position, 0, 1, -0.1f);
            mcScript.DrawCubes();

        }

        // Set Materials
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            // Materials go to the rounded cursor position, while digBlocks truncates it with
            // (int), so the two can address different voxels.
            mcScript.SetBlockMaterial(Vector3Int.RoundToInt(position), 0);
            mcScript.DrawCubes();
        }
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            mcScript.SetBlockMaterial(Vector3Int.RoundToInt(position), 1);
            mcScript.DrawCubes();
        }
    }

    /// <summary>Custom method to remove and add blocks. Takes in cursor position, which direction and how many blocks</summary>
    void digBlocks(Vector3 position, int startOffset, int endOffset, float value)
    {
        // Both bounds are inclusive, so startOffset 0 and endOffset 1 visit two values per axis.
        for (int a = startOffset; a <= endOffset; a++)
            for (int b = startOffset; b <= endOffset; b++)
                for (int c = startOffset; c <= endOffset; c++)
                {
                    // The (int) cast truncates toward zero. The clamp above keeps the position
                    // positive, so this acts as floor.
                    mcScript.ChangeVoxelValue(new Vector3Int((int)position.x + c, (int)position.y + b, (int)position.z + a), value);
                }
    }
}
