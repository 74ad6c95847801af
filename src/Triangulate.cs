/*
 * Splits a simple polygon, given as ordered points whose x and y are used, into triangles by ear
 * clipping and returns vertex indices in threes. Points builds an index ring V in
 * counter-clockwise order using the sign from Area. It then asks Snip whether each corner u, v, w
 * is a convex ear with no remaining vertex inside it (tested by InsideTriangle), and if so emits
 * it and removes v. After 2·nv failed tries it stops and returns the triangles found so far. The
 * final Reverse turns each triangle (a, b, c) into (c, b, a).
 */
using System.Collections.Generic;
using UnityEngine;

public static class Triangulate
{
    public static int[] Points(List<Vector3> points)
    {
        List<int> indicies = new List<int>();

        int n = points.Count;
        // Fewer than three points give an empty array.
        if (n < 3)
            return indicies.ToArray();

        int[] V = new int[n];
        // A positive signed area means the points run counter-clockwise. Otherwise V is reversed,
        // so Snip's convexity test always sees a counter-clockwise ring.
        if (Area(points) > 0f)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // count is a guard against looping forever when no ear can be found, for example with a
        // self-crossing polygon. It is reset after each clip.
        int count = 2 * nv;
        int m = 0;
        // v starts at nv - 1, so the first corner tried is u = nv - 1, v = 0, w = 1, and the
        // window then steps around the ring.
        for (int v = nv - 1; nv > 2;)
        {
            if ((count--) <= 0)
                break;
            int u = v;
            if (nv <= u)
                u = 0;
            v = u + 1;
            if (nv <= v)
                v = 0;
            int w = v + 1;
            if (nv <= w)
                w = 0;
            if (Snip(points, u, v, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[v];
                c = V[w];
                indicies.Add(a);
                indicies.Add(b);
                indicies.Add(c);
                m++;
                // Shifts the entries after v down one place, which removes the clipped tip from
                // the ring.
                for (s = v, t = v + 1; t < nv; s++, t++) 
                    V[s] = V[t];
                nv--;
                count = 2 * nv;
            }
        }

        indicies.Reverse();
        return indicies.ToArray();
    }

    /// <summary>
    /// The shoelace formula. For example, the unit square (0,0), (1,0), (1,1), (0,1) gives 1, and
    /// the same points reversed give -1.
    /// </summary>
    private static float Area(List<Vector3> points)
    {
        int n = points.Count;
        float A = 0.0f;
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector3 pval = points[p];
            Vector3 qval = points[q];
            A += pval.x * qval.y - qval.x * pval.y;
        }
        return (A * 0.5f);
    }

    private static bool Snip(List<Vector3> points, int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector3 A = points[V[u]];
        Vector3 B = points[V[v]];
        Vector3 C = points[V[w]];

        // The z component of AB × AC. Mathf.Epsilon is the smallest positive float, so only a
        // strictly positive (left-turning) corner passes, and reflex or collinear corners are
        // rejected.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;

        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector3 P = points[V[p]];
            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The Vector3 arguments convert to Vector2, which drops z.
    /// </summary>
    private static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // Uses >=, so a point on an edge counts as inside and blocks the ear.
        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    } 
}
