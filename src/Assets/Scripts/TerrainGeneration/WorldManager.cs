using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using Unity.Mathematics;

/// <summary>
/// Keeps MCArea chunks in a cube of (2*playerSight+1)^3 area coordinates around the player, for
/// example 27 for sight 1.
/// </summary>
public class WorldManager : MonoBehaviour
{
    #region Variables
    [Header("Area Settings")]
    // Size of generated area
    public int3 areaSize = new int3(16, 16, 16);
    /// <summary>
    /// Voxels below isoLevel count as outside the surface in the marching cubes pass.
    /// </summary>
    [Range(0.0f, 1.0f)] public float isoLevel = 0.5f;
    // How far around player
    // 0 - only play up area (1)
    // 1 - player area + near buffer (27)
    // 2 - player area + wider buffer (125)
    // 3 - player area + 3 thick buffer (343)
    [Range(0, 5)]public int playerSight = 1;

    [Header("Noise Settings")]
    public float noiseScale = -0.07f;
    public float noiseAmplitude = 0.5f;

    // Prefab used for every spawned area
    public GameObject mcAreaPrefab;

    [Header("Player Settings")]
    // Player will be used as active zone centre
    public Transform player;

    [Header("Job Settings")]
    public bool useJobs;

    [Header("InGame World")]
    // Storages
    [SerializeField]
    private List<MCArea> activeAreas = new List<MCArea>();
    // Outside every area, so the first Update spawns the areas around the player
    private int3 oldWorldPos = new int3(int.MinValue, int.MinValue, int.MinValue);

    // Prevents from updating prematurely
    private bool isStarted;
    private bool settingsChanged;

    #endregion

    #region Methods
    private void Awake()
    {
        // Determine if we will use multithreading
        Utils.useJobs = useJobs;
        // noiseScale is clamped to at least 0.0001, so the default -0.07 becomes 0.0001.
        noiseScale = Mathf.Max(noiseScale, 0.0001f);
    }

    private void Start()
    {
        // Mark started
        isStarted = true;
    }

    private void Update()
    {
        // The area coordinate is the floor of position over areaSize. With size 16, x = -1 gives
        // -1 and x = 16 gives 1. Areas are managed only when this changes.
        Vector3 playerPos = player.position;

        // Area
        int3 currentWorldPos = new int3(Mathf.FloorToInt(playerPos.x / areaSize.x),
                                        Mathf.FloorToInt(playerPos.y / areaSize.y),
                                        Mathf.FloorToInt(playerPos.z / areaSize.z));

        // oldWorldPos starts at int.MinValue, so the first frame always spawns areas.
        if (!currentWorldPos.Equals(oldWorldPos))
        {
            ManageAreas(currentWorldPos);
            oldWorldPos = currentWorldPos;
        }
        if (settingsChanged)
        {
            UpdateSettings();
            settingsChanged = false;
        }
    }

    private void ManageAreas(int3 currentWorldPos)
    {
        CleanUpAreas(currentWorldPos);

        for (int z = currentWorldPos.z - playerSight; z <= currentWorldPos.z + playerSight; z++)
        {
            for (int y = currentWorldPos.y - playerSight; y <= currentWorldPos.y + playerSight; y++)
            {
                for (int x = currentWorldPos.x - playerSight; x <= currentWorldPos.x + playerSight; x++)
                {
                    int3 areaToAdd = new int3(x, y, z);
                    AddArea(areaToAdd);
                }
            }
        }
    }

    private void AddArea(int3 worldPos)
    {
        // 1. Check existing areas
        bool found = false;

        // Linear scan, so ManageAreas costs (2*playerSight+1)^3 times the number of active areas.
        foreach (MCArea area in activeAreas)
            if (area.worldPosition.Equals(worldPos))
                found = true;

        // 2. Add new area
        if (!found)
        {
            SpawnArea(worldPos);
        }
    }

