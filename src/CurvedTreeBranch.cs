/*
 * Builds a curved, tapered branch mesh through a PolyMesh added at Start, then reshapes it as the
 * branch's angle to its parent changes. GetCurveOffset maps that angle to a sideways shift of the
 * two side curve points, and Update rebuilds the mesh only on this branch's round-robin turn.
 */
using UnityEngine;
using System.Collections;

public class CurvedTreeBranch : LittleMissBehaviour
{
    public TreeBranch thisBranch;
    private PolyMesh polyMesh;

    private const float width = 0.23f;
    private const float height = 1f;
    private float newOffset;
    /// <summary>
    /// Top edge is 85% of the 0.23 base, 0.1955 wide; each side curve is pulled 0.23/6 ≈ 0.0383
    /// inward.
    /// </summary>
    private float topWidth = width * 0.85f;
    private float curveInset = width/6f;

    /// <summary>
    /// Only x is rewritten in Update, so y stays 0 to match the curve points set in Start.
    /// </summary>
    private Vector3 rightCurvePoint = Vector3.zero;
    private Vector3 leftCurvePoint = Vector3.zero;

    private void Start()
    {
        polyMesh = gameObject.AddComponent<PolyMesh>();

        // Key points go clockwise from top right; curvePoints and isCurve use the same order, so
        // index 0 is the right side and 2 the left.
        polyMesh.keyPoints.Add(new Vector3(topWidth * 0.5f, 0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(width * 0.5f, -0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-width * 0.5f, -0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-topWidth * 0.5f, 0.5f, 0f));

        polyMesh.curveDetail = 0.1f;

        float offset = GetCurveOffset();

        polyMesh.curvePoints.Add(new Vector3(width * 0.5f - curveInset + offset, 0f, 0f));
        polyMesh.curvePoints.Add(new Vector3(0f, -0.5f, 0f));
        polyMesh.curvePoints.Add(new Vector3(-width * 0.5f + curveInset + offset, 0f, 0f));
        polyMesh.curvePoints.Add(new Vector3(0f, 0.5f, 0f));

        polyMesh.isCurve.Add(true);
        polyMesh.isCurve.Add(false);
        polyMesh.isCurve.Add(true);
        polyMesh.isCurve.Add(false);

        polyMesh.BuildMesh();
    }

    private float GetCurveOffset() {
        if(thisBranch == null || thisBranch.containerTransform == null || thisBranch.containerTransform.parent == null) {
			return 0f;
		}

		// Signed shortest difference from this branch's z rotation to its parent's, in degrees.
		float angleToParent = Mathf.DeltaAngle(thisBranch.containerTransform.eulerAngles.z, thisBranch.containerTransform.parent.eulerAngles.z);

		float retval = 0f;
		// Both cases give -0.5 × angle / 90, and Lerp clamps beyond 90°: 45° yields -0.25, -30°
		// yields about +0.167.
		if(angleToParent > 0) {
			retval = -Mathf.Lerp(0f, 0.5f, (angleToParent) / 90f);
		} else {
			retval = -Mathf.Lerp(0f, -0.5f, (-angleToParent) / 90f);
		}

		return retval;
    }

    private void Update()
    {
        if(thisBranch == null || thisBranch.containerTransform == null || thisBranch.containerTransform.parent == null) {
			return;
		}
		
		if(thisBranch.depth == thisBranch.tree.maxDepth) {
			return;
		}

		if(!thisBranch.IsRoundRobinTurn(-1, -1)) {
			return;
		}

		newOffset = GetCurveOffset();
		// With zero offset the right point sits at 0.115 - 0.0383 ≈ 0.077.
		rightCurvePoint.x = width * 0.5f - curveInset + newOffset;
		leftCurvePoint.x = -width * 0.5f + curveInset + newOffset;

        // Needs Start to have filled four curve points first.
        polyMesh.curvePoints[0] = rightCurvePoint;
        polyMesh.curvePoints[2] = leftCurvePoint;
        polyMesh.BuildMesh();
    }

    private IEnumerator FunAnimationTest()
    {
        // Copies the constant into a local that shadows it.
        float width = CurvedTreeBranch.width;
        while (true)
        {
            // Sweeps the inset from -width/8 to width/8 in 0.005 steps, one rebuild per frame.
            for (float i = -width / 8f; i < width / 8f; i += 0.005f)
            {
                polyMesh.curvePoints[0] = new Vector3(width * 0.5f - i, 0f, 0f);
                polyMesh.curvePoints[2] = new Vector3(-width * 0.5f + i, 0f, 0f);
                polyMesh.BuildMesh();
                yield return null;
            }

            for (float i = width / 8f; i > -width / 8f; i -= 0.005f)
            {
                polyMesh.curvePoints[0] = new Vector3(width * 0.5f - i, 0f, 0f);
                polyMesh.curvePoints[2] = new Vector3(-width * 0.5f + i, 0f, 0f);
                polyMesh.BuildMesh();
                yield return null;
            }
            yield return null;
        }

    }
}
