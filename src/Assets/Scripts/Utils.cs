using Unity.Mathematics;

public class Utils
{
    /// <summary>
    /// A global switch copied from WorldManager in Awake and UpdateSettings.
    /// </summary>
    public static bool useJobs;
    
    #region Index methods
    /// <summary>Returns array index position from XYZ coordinates
    /// <para>width - size of voxel row (x size)</para>
    /// <para>height - size of voxel column (y size)</para></summary>
    public static int XYZtoIndex(int x, int y, int z, int width, int height)
    {
        // x runs fastest, then y, then z. With width = height = 17, (1,2,3) gives 1 + 34 + 867 =
        // 902.
        return (z * width * height) + y * width + x;
    }
    /// <summary>Returns XYZ coordinates from array index position.
    /// <para>width - size of voxel row (x size)</para>
    /// <para>height - size of voxel column (y size)</para></summary>
    public static int3 IndexToXYZ(int index, int width, int height)
    {
        // The inverse of XYZtoIndex for non-negative indices. 902 with 17 and 17 gives (1,2,3).
        return new int3(index % width,                     //x
                        (index / width) % height,          //y
                        index / (height * width));                              //z
    }

    /// <summary>Returns array index position from XY coordinates
    /// <para>width - size of vertice row (x size)</para></summary>
    public static int XYtoIndex(int x, int y, int width)
    {
        return (y * width) + x;
    }
    /// <summary>Returns XY coordinates from array index position.
    /// <para>width - size of vertice row (x size)</para></summary>
    public static int2 IndexToXY(int index, int width)
    {
        // The inverse of XYtoIndex: x is the remainder and y the row count.
        return new int2(index % width,      //x
                        index / width);     //y
    }
    #endregion
}