    private void SpawnArea(int3 worldPos)
    {
        MCArea area;

        Vector3 spawnPosition = new Vector3(worldPos.x * areaSize.x,
                                            worldPos.y * areaSize.y,
                                            worldPos.z * areaSize.z);

        // Create new gameobject area
        GameObject areaObject = Instantiate(mcAreaPrefab, spawnPosition, transform.rotation, transform);


        // Settings are copied onto the area. Later edits reach it only through UpdateSettings.
        area = areaObject.GetComponent<MCArea>();

        // Setup
        area.voxelSize = new int3(areaSize.x + 1, areaSize.y + 1, areaSize.z + 1);
        area.isoLevel = isoLevel;

        // Noise
        area.noiseScale = noiseScale;
        area.noiseAmplitude = noiseAmplitude;

        // Add to list
        activeAreas.Add(area);

        // Notify grid
        area.worldPosition = worldPos;
    }

    /// <summary>
    /// Culls all areas outside the active zone
    /// </summary>
    private void CleanUpAreas(int3 worldPos)
    {
        // Find missfit areas
        List<MCArea> cleanUp = new List<MCArea>();

        foreach (MCArea area in activeAreas)
        {
            // The bounds are inclusive like the loops in ManageAreas, so the areas kept are
            // exactly those ManageAreas visits.
            if (area.worldPosition.x < worldPos.x - playerSight || area.worldPosition.x > worldPos.x + playerSight ||
                area.worldPosition.y < worldPos.y - playerSight || area.worldPosition.y > worldPos.y + playerSight ||
                area.worldPosition.z < worldPos.z - playerSight || area.worldPosition.z > worldPos.z + playerSight)
            {
                cleanUp.Add(area);
            }
        }
        // Remove
        foreach (MCArea area in cleanUp)
        {
            RemoveArea(area);
        }
    }

    /// <summary>
    /// The area is marked with forDestroy rather than destroyed here, leaving the teardown to the
    /// area itself.
    /// </summary>
    private void RemoveArea(MCArea area)
    {
        // Remove from the active list
        activeAreas.Remove(area);
        // Destroy mesh and object
        /// player triggers reset while the area is generation mesh - mesh doesnt match used verts/tri count and crash
        area.forDestroy = true;
    }

    void OnValidate()
    {
        // OnValidate runs on inspector edits, and the guard skips calls before Start. Changes are
        // applied in the next Update, not here.
        if (isStarted)
            settingsChanged = true;
    }

    void UpdateSettings()
    {
        // Determine if we will use multithreading
        Utils.useJobs = useJobs;
        noiseScale = Mathf.Max(noiseScale, 0.0001f);

        // Update and rebuild
        foreach (MCArea area in activeAreas)
        {
            // 1. Update object placement
            int3 worldPos = area.worldPosition;
            Vector3 worldPosVector = new Vector3(worldPos.x * areaSize.x,
                                                 worldPos.y * areaSize.y,
                                                 worldPos.z * areaSize.z);
            area.gameObject.transform.position = worldPosVector;

            // One extra grid point per axis lets adjacent areas share their border voxels, so 16
            // gives 17 points and 16 cubes.
            area.voxelSize = new int3(areaSize.x + 1, areaSize.y + 1, areaSize.z + 1);
            area.isoLevel = isoLevel;

            // Noise
            area.noiseScale = noiseScale;
            area.noiseAmplitude = noiseAmplitude;

            // reInit asks each area to rebuild with the copied settings.
            area.reInit = true;
        }

        Vector3 playerPos = player.position;

        // Area
        int3 currentWorldPos = new int3(Mathf.FloorToInt(playerPos.x / areaSize.x),
                                        Mathf.FloorToInt(playerPos.y / areaSize.y),
                                        Mathf.FloorToInt(playerPos.z / areaSize.z));

        // Runs whether or not the player moved, because areaSize or playerSight may have changed
        // which areas belong.
        ManageAreas(currentWorldPos);

        // Hack - resets player after structural change
        player.gameObject.GetComponent<FirstPersonController>().m_Jump = true;
    }

    void OnDestroy()
    {

    }
    #endregion
}
