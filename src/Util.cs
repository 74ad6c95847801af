/*
 * Static helpers used across the game. They cover Debug.DrawLine drawing, assertions kept only in
 * editor or DEBUG builds, 2D segment, ray and circle geometry, weighted and plain randomness,
 * angle and vector conversion, and extension methods for lists, transforms, cameras, meshes and UI
 * buttons. Shared state is isPhone, which IsPhone caches, and UnityEngine.Random's global state,
 * which SetRandomSeed reseeds and Cointoss, RandomSign and WeightedRandom read. Several line
 * helpers take a Vector4 that packs start in x,y and end in z,w. DistToLine, ClampToRay and
 * ClampToLine build on DistToRay and on the dot-product tests of IsWithinLineSegment.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public static class Util
{
	public static Color32[] colors;
	
	// ================ //
	// === Graphics === //
	// ================ //
	public static void DrawLine(Vector3 _start, Vector3 _end, Color _color, float _time = 0.0f)
	{
		// The line appears in the Scene view, and in the Game view when gizmos are on. A _time of
		// 0 keeps it for one frame.
		Debug.DrawLine(_start, _end, _color, _time);
	}

	/// <summary>
	/// Corners are joined in the order given and closed back to bottomLeft, so any quadrilateral
	/// can be drawn.
	/// </summary>
	public static void DrawRect(Vector3 bottomLeft, Vector3 bottomRight, Vector3 topRight, Vector3 topLeft, Color _color, float _time = 0.0f)
	{
		DrawLine(bottomLeft, bottomRight, _color, _time);
		DrawLine(bottomRight, topRight, _color, _time);
		DrawLine(topRight, topLeft, _color, _time);
		DrawLine(topLeft, bottomLeft, _color, _time);
	}

	/// <summary>
	/// The other corners come from shifting along x by the width. For bottomLeft (0,0,0) and
	/// topRight (4,2,0) the width is 4, which gives (4,0,0) and (0,2,0).
	/// </summary>
	public static void DrawRect(Vector3 bottomLeft, Vector3 topRight, Color _color, float _time = 0.0f)
	{
		float width = topRight.x - bottomLeft.x;
		DrawLine(topRight, bottomLeft + Vector3.right * width, _color, _time);
		DrawLine(bottomLeft + Vector3.right * width, bottomLeft, _color, _time);
		DrawLine(bottomLeft, topRight - Vector3.right * width, _color, _time);
		DrawLine(topRight - Vector3.right * width, topRight, _color, _time);
	}

	public static void DrawRect(Bounds bounds, Color _color, float _time = 0.0f)
	{
		// The bottom edge takes min's z and the top edge takes max's z.
		DrawRect(bounds.min, bounds.max, _color, _time);
	}

	public static void DrawDiamond(Vector3 center, float size, Color _color, float _time = 0.0f)
	{
		// A step of π/2 gives four segments through the points at 0°, 90°, 180° and 270°, so size
		// is the distance from the center to each tip.
		DrawCircle(center, size, _color, _time, Mathf.PI / 2);
	}

	public static void DrawCircle(Vector3 center, float radius, Color _color, float _time = 0.0f, float _intervalOverride = -1.0f)
	{
		// An override that is not positive falls back to 0.2 radians, about 32 segments per
		// circle.
		float radStep = (_intervalOverride > 0) ? _intervalOverride : 0.2f;
		Vector3 pos = center;
		// The loop starts one step past angle 0 because this point is already at angle 0. Points
		// run counter-clockwise in the XY plane at center.z.
		Vector3 prevPos = center + Vector3.right * radius;
		for (float rad = radStep; rad < Mathf.PI * 2; rad += radStep)
		{
			pos.x = center.x + radius * Mathf.Cos(rad);
			pos.y = center.y + radius * Mathf.Sin(rad);
			DrawLine(prevPos, pos, _color, _time);
			prevPos = pos;
		}
		// This closes the gap from the last sampled angle, which stops short of 2π, back to the
		// start.
		DrawLine(pos, center + Vector3.right * radius, _color, _time);
	}
	

	public static void DrawCurve(Vector3 start, Vector3 cp1, Vector3 cp2, Vector3 end, Color _color, float _time = 0.0f, bool drawControlPoints = false, Color? _cpColor = null)
	{
		Vector3 prevPos = start;
		float interval = 0.1f;
		// Counted in whole steps, as a float sum of 0.1 passes 1 and would miss the end point.
		for (int i = 1; i * interval <= 1.0f; i++)
		{
			// There are ten samples, t = 0.1 to 1.0. z is forced to 0, though the first segment
			// still starts from start's own z.
			Vector3 tPos = CubicBezier.Curve(start, cp1, cp2, end, i * interval);
			tPos.z = 0;
			DrawLine(prevPos, tPos, _color, _time);
			prevPos = tPos;
		}
		if (drawControlPoints)
		{
			Color cpColor = _cpColor.HasValue ? _cpColor.Value : Color.blue;
			DrawDiamond(cp1, 0.01f, cpColor, _time);
			DrawDiamond(cp2, 0.01f, cpColor, _time);
		}
	}
	
	// ================ //
	// === Printing === //
	// ================ //
	public static void Print(float msg)
	{
		Util.Print(msg.ToString());
	}
	public static void Print(int msg)
	{
		Util.Print(msg.ToString());
	}
	public static void Print(Vector3 msg)
	{
		Util.Print(msg.ToString());
	}
	public static void Print(string msg)
	{
	}
	
	// =================== //
	// === Conditional === //
	// =================== //
	[Conditional ("UNITY_EDITOR"),Conditional("DEBUG")]
	public static void Assert(bool comparison, string message = "")
	{
		// Because of the Conditional attributes, calls and their argument evaluation are removed
		// unless UNITY_EDITOR or DEBUG is defined where the call is compiled. On failure the
		// editor is paused with Debug.Break.
		if (!comparison)
		{
			message = "ASSERT! " + message;
			Debug.LogWarning(message);
			Debug.Break();
		}
	}
	[Conditional ("UNITY_EDITOR"),Conditional("DEBUG")]
	public static void Warning(bool comparison, string message = "")
	{
		// Uses the same conditional compilation as Assert, but only logs.
		if (!comparison)
		{
			message = "WARNING! " + message;
			Debug.LogWarning(message);
		}
	}
	
	// ================= //
	// === Collision === //
	// ================= //
	public static bool IsInside(Collider test, Vector3 point)
	{
		// A ray is cast from point toward the bounds center and capped at that distance. A ray
		// starting outside must cross the surface to get there, while Collider.Raycast reports no
		// hit for a ray starting inside. The result depends on the bounds center lying inside the
		// collider.
		Vector3 center = test.bounds.center;   
	    
		Vector3 direction = center - point;
		Ray ray = new Ray(point, direction);
		RaycastHit hitInfo;
		bool hit = test.Raycast(ray, out hitInfo, direction.magnitude);
	    
		return !hit;
	}

	public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
	{
		// The bounding boxes are rejected on x and then on y. After that, each segment's parameter
		// is checked by sign against a shared denominator, so division waits until a hit is
		// certain.
		float max, min, mid;
		
		// find p1 x bounds
		if (p2.x - p1.x < 0)
		{
			// Despite the names, max gets the smaller x and min the larger. The overlap tests
			// below use them that way.
			max = p2.x;
			min = p1.x;
		} else {
			min = p2.x;
			max = p1.x;
		}
		// find p2 x bounds and check for overlap
		if (p3.x - p4.x > 0)
		{
			if (min < p4.x || p3.x < max)
				return false;
		} else {
			if (min < p3.x || p4.x < max)
				return false;
		}
		
		// find p1 y bounds
		float max2, min2;
		if (p2.y - p1.y < 0) {
			max2 = p2.y;
			min2 = p1.y;
		} else {
			min2 = p2.y;
			max2 = p1.y;
		}
		// find p2 y bounds and check for overlap
		if (p3.y - p4.y > 0) {
			if (min2 < p4.y || p3.y < max2)
				return false;
		} else {
			if (min2 < p3.y || p4.y < max2)
				return false;
		}
		
		// determine line overlap
		mid = p1.x - p3.x;
		float h2 = p1.y - p3.y;
		// With A = p2-p1, B = p3-p4 and C = p1-p3, h is the numerator of p1–p2's parameter and
		// yHeight is the denominator. h/yHeight must lie in 0..1, and the sign-aware checks handle
		// either sign of yHeight.
		float h = (p3.y - p4.y) * (mid) - (p3.x - p4.x) * (h2);
		
		float yHeight = (p2.y - p1.y) * (p3.x - p4.x) - (p2.x - p1.x) * (p3.y - p4.y);
		if (yHeight > 0) {
			if (h < 0 || h > yHeight)
				return false;
		} else {
			if (h > 0 || h < yHeight)
				return false;
		}

		// xHeight is the numerator of the parameter along p3–p4, held to the same 0..1 range.
		float xHeight = (p2.x - p1.x) * (h2) - (p2.y - p1.y) * (mid);
		if (yHeight > 0)
		{
			if (xHeight < 0 || xHeight > yHeight)
				return false;
		} else {
			if (xHeight > 0 || xHeight < yHeight)
				return false;
		}
		
		// overlap exists if yHeight is 0
		if (yHeight == 0) return false;
		
		// find intersection point
		mid = h * (p2.x - p1.x);
		// Worked example: p1 (0,0), p2 (2,2), p3 (0,2), p4 (2,0) give yHeight -8, h -4 and xHeight
		// -4, so the result is p1 + (2,2)·0.5 = (1,1). The checks are inclusive, so touching ends
		// count. intersection is written only when true is returned.
		intersection.x = p1.x + (mid) / (yHeight);
		
		mid = h * (p2.y - p1.y);
		intersection.y = p1.y + (mid) / (yHeight);
		
		return true;
	}

	public static bool LineIntersectsCircle(Vector2 p1, Vector2 p2, Vector2 circlePoint, float circleRadius)
	{
		// An endpoint on or inside the circle counts as a hit. Squared lengths avoid square roots.
		float circleRadiusSqr = circleRadius * circleRadius;
		if ((circlePoint - p1).sqrMagnitude <= circleRadiusSqr || (circlePoint - p2).sqrMagnitude <= circleRadiusSqr)
			return true;
		
		// Projects the center onto the infinite line through p1 and p2.
		Vector2 projection = p1 + (Vector2)Vector3.Project(circlePoint - p1, p2 - p1);
		
		// Circle projection is outside segment bounds, then it's just colliding with endpoint
		if (projection.x > Mathf.Max(p1.x, p2.x) || projection.x < Mathf.Min(p1.x, p2.x) ||
		    projection.y > Mathf.Max(p1.y, p2.y) || projection.y < Mathf.Min(p1.y, p2.y))
			return false;
		
		// Once the projection lies on the segment, it is the nearest segment point to the center.
		return (circlePoint - projection).sqrMagnitude <= circleRadiusSqr;
	}

	// ================ //
	// === Numerics === //
	// ================ //
	public static bool isPhone = false;

	public static void SetRandomSeed(int seed)
	{
		// Reseeds UnityEngine.Random for every later caller, so equal seeds repeat the same draws.
		Random.InitState(seed);
	}
	
	public static float RoundToNum(float amount, float roundToNum)
	{
		// Example: 7.3 rounded to 2.5 gives 7.3/2.5 = 2.92, which rounds to 3, so the result is
		// 7.5.
		return Mathf.Round(amount / roundToNum) * roundToNum;
	}

	public static bool Cointoss()
	{
		return Random.value < 0.5f;
	}

	public static int RandomSign()
	{
		if (Cointoss()) return -1;
		return 1;
	}

	public static bool Approximately(float a, float b, float epsilon)
	{
		return Mathf.Abs(a - b) <= epsilon;
	}
	
	// ================ //
	// === Vectors  === //
	// ================ //
	//aligns angle to top, so angle 0 is pointing upwards
	public static Vector3 AngleToUnitVector(float angle, bool alignAngleToTop = true)
	{
		// Only the aligned branch converts degrees to radians. When alignAngleToTop is false,
		// angle is taken as radians. Aligned, 0 gives (0,1,0) and 90 gives (-1,0,0), so angles
		// grow counter-clockwise from up.
		if (alignAngleToTop) angle = (angle + 90) * Mathf.Deg2Rad;
		return new Vector3 (Mathf.Cos(angle), Mathf.Sin(angle), 0);
	}

	public static float VectorToAngle(Vector2 vec)
	{
		// This inverts AngleToUnitVector's aligned mode. (1,0) gives -90 and (-1,0) gives 90.
		// Straight down gives -180 because Mathf.Sign(0) is 1.
		return -Vector2.Angle(Vector2.up, vec) * Mathf.Sign(Vector2.Dot(vec, Vector2.right));
	}
	
	public static Quaternion VectorToQuaternion(Vector3 vector)
	{
		return Quaternion.FromToRotation(Vector3.forward, vector);
	}
	
	public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles) 
	{
	    Vector3 dir = point - pivot; // get point direction relative to pivot
	    dir = Quaternion.Euler(angles) * dir; // rotate it
	    point = dir + pivot;// calculate rotated point
	    return point; // return it
	}
	
	public static float DistToRay(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
	{
		// The Ray is unbounded, so the distance is to the infinite line and not to the segment.
		return DistToRay(new Ray(lineStart, lineEnd - lineStart), point);
	}
	
	public static float DistToRay(Vector4 line, Vector3 point)
	{
		Vector2 lineStart = new Vector2(line.x, line.y);
		Vector2 lineEnd = new Vector2(line.z, line.w);
		return DistToRay(new Ray(lineStart, lineEnd - lineStart), point);
	}
	
	static float DistToRay(Ray ray, Vector3 point)
	{
		// Ray normalizes its direction, so |direction × offset| is the perpendicular distance. A
		// ray along +x from the origin and the point (3,4,0) give 4.
		return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
	}
	
	public static float DistToLine(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
	{
		// Find ray distance
		float rayDist = DistToRay(lineStart, lineEnd, point);
		
		// Otherwise return distance to closest segment endpoint
		float d1 = Vector2.Distance(point, lineStart);
		float d2 = Vector2.Distance(point, lineEnd);
		// Inside the band between the two ends' perpendiculars, the foot of the perpendicular lies
		// on the segment, so the line distance is exact.
		if (IsWithinLineSegment(point, new Vector4(lineStart.x, lineStart.y, lineEnd.x, lineEnd.y)))
		{
			return rayDist;
		}
		return Mathf.Min(d1, d2);
	}

	public static Vector2 PerpindicularUnitVector(this Vector2 v, bool left = true)
	{
		// Left turns (x,y) into (-y,x), counter-clockwise. Right turns it into (y,-x). From (3,0),
		// left gives (0,1) and right gives (0,-1).
		Vector2 n = v.normalized;
		if (left)
		{
			float temp = n.x;
			n.x = -n.y;
			n.y = temp;
		} else {
			float temp = n.y;
			n.y = -n.x;
			n.x = temp;
		}
		return n;
	}

	public static bool Within(this float f, float min, float max)
	{
		return f >= min && f <= max;
	}
	
	public static bool WithinExclusive(this float f, float min, float max)
	{
		return f > min && f < max;
	}
	
	// ================ //
	// === Collections //
	// ================ //
	public static void RemoveSwapLastAt<T>(this List<T> list, int index)
	{
		// Removal takes constant time because the last element fills the gap, so order is not
		// kept. For the last index, the element is copied onto itself and then removed.
		list[index] = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
	}
	
	public static void RemoveSwapLast<T>(this List<T> list, T item)
	{
		// Only the first match is removed. If the item is absent, the list is left unchanged.
		int index = list.IndexOf(item);
		if (index >= 0)
		{
			list[index] = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
	}
	
	public static float ClampAngle (float angle, float min, float max) {
		// All three angles are wrapped into 0..360, so the result lies there too. With min 350 and
		// max 20, an angle of 5 is kept, 30 becomes 20 and 340 becomes 350.
		angle = Mathf.Repeat(angle,  360f);
		min = Mathf.Repeat(min, 360f);
    	max = Mathf.Repeat(max, 360f);
		bool inverse = false;
		float tmin = min;
		float tangle = angle;
		// Values above 180 are folded down by 180, and the comparison is flipped when exactly one
		// was folded. This tests whether angle lies within the half-turn counter-clockwise of min;
		// otherwise it snaps to min.
		if (min > 180)
		{
			inverse = !inverse;
			tmin -= 180;
		}
		if (angle > 180)
		{
			inverse = !inverse;
			tangle -= 180;
		}
		
		bool result = !inverse ? tangle > tmin : tangle < tmin;
		if (!result) angle = min;
		
		// The same test runs against max on the possibly snapped angle, which must lie within the
		// half-turn clockwise of max.
		inverse = false;
		tangle = angle;
		float tmax = max;
		if (angle > 180)
		{
			inverse = !inverse;
			tangle -= 180;
		}
		if (max > 180)
		{
			inverse = !inverse;
			tmax -= 180;
		}

		result = !inverse ? tangle < tmax : tangle > tmax;
		if (!result) angle = max;
		
		return angle;
	}
	
	public static Vector2 ClampToRay(Vector2 pos, Vector4 ray)
	{
		Vector2 start = new Vector2(ray.x, ray.y);
		Vector2 end = new Vector2(ray.z, ray.w);
		Vector2 dir = end - start;
		Vector2 normal = PerpindicularUnitVector(dir);
		float dist = Util.DistToRay(start, end, pos);
		// The sign depends on which side of the line pos is, so moving along the normal lands on
		// the line. Start (0,0), end (2,0) and pos (5,3) give (5,0).
		if (Vector2.Dot(normal, pos - start) > 0)
			dist *= -1;
		
		return pos + normal * dist;
	}
	
	public static Vector2 ClampToLine(Vector2 pos, Vector4 line)
	{
		Vector2 start = new Vector2(line.x, line.y);
		Vector2 end = new Vector2(line.z, line.w);
		Vector2 dir1 = end - start;
		Vector2 dir2 = start - end;
		Vector2 normal = PerpindicularUnitVector(dir1);
		
		// A point before start or past end snaps to that endpoint, so (5,3) on the line from (0,0)
		// to (2,0) gives (2,0).
		if (Vector2.Dot(dir1, pos - start) < 0)
			return start;
		if (Vector2.Dot(dir2, pos - end) < 0)
			return end;
		
		float dist = Util.DistToRay(start, end, pos);
		if (Vector2.Dot(normal, pos - start) > 0)
			dist *= -1;
		
		return pos + normal * dist;
	}
	
	public static bool IsWithinLineSegment(Vector2 pos, Vector4 line)
	{
		Vector2 start = new Vector2(line.x, line.y);
		Vector2 end = new Vector2(line.z, line.w);
		Vector2 dir1 = end - start;
		Vector2 dir2 = start - end;
		
		// This checks only the position along the segment, not the distance from it. (1,5) is
		// within the segment from (0,0) to (2,0), and both ends count.
		if (Vector2.Dot(dir1, pos - start) < 0)
			return false;
		if (Vector2.Dot(dir2, pos - end) < 0)
			return false;
		
		return true;
	}
	
	public static int Sum(int[] ints)
	{
		int sum = 0;
		for (int i = 0; i < ints.Length; i++)
			sum += ints[i];
		return sum;
	}
	
	public static float Sum(float[] floats)
	{
		float sum = 0.0f;
		for (int i = 0; i < floats.Length; i++)
			sum += floats[i];
		return sum;
	}
	
	//assumes distro is set up so each float corresponds to weight
	public static int WeightedRandom(float[] distro)
	{
		// Example: {1, 3} gives a total of 4. A rand below 1 picks 0 (25%), otherwise 1. A zero
		// weight is never picked inside the loop. Random.value can be exactly 1, leaving no
		// partial sum above rand, so the fallback gives the last index; an empty array gives -1.
		float total = Util.Sum(distro);
		float rand = Random.value * total;
		float sum = 0.0f;
		for (int i = 0; i < distro.Length; i++)
		{
			sum += distro[i];
			if (rand < sum)
			{
				return i;
			}
		}
		return distro.Length - 1;
	}
	
	// =================== //
	// === Error Fixes === //
	// =================== //
	public static bool IsPhone()
	{
		if (isPhone) return true;
		// A diagonal of 5 inches or less counts as a phone. A 1000×2000 screen at 400 dpi is 2.5×5
		// inches, 31.25 squared, so the result is false. A dpi of 0 makes the sizes infinite and
		// the result false.
		float x = Screen.width / Screen.dpi;
		float y = Screen.height / Screen.dpi;
		float sizeSqr = x*x + y*y;
		isPhone = sizeSqr <= 25;
		return isPhone;
	}

	public static bool IsiPad()
	{
		return false;
	}

	public static bool isExtraTallAspectRatio()
	{
		// Compared as floats, so a portrait screen 2000 high and 1000 wide returns true at exactly
		// 2.0.
		return (float)Screen.height / (float)Screen.width >= 2.0f;
	}
	
	// ================ //
	// === Colors   === //
	// ================ //
	public static Color SetAlpha(this Color color, float alpha)
	{
		Color newColor = color;
		newColor.a = alpha;
		return newColor;
	}

	// ================ //
	// === Strings  === //
	// ================ //
	public static string RemoveCloneSuffix(this string name)
	{
		// Removes every "(Clone)" that Unity appends to the names of instantiated objects.
		return name.Replace ("(Clone)", string.Empty);
	}

	// ===================== //
	// === Helper Methods == //
	// ===================== //
	public static IEnumerator WaitForRealTime(float delay)
	{ 
		while(true){ 
			// Real seconds keep counting when Time.timeScale is 0. The outer loop ends after one
			// pass. Yield this from a coroutine or start it with StartCoroutine.
			float pauseEndTime = Time.realtimeSinceStartup + delay;
			while (Time.realtimeSinceStartup < pauseEndTime) //wait in real seconds
				yield return null; 
			break; 
		} 
	}
	
	public static int LoadedLevel()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
	}
	
	public static string LoadedLevelName()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	// =============== //
	// === METHODS === //
	// =============== //
	public static void SetPosX(this RectTransform t, float newX) { t.anchoredPosition = new Vector2(newX, t.anchoredPosition.y); }
	public static void SetPosY(this RectTransform t, float newY) { t.anchoredPosition = new Vector2(t.anchoredPosition.x, newY); }
	
	/// <summary>
	/// eulerAngles are recomputed from the rotation, so x and y may read back as equivalent but
	/// different numbers.
	/// </summary>
	public static void SetRotZ(this Transform t, float newZ) { t.eulerAngles = new Vector3(t.eulerAngles.x, t.eulerAngles.y, newZ); }
	
	public static void SetX(this Transform t, float newX) { t.position = new Vector3(newX, t.position.y, t.position.z); }
	public static void SetY(this Transform t, float newY) { t.position = new Vector3(t.position.x, newY, t.position.z); }
	public static void SetZ(this Transform t, float newZ) { t.position = new Vector3(t.position.x, t.position.y, newZ); }
	
	public static void SetLocalPosX(this Transform t, float newX) { t.localPosition = new Vector3(newX, t.localPosition.y, t.localPosition.z); }
	public static void SetLocalPosY(this Transform t, float newY) { t.localPosition = new Vector3(t.localPosition.x, newY, t.localPosition.z); }
	public static void SetLocalPosZ(this Transform t, float newZ) { t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, newZ); }
	
	public static void SetScaleX(this Transform t, float newX) { t.localScale = new Vector3(newX, t.localScale.y, t.localScale.z); }
	public static void SetScaleY(this Transform t, float newY) { t.localScale = new Vector3(t.localScale.x, newY, t.localScale.z); }
	public static void SetScaleZ(this Transform t, float newZ) { t.localScale = new Vector3(t.localScale.x, t.localScale.y, newZ); }
	
	public static void Shuffle<T>(this List<T> list)  
	{
	    // This is a Fisher–Yates shuffle, in place. Each slot from the end swaps with a random
	    // index at or below it. It uses a fresh System.Random, so SetRandomSeed does not affect
	    // it.
	    var rng = new System.Random();  
	    int n = list.Count;  
	    while (n > 1) {  
	        n--;  
	        int k = rng.Next(n + 1);  
	        T value = list[k];  
	        list[k] = list[n];  
	        list[n] = value;  
	    }
	}

	public static void Shuffle<T>(this T[] arr)
	{
		var rng = new System.Random();
		int n = arr.Length;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			T value = arr[k];
			arr[k] = arr[n];
			arr[n] = value;
		}
	}

	public static void Each<T>(this IEnumerable<T> ie, System.Action<T, int> action)
	{
	    var i = 0;
	    // The index counts from 0 in enumeration order.
	    foreach (var e in ie) action(e, i++);
	}
	
	public static Vector2 BoundsMin(this Camera camera)
	{
		// For a camera that is not orthographic the extents are zero, so both bounds equal its
		// position.
		return (Vector2)camera.transform.position - camera.Extents();
	}
	
	public static Vector2 BoundsMax(this Camera camera)
	{
		return (Vector2)camera.transform.position + camera.Extents();
	}
	
	public static Vector2 Extents(this Camera camera)
	{
		if (camera.orthographic)
		{
			// The half-width scales orthographicSize by the full-screen aspect: size 5 on 1600×900
			// gives (8.89, 5).
			return new Vector2(camera.orthographicSize * Screen.width / Screen.height, camera.orthographicSize);
		}
		else
		{
			Debug.LogError("Camera is not orthographic!", camera);
			return new Vector2();
		}
	}
	
	public static Bounds GetOrthographicBounds(this Camera camera)
	{
		// The size is the full width and height with zero depth, centred on the camera's position
		// including z.
		return new Bounds(camera.transform.position, (Vector3)(camera.BoundsMax() - camera.BoundsMin()));
	}

	public static void SetAllVertexColors(this MeshFilter meshFilter, Color32 color, ref Color32[] meshColors)
	{
		// meshFilter.mesh gives this object its own mesh instance, so objects sharing the mesh
		// keep their colors. meshColors is the caller's buffer and needs vertexCount entries.
		Mesh mesh = meshFilter.mesh;

		for (int i=0; i < mesh.vertexCount;i++) 
		{
			meshColors[i] = color;
		}

		//Assign colors to the new mesh aswell. 
		mesh.colors32 = meshColors;
	}

	public static void SetColor(this UnityEngine.UI.Button button, Color color)
	{
		// ColorBlock is a struct, so it must be assigned back for the button to change.
		UnityEngine.UI.ColorBlock cb = button.colors;
		cb.normalColor = color;
		button.colors = cb;
	}

	public static void SetHighlightColor(this UnityEngine.UI.Button button, Color color)
	{
		UnityEngine.UI.ColorBlock cb = button.colors;
		cb.highlightedColor = cb.pressedColor = color;
		button.colors = cb;
	}
	
	public static void ToggleHighlight(this UnityEngine.UI.Button button)
	{
		// Swaps the normal and disabled colors, so a second call restores them.
		UnityEngine.UI.ColorBlock cb = button.colors;
		Color temp = cb.normalColor;
		cb.normalColor = cb.disabledColor;
		cb.disabledColor = temp;
		button.colors = cb;
	}
}
