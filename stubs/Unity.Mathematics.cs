// Stand-in for Unity's package Unity.Mathematics: int2, int3, float2, float3, the math functions that the scripts call,
// and noise.snoise, a 2D and 3D simplex noise written here from the algorithm (values about -1..1).
using System;

namespace Unity.Mathematics
{
    public struct int2
    {
        public int x, y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct int3
    {
        public int x, y, z;

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct float2
    {
        public float x, y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class math
    {
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static float max(float x, float y) => Math.Max(x, y);
        public static float floor(float x) => MathF.Floor(x);
    }

    /// <summary>Simplex noise: a sum of the simplex corners' gradients, each faded out within a radius of sqrt(0.5).</summary>
    public static class noise
    {
        private const float F2 = 0.36602540378f, G2 = 0.21132486540f; // (sqrt(3) - 1) / 2, (3 - sqrt(3)) / 6
        private const float F3 = 1f / 3f, G3 = 1f / 6f;

        public static float snoise(float2 v)
        {
            float s = (v.x + v.y) * F2;
            int i = (int)MathF.Floor(v.x + s), j = (int)MathF.Floor(v.y + s);
            float t = (i + j) * G2;
            float x0 = v.x - (i - t), y0 = v.y - (j - t);
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;

            float n = Corner2(i, j, x0, y0)
                + Corner2(i + i1, j + j1, x0 - i1 + G2, y0 - j1 + G2)
                + Corner2(i + 1, j + 1, x0 - 1 + 2 * G2, y0 - 1 + 2 * G2);
            return 45f * n;
        }

        public static float snoise(float3 v)
        {
            float s = (v.x + v.y + v.z) * F3;
            int i = (int)MathF.Floor(v.x + s), j = (int)MathF.Floor(v.y + s), k = (int)MathF.Floor(v.z + s);
            float t = (i + j + k) * G3;
            float x0 = v.x - (i - t), y0 = v.y - (j - t), z0 = v.z - (k - t);

            // The second and third corners of the simplex: step first along the largest offset, then the next largest
            int i1 = x0 >= y0 && x0 >= z0 ? 1 : 0, j1 = i1 == 0 && y0 > z0 ? 1 : 0, k1 = 1 - i1 - j1;
            int i2 = x0 >= y0 || x0 >= z0 ? 1 : 0, j2 = y0 > x0 || y0 > z0 ? 1 : 0, k2 = 2 - i2 - j2;

            float n = Corner3(i, j, k, x0, y0, z0)
                + Corner3(i + i1, j + j1, k + k1, x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3)
                + Corner3(i + i2, j + j2, k + k2, x0 - i2 + 2 * G3, y0 - j2 + 2 * G3, z0 - k2 + 2 * G3)
                + Corner3(i + 1, j + 1, k + 1, x0 - 1 + 3 * G3, y0 - 1 + 3 * G3, z0 - 1 + 3 * G3);
            return 76f * n;
        }

        private static float Corner2(int i, int j, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t <= 0) return 0;
            // One of 8 gradients (+-1, +-2) and (+-2, +-1)
            int h = Permute(Permute(Mod289(i)) + Mod289(j)) & 7;
            float u = h < 4 ? x : y, w = h < 4 ? y : x;
            return t * t * t * t * (((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -2f * w : 2f * w));
        }

        private static float Corner3(int i, int j, int k, float x, float y, float z)
        {
            float t = 0.5f - x * x - y * y - z * z;
            if (t <= 0) return 0;
            // One of the 12 gradients towards a cube's edge midpoints (4 of them twice)
            int h = Permute(Permute(Permute(Mod289(i)) + Mod289(j)) + Mod289(k)) & 15;
            float u = h < 8 ? x : y, w = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return t * t * t * t * (((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -w : w));
        }

        private static int Mod289(int x) => (x % 289 + 289) % 289;

        // (34x^2 + x) mod 289 permutes 0..288: a hash without a table
        private static int Permute(int x) => Mod289((34 * x + 1) * x);
    }
}
