/*
 * Checks the pure geometry, angle, random and curve helpers of Util, Bezier, CubicBezier and
 * Triangulate against hand-worked cases, with Near allowing 1e-4 of float error. The assembly
 * attribute below makes every test in the assembly run one at a time, because the scenario tests
 * share static state such as GameState.Instance, Host.exceptions and Time.timeScale.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GeometryTests
{
	static void Near(float expected, float actual) => Assert.InRange(actual, expected - 1e-4f, expected + 1e-4f);

	[Fact]
	public void LineIntersection_CrossingParallelAndDisjointSegments()
	{
		Vector2 hit = Vector2.zero;
		// The segments lie on y = x and y = 2 - x, so they cross at (1, 1).
		Assert.True(Util.LineIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), ref hit));
		Near(1, hit.x);
		Near(1, hit.y);

		hit = new Vector2(9, 9);
		// The first pair is parallel (y = 0 and y = 1). The second pair lies on lines that meet at
		// (1.5, 1.5), which is outside both segments, so the result is false.
		Assert.False(Util.LineIntersection(new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(2, 1), ref hit));
		Assert.False(Util.LineIntersection(new Vector2(0, 0), new Vector2(1, 1), new Vector2(3, 0), new Vector2(4, -1), ref hit));
		// A false result leaves the ref argument as it was, so the sentinel (9, 9) is still there.
		Assert.Equal(new Vector2(9, 9), hit);
	}

	[Fact]
	public void LineIntersectsCircle_EndpointInsideCrossingAndMissing()
	{
		// The segment ends at (5, 0), which is 0.5 from the centre and so inside the radius of 1,
		// even though the segment never passes through the centre.
		Assert.True(Util.LineIntersectsCircle(new Vector2(0, 0), new Vector2(5, 0), new Vector2(5.5f, 0), 1));
		Assert.True(Util.LineIntersectsCircle(new Vector2(-3, 0), new Vector2(3, 0), new Vector2(0, 0.5f), 1));
		Assert.False(Util.LineIntersectsCircle(new Vector2(-3, 0), new Vector2(3, 0), new Vector2(0, 2), 1));
		// The infinite line y = 0 would pass 0.5 from the centre. The nearest point of the segment
		// is (-2, 0), about 2.06 away, so only the segment counts.
		Assert.False(Util.LineIntersectsCircle(new Vector2(-3, 0), new Vector2(-2, 0), new Vector2(0, 0.5f), 1));
	}

	[Fact]
	public void DistToLine_PerpendicularInsideAndEndpointPastTheEnds()
	{
		Near(2, Util.DistToLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(1, 2)));
		// (7, 4) lies past the end at (4, 0), so the result is the distance to that end: sqrt(3² +
		// 4²) = 5.
		Near(5, Util.DistToLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(7, 4)));
		Near(1, Util.DistToLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(-1, 0)));
	}

	[Fact]
	public void ClampToLine_ProjectsOntoTheSegmentAndSnapsPastItsEnds()
	{
		// The line is packed as (x1, y1, x2, y2), here from (0, 0) to (4, 0).
		Vector4 line = new Vector4(0, 0, 4, 0);
		Vector2 p = Util.ClampToLine(new Vector2(1, 3), line);
		Near(1, p.x);
		Near(0, p.y);
		// A point that projects before the start or past the end snaps to that endpoint.
		Assert.Equal(new Vector2(0, 0), Util.ClampToLine(new Vector2(-2, 1), line));
		Assert.Equal(new Vector2(4, 0), Util.ClampToLine(new Vector2(6, -1), line));
	}

	[Fact]
	public void ClampAngle_WrapsAcrossZero()
	{
		// The allowed range runs from 350 up through 0 to 30. 40 is outside it and nearer 30, so
		// it clamps to 30.
		Near(30, Util.ClampAngle(40, 350, 30));
		Near(10, Util.ClampAngle(10, 350, 30));
		// -5 is the same direction as 355, which lies inside the range, and it comes back as 355.
		Near(355, Util.ClampAngle(-5, 350, 30));
		// 300 is 50 from 350 but 90 from 30, so it goes to the nearer bound, 350.
		Near(350, Util.ClampAngle(300, 350, 30));
	}

	[Fact]
	public void WeightedRandom_StaysInBoundsAndSkipsZeroWeights()
	{
		// A fixed seed makes the 500 draws the same on every run.
		Util.SetRandomSeed(7);
		var seen = new HashSet<int>();
		// Weights {1, 0, 3} must give only indices 0 and 2. The zero weight at index 1 is never
		// drawn.
		for (int i = 0; i < 500; i++) seen.Add(Util.WeightedRandom(new float[] { 1, 0, 3 }));
		Assert.Equal(new HashSet<int> { 0, 2 }, seen);
		// An empty weight array gives -1 instead of an index.
		Assert.Equal(-1, Util.WeightedRandom(new float[0]));
	}

	[Fact]
	public void Bezier_PassesThroughItsEndsAndWeighsTheMiddle()
	{
		Vector3 a = new Vector3(0, 0, 0), c = new Vector3(1, 2, 0), b = new Vector3(2, 0, 0);
		Assert.Equal(a, Bezier.Curve(a, c, b, 0));
		Assert.Equal(b, Bezier.Curve(a, c, b, 1));
		// At t = 0.5 the quadratic weights are 0.25, 0.5 and 0.25, so y = 0.5 * 2 = 1.
		Near(1, Bezier.Curve(a, c, b, 0.5f).y);
		// A control point from Control puts the curve's middle on the given point.
		Vector3 onCurve = new Vector3(1, 1, 0);
		Vector3 mid = Bezier.Curve(a, Bezier.Control(a, b, onCurve), b, 0.5f);
		Near(1, mid.x);
		Near(1, mid.y);
		onCurve = new Vector3(0.5f, 1, 0);
		// Here Control must return (0, 2), because 2 * (0.5, 1) - (a + b) / 2 = (0, 2). That puts
		// the midpoint x at 0.5 * 0 + 0.25 * 2 = 0.5.
		mid = Bezier.Curve(a, Bezier.Control(a, b, onCurve), b, 0.5f);
		Near(0.5f, mid.x);
		Near(1, mid.y);

		Vector3 d = new Vector3(3, 0, 0);
		Assert.Equal(a, CubicBezier.Curve(a, c, c, d, 0));
		Assert.Equal(d, CubicBezier.Curve(a, c, c, d, 1));
		// At t = 0.5 the cubic weights are 0.125, 0.375, 0.375 and 0.125. Both inner points are c,
		// so y = 0.75 * 2 = 1.5.
		Near(1.5f, CubicBezier.Curve(a, c, c, d, 0.5f).y);
	}

	[Fact]
	public void Triangulate_SquareConcaveOutlineAndTooFewPoints()
	{
		var square = new List<Vector3> { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) };
		// Four corners give two triangles, which is six indices.
		Assert.Equal(6, Triangulate.Points(square).Length);

		// An L shape: six corners make four triangles covering its area of 3.
		var ell = new List<Vector3> { new Vector3(0, 0), new Vector3(2, 0), new Vector3(2, 1), new Vector3(1, 1), new Vector3(1, 2), new Vector3(0, 2) };
		int[] tris = Triangulate.Points(ell);
		Assert.Equal(12, tris.Length);
		float area = 0;
		for (int i = 0; i < tris.Length; i += 3)
		{
			Vector3 p = ell[tris[i]], q = ell[tris[i + 1]], r = ell[tris[i + 2]];
			// Half the absolute cross product of two edges is each triangle's area. The areas
			// summing to 3 shows the triangles cover the outline without overlap or gaps.
			area += Mathf.Abs((q.x - p.x) * (r.y - p.y) - (r.x - p.x) * (q.y - p.y)) / 2;
		}
		Near(3, area);

		// With fewer than three points there is nothing to triangulate.
		Assert.Empty(Triangulate.Points(new List<Vector3> { new Vector3(0, 0), new Vector3(1, 0) }));
	}
}
