/*
 * Evaluates a cubic Bézier curve at t from 0 to 1. The Vector3 overload runs the float form on
 * each axis and writes the result into its by-value from copy.
 */
using UnityEngine;

public static class CubicBezier
{
    // t = 0 to 1
    public static float Curve(float from, float cp1, float cp2, float to, float t)
    {
        // At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8, which sum to one.
        return
            from * (1f - t) * (1f - t) * (1f - t) +
            3f * cp1 * (1f - t) * (1f - t) * t +
            3f * cp2 * (1f - t) * t * t +
            to * t * t * t;
    }

    // t = 0 to 1
    public static Vector3 Curve(Vector3 from, Vector3 cp1, Vector3 cp2, Vector3 to, float t)
    {
        from.x = Curve(from.x, cp1.x, cp2.x, to.x, t);
        from.y = Curve(from.y, cp1.y, cp2.y, to.y, t);
        from.z = Curve(from.z, cp1.z, cp2.z, to.z, t);
        return from;
    }
}
