using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A flat mesh from an outline of key points; a side marked in isCurve bends through its curve
/// point, sampled every curveDetail of the side.
/// </summary>
public class PolyMesh : LittleMissBehaviour {

	public List<Vector3> keyPoints = new List<Vector3>();
	public List<Vector3> curvePoints = new List<Vector3>();
	public List<bool> isCurve = new List<bool>();
	public float curveDetail = 0.1f;

	public void BuildMesh() {
		List<Vector3> points = new List<Vector3>();
		for (int i = 0; i < keyPoints.Count; i++) {
			Vector3 from = keyPoints[i];
			Vector3 to = keyPoints[(i + 1) % keyPoints.Count];
			points.Add(from);
			if (isCurve[i]) {
				// The curve point lies on the curve, so its control point is found first.
				Vector3 control = Bezier.Control(from, to, curvePoints[i]);
				for (float t = curveDetail; t < 1f; t += curveDetail) {
					points.Add(Bezier.Curve(from, control, to, t));
				}
			}
		}

		MeshFilter filter = meshFilter != null ? meshFilter : gameObject.AddComponent<MeshFilter>();
		Mesh mesh = filter.mesh;
		mesh.Clear();
		mesh.vertices = points.ToArray();
		mesh.triangles = Triangulate.Points(points);
	}
}
