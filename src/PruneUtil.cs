/*
 * Static helpers for level names, screen aspect and collider tests against tree branches. Level
 * names are compared after dropping everything from "_iPhone" on. The branch overloads of
 * IsBetween and IsInside sample a branch at its start, mid and end positions and hand each point
 * to the Vector2 overloads. Intermediate results sit in static fields that every call overwrites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PruneUtil {
	public static bool IsLevel(string val) {
		string strippedLevelName = Util.LoadedLevelName();
		// Only the first "_iPhone" matters; "Forest_iPhone" and "Forest" both become "Forest".
		int i = strippedLevelName.IndexOf("_iPhone");
		if (i != -1)
			strippedLevelName = strippedLevelName.Remove(i);
		return val == strippedLevelName;
	}
	
	public static string StripLevelName(string lvl) {
		int i = lvl.IndexOf("_iPhone");
		if (i != -1)
			lvl = lvl.Remove(i);
		return lvl;
	}
	public static float FixAspectRatioY(float y) {
		float aspect = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
		float defaultAspect = 3f/4f;
		// Scales y by the screen aspect relative to 3:4, e.g. 768x1024 (aspect 0.75) leaves y
		// unchanged and 1536x1024 (aspect 1.5) doubles it.
		return y * (1f/defaultAspect) * aspect;
	}
	
	static float startVal;
	static float endVal;
	static float midVal;
	static float val;
	static Vector2 myPos;
	
	/// <summary>
	/// Any sample point outside the ring yields -1, which Mathf.Min then picks, so a distance comes
	/// back only when all three are in range: values 2, -1, 3 give -1, values 2, 4, 3 give 2.
	/// </summary>
	public static float IsBetween(this Collider2D collider2D, TreeBranch branch, float minRadiusSqr, float maxRadiusSqr) {
		startVal = collider2D.IsBetween(branch.GetStartPos(), minRadiusSqr, maxRadiusSqr);
		endVal = collider2D.IsBetween(branch.GetEndPos(false), minRadiusSqr, maxRadiusSqr);
		midVal = collider2D.IsBetween(branch.GetMidPos(false), minRadiusSqr, maxRadiusSqr);
		
		val = Mathf.Min(startVal, midVal, endVal);
		
		if (val != -1)
			return val;
			
		return -1;
	}
	
	static Vector2[] edgePoints;
	
	/// <summary>
	/// One sample point inside is enough; a disabled collider never matches, and reflect affects
	/// only the end and mid points.
	/// </summary>
	public static bool IsInside(this Collider2D collider2D, TreeBranch branch, float radiusSqrOverride = -1, bool reflect = false, Vector2[] cachedEdgePoints = null) {
		if (!collider2D.enabled)
			return false;
		
		if (collider2D.IsInside(branch.GetStartPos(), radiusSqrOverride, cachedEdgePoints))
			return true;
		if (collider2D.IsInside(branch.GetEndPos(reflect), radiusSqrOverride, cachedEdgePoints))
			return true;
		if (collider2D.IsInside(branch.GetMidPos(reflect), radiusSqrOverride, cachedEdgePoints))
			return true;
		
		return false;
	}
	
	public static bool IsInside(this Collider2D collider2D, Vector2 pos, float radiusSqrOverride = -1, Vector2[] cachedEdgePoints = null) {
		// A positive override replaces the collider's shape with a distance test; otherwise the
		// collider's own OverlapPoint decides.
		if (radiusSqrOverride > 0) {
			if (collider2D is EdgeCollider2D) {
				EdgeCollider2D e2d = collider2D as EdgeCollider2D;
				if (cachedEdgePoints != null) {
					edgePoints = cachedEdgePoints;
				}
				else {
					edgePoints = e2d.points;
				}
				// Only the first two points are read, so the edge is treated as a single segment
				// and needs at least two points.
				Vector2 worldPoints1 = collider2D.transform.TransformPoint(edgePoints[0]);
				Vector2 worldPoints2 = collider2D.transform.TransformPoint(edgePoints[1]);
				float d = Util.DistToLine(worldPoints1, worldPoints2, pos);
				// Squared distance to the segment must be strictly below the override, while the
				// non-edge branch also accepts equality.
				return (d*d < radiusSqrOverride);
			}
			else {
				myPos = collider2D.transform.position;
				return ((myPos - pos).sqrMagnitude <= radiusSqrOverride);	
			}
		}
		else {
			return collider2D.OverlapPoint(pos);
		}
	}
	
	static float betweenDistSqr;
	
	/// <summary>
	/// Compares squared distance inclusively but returns plain distance: radii 2 to 4 (squared 4
	/// and 16) give 3 for a point 3 units away and -1 for one 5 units away.
	/// </summary>
	public static float IsBetween(this Collider2D collider2D, Vector2 pos, float minRadiusSqr, float maxRadiusSqr) {
		myPos = collider2D.transform.position;
		betweenDistSqr = ((myPos - pos).sqrMagnitude);
		if (betweenDistSqr >= minRadiusSqr && betweenDistSqr <= maxRadiusSqr) {
			return Vector2.Distance(myPos, pos);
		}
		
		return -1;
	}
	
	/// <summary>
	/// Tests the unreflected sample points against the given bounds instead of the collider's
	/// shape.
	/// </summary>
	public static bool IsInsideBounds(this Collider2D collider2D, TreeBranch branch, Bounds bounds) {
		if (!collider2D.enabled)
			return false;
		
		if (bounds.Contains(branch.GetStartPos()))
			return true;
		if (bounds.Contains(branch.GetEndPos(false)))
			return true;
		if (bounds.Contains(branch.GetMidPos(false)))
			return true;
		
		return false;
	}
}
