/*
 * Builds density fields for a block of voxels from Unity.Mathematics simplex noise. Each public
 * method allocates a flat native array of size.x*size.y*size.z floats, runs a Burst parallel job
 * that fills one voxel per index, waits for it, copies the result into a managed array and frees
 * the native memory. Indices map to x, y, z through Utils.IndexToXYZ with x varying fastest, and
 * worldPos offsets the coordinates so neighbouring blocks sample one continuous field.
 * GenerateVoxelMap yields a layered heightfield; GenerateCaves3D blends 3D and 2D noise layers.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using System.Runtime.CompilerServices;

public class NoiseGenerator : MonoBehaviour
{
    /// <summary>Procedurally generate interconnecting cave network.</summary>
    public static float[] GenerateCaves3D(int3 size, int3 worldPos, float scale, float amplitude)
    {
        // Allocate native memory
        NativeArray<float> map = new NativeArray<float>(size.x * size.y * size.z, Allocator.TempJob);

        // Build 3d cave
        new GenerateCaves3DJob()
        {
            // Schedule splits map.Length indices into batches of 64, and Complete blocks until
            // every index is written, so map is full before ToArray reads it.
            map = map,
            scale = scale,
            amplitude = amplitude,
            size = size,
            worldPos = worldPos
        }
        .Schedule(map.Length, 64)
        .Complete();

        // Copy voxel values and dispose native memory
        float[] noise = map.ToArray();
        // ToArray has already copied the values into a managed array, so the TempJob memory can be
        // released before returning.
        map.Dispose();
        return noise;
    }

    /// <summary>Generates map of voxel values.</summary>
    public static float[] GenerateVoxelMap(int3 size, int3 worldPos, float scale, float amplitude)
    {
        // Allocate native memory
        NativeArray<float> map = new NativeArray<float>(size.x * size.y * size.z, Allocator.TempJob);

        // Build world
        new GenerateVoxelValues()
        {
            map = map,
            scale = scale,
            amplitude = amplitude,
            size = size,
            worldPos = worldPos,
        }
        .Schedule(map.Length, 64)
        .Complete();

        // Copy voxel values and dispose native memory
        float[] noise = map.ToArray();
        map.Dispose();
        return noise;
    }

    #region Jobs
    [BurstCompile]
    private struct GenerateCaves3DJob : IJobParallelFor
    {
        public NativeArray<float> map;
        [ReadOnly] public float scale;
        [ReadOnly] public float amplitude;
        [ReadOnly] public int3 size;
        [ReadOnly] public int3 worldPos;

        public void Execute(int index)
        {
            // Example with size 16x16x16: index 300 gives x = 300 % 16 = 12, y = (300 / 16) % 16 =
            // 2, z = 300 / 256 = 1.
            int3 pos = Utils.IndexToXYZ(index, size.x, size.y);

            // XYZ
            int x = pos.x + worldPos.x;
            int y = pos.y + worldPos.y;
            int z = pos.z + worldPos.z;

            // Density values
            float ocean = (noise.snoise(new float2(x * scale * 0.002f, z * scale * 0.002f)) + 1) * amplitude;
            // snoise gives roughly -1 to 1, so the line above yields 0 to 2*amplitude; adding 0.5
            // keeps ocean positive for a non-negative amplitude, and ocean then multiplies the
            // frequency of caveArm01.
            ocean += 0.5f;
            float caveArm01 = (noise.snoise(new float3(x * scale * ocean * 0.1f, y * scale * ocean * 0.1f, z * scale * ocean * 0.1f)) + 1) * amplitude;

            // ocean is recomputed at a higher frequency to stretch caveArm02 in the same way.
            ocean = (noise.snoise(new float2(x * scale * 0.005f, z * scale * 0.005f)) + 1) * amplitude;
            ocean += 0.5f;
            float caveArm02 = (noise.snoise(new float3(x * scale * ocean * 0.25f, y * scale * ocean * 0.25f, z * scale * ocean * 0.25f)) + 1) * amplitude;

            float pockets = (noise.snoise(new float2(x * scale * 0.0025f, z * scale * 0.0025f)) + 1) * amplitude;
            // pockets ranges from 0 to 0.5*amplitude after this scaling.
            pockets *= 0.25f;

            // Combine noise values
            float n = caveArm01 * 1 - pockets + caveArm02 * pockets;

            // Flat for
            float height = noise.snoise(new float2(x * scale * 0.001f, z * scale * 0.001f)) * amplitude * 80;
            // caveArm02 is reused here as a 2D height layer; its 3D value is already folded into
            // n.
            caveArm02 = noise.snoise(new float2(x * scale * 0.01f, z * scale * 0.01f)) * amplitude * -30;
            float caveArm03 = noise.snoise(new float2(x * scale * 0.05f, z * scale * 0.05f)) * amplitude * 5;

            float flat = height + caveArm02 + caveArm03;
            // Cliffs - Overhangs
            float cliffsAndOverhangs = noise.snoise(new float2(x * scale * 0.0025f, z * scale * 0.0025f));
            // Only the positive part of this layer is kept, scaled to at most 0.8.
            cliffsAndOverhangs = math.max(0, cliffsAndOverhangs);
            cliffsAndOverhangs *= 0.8f;

            // Smoothness
            float smoothness = (noise.snoise(new float2(x * scale * 0.007f, z * scale * 0.007f)) + 2) * 0.5f;

            // Density falls off with y + flat: above it with slope 0.1*smoothness, below it with
            // 0.07 times smoothness minus cliffsAndOverhangs, floored at 0.04. Example: n = 1, y +
            // flat = 5, smoothness = 1 gives 1 - 0.5 = 0.5.
            if (y + flat > 0)
                map[index] = math.clamp(n - (y + flat) * 0.1f * smoothness, 0.0f, 1.0f);
            else
                map[index] = math.clamp(n - (y + flat) * 0.07f * math.max(0.04f, smoothness - cliffsAndOverhangs), 0.0f, 1.0f);
        }
    }

    [BurstCompile]
    private struct GenerateVoxelValues : IJobParallelFor
    {
        public NativeArray<float> map;
        [ReadOnly] public float scale;
        [ReadOnly] public float amplitude;
        [ReadOnly] public int3 size;
        [ReadOnly] public int3 worldPos;

        public void Execute(int index)
        {
            map[index] = GetVoxelValue(index, size, worldPos, scale, amplitude);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float GetVoxelValue(int index, int3 size, int3 worldPos, float scale, float amplitude)
    {
        int3 pos = Utils.IndexToXYZ(index, size.x, size.y);

        // World
        int y = pos.y + worldPos.y;

        // Heights
        float height01 = noise.snoise(new float2((pos.x + worldPos.x) * scale * 0.001f, (pos.z + worldPos.z) * scale * 0.001f)) * amplitude * 8;
        // Five octaves, each at a higher frequency and a smaller weight; the second is subtracted.
        float height02 = noise.snoise(new float2((pos.x + worldPos.x) * scale * 0.01f, (pos.z + worldPos.z) * scale * 0.01f)) * amplitude * -3;
        float height03 = noise.snoise(new float2((pos.x + worldPos.x) * scale * 0.07f, (pos.z + worldPos.z) * scale * 0.07f)) * amplitude * 0.5f;
        float height04 = noise.snoise(new float2((pos.x + worldPos.x) * scale * 0.1f, (pos.z + worldPos.z) * scale * 0.1f)) * amplitude * 0.15f;
        float height05 = noise.snoise(new float2((pos.x + worldPos.x) * scale * 0.3f, (pos.z + worldPos.z) * scale * 0.3f)) * amplitude * 0.07f;

        // Combine noise values
        float heightTotal = height01 + height02 + height03 + height04 + height05;

        // Convert to integer values
        int surfaceHeight = (int)math.floor(heightTotal);

        // Voxel value
        float voxelValue = 0;

        // Y-axis coordinate relative to the surface height
        if (y == surfaceHeight)
        {
            // Example: heightTotal 3.4 gives surfaceHeight 3, so y = 3 gets 0.4, y = 2 gets 1 and
            // y = 4 gets 0. For heightTotal -0.6, floor gives -1 and y = -1 gets 0.4.
            voxelValue = heightTotal - surfaceHeight;
        }
        else if (y < surfaceHeight)
        {
            voxelValue = 1;
        }

        return voxelValue;
    }
    #endregion
}
