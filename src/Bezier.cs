using UnityEngine;

public static class Bezier
{
    // t = 0 to 1
    public static float Curve(float from, float control, float to, float t)
    {
        // At t = 0.5 this gives 0.25*from + 0.5*control + 0.25*to. t is not clamped, so values
        // outside 0 to 1 extrapolate.
        return
            from * (1f - t) * (1f - t) +
            control * 2f * (1f - t) * t +
            to * t * t;
    }
    
    // t = 0 to 1
    public static Vector3 Curve(Vector3 from, Vector3 control, Vector3 to, float t)
    {
        // from is a struct copy, so reusing it as the result leaves the caller's vector unchanged.
        from.x = Curve(from.x, control.x, to.x, t);
        from.y = Curve(from.y, control.y, to.y, t);
        from.z = Curve(from.z, control.z, to.z, t);
        return from;
    }

    // creates a Bezier control point to exactly hit the curve
    public static Vector3 Control(Vector3 from, Vector3 to, Vector3 curve)
    {
        // This doubles the point's distance from the from-to line, so the curve at t = 0.5 lies at
        // that same distance from the line.
        Vector3 diff = Vector3.Normalize(to - from);
        float proj_length = Vector3.Dot(diff, curve - from);
        Vector3 normal = from + diff * proj_length;
        return normal + (curve - normal) * 2f;
    }
}
