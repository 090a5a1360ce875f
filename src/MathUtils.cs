using UnityEngine;

public static class MathUtils
{
    /// <summary>
    /// Remaps a value from one range to another. Ranges can be inverted.
    /// </summary>
    /// <param name="from1">Start of the first range.</param>
    /// <param name="to1">End of the first range.</param>
    /// <param name="from2">Start of the second range.</param>
    /// <param name="to2">End of the second range.</param>
    /// <returns>The remapped value.</returns>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Maps linearly, e.g. Remap(5, 0, 10, 100, 200) = 150. If from1 equals to1, this divides
        // by zero and gives infinity or NaN.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public static float RemapClamped(float value, float from1, float to1, float from2, float to2)
    {
        // Clamps to the lower and upper of from2/to2 so inverted targets work, e.g. Remap(15, 0,
        // 10, 1, 0) = -0.5, which is clamped to 0.
        return Mathf.Clamp(MathUtils.Remap(value, from1, to1, from2, to2), Mathf.Min(from2, to2), Mathf.Max(from2, to2));
    }

    /// <summary>
    /// Remaps all axes of a vector from the same range to another, similar to MathUtils.Remap(). Useful for converting points.
    /// </summary>
    /// <param name="value">The vector to be remapped.</param>
    /// <returns>The remapped vector.</returns>
    public static Vector3 RemapVector(Vector3 value, float from1, float to1, float from2, float to2)
    {
        // Uses one shared range for all three axes.
        return new Vector3(MathUtils.Remap(value.x, from1, to1, from2, to2), MathUtils.Remap(value.y, from1, to1, from2, to2), MathUtils.Remap(value.z, from1, to1, from2, to2));
    }

    /// <summary>
    /// Remaps a vector from its own range to another. 
    /// </summary>
    /// <param name="from1">The lowest value in the initial range.</param>
    /// <param name="to1">The highest value in the initial range.</param>
    /// <param name="from2">The lowest value in the destination range.</param>
    /// <param name="to2">The highest value in the destination range.</param>
    /// <returns>The remapped vector.</returns>
    public static Vector3 RemapVector(Vector3 value, Vector3 from1, Vector3 to1, Vector3 from2, Vector3 to2)
    {
        // Each axis uses the matching component of the range vectors.
        return new Vector3(MathUtils.Remap(value.x, from1.x, to1.x, from2.x, to2.x), MathUtils.Remap(value.y, from1.y, to1.y, from2.y, to2.y), MathUtils.Remap(value.z, from1.z, to1.z, from2.z, to2.z));
    }
}
