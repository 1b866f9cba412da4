/*
 * Checks that Utils' index and coordinate conversions undo each other for every cell of a 5 by 4
 * by 3 box, in 3D and in 2D.
 */
using Unity.Mathematics;
using Xunit;

public class UtilsTests
{
    // J9: index <-> coordinates in both directions, 3D and 2D
    [Fact]
    public void IndexConversionsInvertEachOther()
    {
        for (int index = 0; index < 5 * 4 * 3; index++)
        {
            int3 p = Utils.IndexToXYZ(index, 5, 4);
            Assert.InRange(p.x, 0, 4);
            Assert.InRange(p.y, 0, 3);
            Assert.Equal(index, Utils.XYZtoIndex(p.x, p.y, p.z, 5, 4));

            // Only x is range-checked in 2D: with width 5 alone, y is left unbounded.
            int2 q = Utils.IndexToXY(index, 5);
            Assert.InRange(q.x, 0, 4);
            Assert.Equal(index, Utils.XYtoIndex(q.x, q.y, 5));
        }
        Assert.Equal(new int3(4, 3, 2), Utils.IndexToXYZ(Utils.XYZtoIndex(4, 3, 2, 5, 4), 5, 4));
    }
}
