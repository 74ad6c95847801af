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
        // The curve at t = 0.5 is half the control point plus a quarter of each end, so the control
        // point lies twice as far from the ends' midpoint as the point to hit.
        Vector3 middle = (from + to) * 0.5f;
        return middle + (curve - middle) * 2f;
    }
}
