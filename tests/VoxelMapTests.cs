using System.Linq;
using Unity.Mathematics;
using Xunit;

// The stand-in's scene is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class VoxelMapTests
{
    // J8: each column is 1 below its surface, the surface's fraction at it and 0 above
    [Fact]
    public void ColumnsAreFullBelowTheSurfaceAndEmptyAbove()
    {
        int3 size = new int3(6, 24, 6);
        // The negative x offset makes the map sample negative world coordinates as well.
        float[] map = NoiseGenerator.GenerateVoxelMap(size, new int3(-40, -12, 25), 3f, 1f);

        int surfaces = 0;
        for (int z = 0; z < size.z; z++)
        {
            for (int x = 0; x < size.x; x++)
            {
                float[] column = Enumerable.Range(0, size.y).Select(y => map[Utils.XYZtoIndex(x, y, z, size.x, size.y)]).ToArray();
                int full = column.TakeWhile(v => v == 1).Count();
                // At least one full sample at the bottom, and the surface below the top two
                // samples.
                Assert.InRange(full, 1, size.y - 2);
                Assert.InRange(column[full], 0f, 0.9999f);
                Assert.All(column.Skip(full + 1), v => Assert.Equal(0, v));
                // Counts columns with a fractional surface, so the test fails if every column only
                // steps straight from 1 to 0.
                if (column[full] > 0) surfaces++;
            }
        }
        Assert.True(surfaces > 0);
    }
}
