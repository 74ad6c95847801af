/*
 * Makes a scene object push, break or bounce the branches of growing trees. Setup caches the
 * collider's radius or line end points and an expanded repel box. Start registers the obstacle in
 * GameState.obstacles and gives it a slot in a shared round robin, so the branch checks in Update
 * run only on its own frames. On those frames it walks each live tree whose bounds reach the repel
 * box. For branches whose own turn has come, it either reflects them off a rectangle or breaks or
 * steers them using the shape's distance tests. The geometry getters below also feed TreeBranch's
 * avoidance and reflection.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Picks the collider cast and distance tests an Obstacle uses; CIRCLE expects a CircleCollider2D
/// and LINE an EdgeCollider2D.
/// </summary>
public enum SHAPE
{
    CIRCLE,
    RECT,
    LINE
}

public class Obstacle : LittleMissBehaviour
{
    public float repelBufferDist = 1.5f; // goes beyond main edge of collider
    public SHAPE type;
    public bool isGround;
    public bool isDynamic;
    public bool strongRepel;
    public bool breakOnContact = true;
    public bool shouldAvoid = true;
    public bool reflectOnContact;

    private const int MAX_ROUND_ROBIN_SIZE = 8;
    /// <summary>
    /// Shared by all obstacles and rewritten in each Start as min(count + 1, 8); since it is
    /// static, every obstacle compares frames against the latest value.
    /// </summary>
    private static int roundRobinSize = 0;
    /// <summary>
    /// Registration index modulo the size at the time of Start, e.g. the third obstacle gets 2 % 3
    /// = 2.
    /// </summary>
    private int roundRobinID;
    /// <summary>
    /// Advances once per turn of this obstacle and is handed to each branch's IsRoundRobinTurn, so
    /// successive turns look at different branches.
    /// </summary>
    private int branchesRoundRobinIndex;

    /// <summary>
    /// World radius of a circle collider; stays 0 for RECT and LINE, which use other tests in
    /// GetDistance and IsTouching.
    /// </summary>
    private float radius;
    private float radiusSqr;
    /// <summary>
    /// Circle radius plus repelBufferDist; for LINE it is the buffer alone, measured from the
    /// segment.
    /// </summary>
    private float repelRadius;
    private float repelRadiusSqr;
    /// <summary>
    /// Collider bounds grown by repelBufferDist; Bounds.Expand adds the amount to the total size,
    /// so each side moves out by half: a 2 by 2 box with the default 1.5 becomes 3.5 by 3.5.
    /// </summary>
    private Bounds repelBounds;
    private RockNode rockNode;

    private EdgeCollider2D edgeCol;
    /// <summary>
    /// Local-space points copied from the edge collider; only the first two are used, as the
    /// segment ends.
    /// </summary>
    private Vector2[] edgeColPoints;
    private void Awake()
    {
        Setup();
    }

    /// <summary>
    /// Must run before any distance query, since Update and the getters read the cached radii,
    /// points and bounds; TreeNode.SetRadius calls it again after rescaling.
    /// </summary>
    public void Setup() {
        Util.SetZ(transform, 0f);
        rockNode = GetComponent<RockNode>();
        if (type == SHAPE.CIRCLE)
        {
            // The collider radius is local, so it is scaled by localScale.x: a scale of 2 and a
            // collider radius of 0.5 give radius 1 and, with the default buffer, repelRadius 2.5.
            radius = transform.localScale.x * (collider2D as CircleCollider2D).radius;
            radiusSqr = radius * radius;
            repelRadius = radius + repelBufferDist;
            repelRadiusSqr = repelRadius * repelRadius;
        }
        else if (type == SHAPE.RECT)
        {
        } else if (type == SHAPE.LINE) {
            repelRadius = repelBufferDist;
            repelRadiusSqr = repelRadius * repelRadius;
            edgeCol = collider2D as EdgeCollider2D;
            edgeColPoints = edgeCol.points;
        }
        SetupBounds();
    }

    /// <summary>
    /// Bounds follow the collider's current world position, so a moving obstacle needs this rerun,
    /// as Update does for isDynamic ones.
    /// </summary>
    public void SetupBounds() {
        repelBounds = collider2D.bounds;
        repelBounds.Expand(repelBufferDist);
    }

    void Start()
    {
        // Each new obstacle widens the shared cycle up to 8: the first gets size 1 and ID 0, the
        // second size 2 and ID 1, and from the ninth on the size stays 8 and IDs wrap.
        roundRobinSize = Mathf.Min(GameState.Instance.obstacles.Count + 1, MAX_ROUND_ROBIN_SIZE);
        roundRobinID = GameState.Instance.obstacles.Count % roundRobinSize;
        GameState.Instance.obstacles.Add(this);
    }

    void OnDestroy()
    {
        Util.RemoveSwapLast(GameState.Instance.obstacles, this);
    }

    void DebugBuffer()
    {
        if (type == SHAPE.CIRCLE)
        {
            Util.DrawCircle(transform.position, repelRadius, Color.red, 0f, -1f);
        }
        else if (type == SHAPE.RECT || type == SHAPE.LINE)
        {
            Util.DrawRect(repelBounds, Color.red);
        }
    }

    void Update()
    {
        // Debug drawing happens every frame, before the round robin check below.
        if (GameState.debugCollision && GameState.DEBUG_MODE)
        {
            if (type == SHAPE.LINE)
            {
                Debug.DrawLine(GetLeftEdge(), GetRightEdge(), Color.blue);
            } else if (type == SHAPE.RECT || type == SHAPE.LINE)
            {
                Util.DrawRect(collider2D.bounds, Color.blue);
            }
            else if (type == SHAPE.CIRCLE)
            {
                Util.DrawCircle(transform.position, radius, Color.blue, 0f, -1f);
            }
        }

        if (!IsRoundRobinTurn())
        {
            return;
        }

        // When GameState asks to sleep, the whole turn is skipped and the branch index does not
        // advance either.
        if (GameState.Instance.ShouldSleep()) { return; }

        if (isDynamic)
        {
            SetupBounds();
        }

        for (int i = 0; i < GameState.Instance.trees.Count; i++)
        {
            Tree tree = GameState.Instance.trees[i];
            // Decaying trees and trees for which IsInFullBounds reports no overlap with the repel
            // box are dropped before any per-branch test.
            if (tree.isDecaying) { continue; }
            if (!tree.IsInFullBounds(repelBounds)) { continue; }
            for (int j = 0; j < tree.GetTreeBranches().Length; j++)
            {
                // early checks before we check if it is inside repelBounds
                TreeBranch treeBranch = tree.GetTreeBranches()[j];
                if (treeBranch == null) { break; } // all branches on a Tree get added/removed at the same time
                // Ground obstacles leave trunk branches alone.
                if (isGround && treeBranch.isTrunk) { continue; }
                if (!treeBranch.IsRoundRobinTurn(branchesRoundRobinIndex)) { continue; }

                // Reflection replaces the other handling for branches that can reflect; since
                // IsTouchingReflect is true only for RECT, other shapes can only clear a
                // reflection here.
                if (reflectOnContact && treeBranch.CanReflect())
                {
                    // A branch whose start lies inside the collider is neither reflected nor
                    // released.
                    bool tbInside = PruneUtil.IsInside(collider2D, treeBranch.GetStartPos());
                    if (IsTouchingReflect(treeBranch) && !tbInside)
                    {
                        treeBranch.ReflectOnObstacle(this);
                    }
                    else if (treeBranch.IsReflecting() && treeBranch.GetReflectionObstacle() == this && !tbInside)
                    {
                        // Releases the branch only when this obstacle is the one it reflects off,
                        // so another obstacle's reflection is kept.
                        treeBranch.ClearReflectOnObstacle(this);
                    }
                } else {
                    if (!treeBranch.CheckForObstacles()) { continue; }

                    Zone treeZone = treeBranch.tree.GetZone();

                    // A trunk skips obstacles its zone lists in obstaclesForTrunkToIgnore.
                    if (treeBranch.depth == 0 && treeZone != null)
                    {
                        bool shouldContinue = false;
                        for (int jj = 0; jj < treeZone.obstaclesForTrunkToIgnore.Length; jj++)
                        {
                            if (treeZone.obstaclesForTrunkToIgnore[jj] == this)
                            {
                                shouldContinue = true;
                            }
                        }
                        if (shouldContinue)
                        {
                            continue;
                        }
                    }

                    TreeNode treeNode = treeBranch.tree.GetTreeNode();
                    // Branches at depth 0 or 1 of a tree planted on a TreeNode are not acted on by
                    // that node's own obstacle.
                    if (treeBranch.depth <= 1 && treeNode != null && treeNode.obstacle == this)
                    {
                        continue;
                    }

                    if (IsWithinRepelDist(treeBranch))
                    {
                        // Breaking wins over avoiding: a touching branch is hit, or, while the
                        // rock is dragged, left alone this turn rather than avoided, because the
                        // avoid test sits in the else branch.
                        if (breakOnContact && IsTouching(treeBranch)) 
                        {
                            if (rockNode == null || (rockNode != null && !rockNode.isDragging))
                            {
                                treeBranch.HitObstacle();
                            }
                        }
                        else if (shouldAvoid && treeBranch.ShouldAvoid(this))
                        {
                            treeBranch.Avoid(this, strongRepel);
                        }
                    }
                }

            }
        }

        // Counted per obstacle turn, not per branch, so it advances even when no tree was near.
        branchesRoundRobinIndex++;
    }
    /// <summary>
    /// Uses the wider repel range: squared repel radius for circles and lines, the expanded box for
    /// rectangles.
    /// </summary>
    private bool IsWithinRepelDist(TreeBranch treeBranch)
    {
        if (type == SHAPE.CIRCLE)
        {
            return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr);
        }
        else if (type == SHAPE.RECT)
        {
            return PruneUtil.IsInsideBounds(collider2D, treeBranch, repelBounds);
        }
        else if (type == SHAPE.LINE)
        {
            return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr, false, edgeColPoints);
        }

        return false;
    }

    /// <summary>
    /// Contact test for breaking: circles use the bare radius, rectangles the collider itself,
    /// lines a segment intersection between the two edge points, whose point result is discarded.
    /// </summary>
    private bool IsTouching(TreeBranch treeBranch)
    {
        if (type == SHAPE.CIRCLE)
        {
            return PruneUtil.IsInside(collider2D, treeBranch, radiusSqr);
        } else if (type == SHAPE.RECT)
        {
            return PruneUtil.IsInside(collider2D, treeBranch);
        }
        else if (type == SHAPE.LINE)
        {
            Vector2 intersectPoint = new Vector2();
            return treeBranch.IntersectsLine(GetLeftEdge(), GetRightEdge(), ref intersectPoint);
        }
        return false;
    }

    /// <summary>
    /// Only rectangles reflect branches; every other shape returns false.
    /// </summary>
    private bool IsTouchingReflect(TreeBranch treeBranch)
    {
        if (type == SHAPE.RECT)
        {
            return PruneUtil.IsInside(collider2D, treeBranch, -1f, true);
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Both sides use the current static size, so an ID at or above it wraps; with size 3, IDs 0, 1
    /// and 2 each get every third frame.
    /// </summary>
    public bool IsRoundRobinTurn()
    {
        return Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize;
    }

    /// <summary>
    /// Distance from the edge: negative inside a circle, 0 inside a rectangle's bounds,
    /// Util.DistToRay for a line, and -1 for any other shape.
    /// </summary>
    public float GetDistance(Vector2 pos) 
    {
        if (type == SHAPE.CIRCLE)
        {
            return Vector2.Distance(pos, (Vector2)transform.position) - radius;
        } else if (type == SHAPE.RECT)
        {
            return Mathf.Sqrt(collider2D.bounds.SqrDistance(pos));
        } else if (type == SHAPE.LINE)
        {
            return Util.DistToRay(GetLeftEdge(), GetRightEdge(), pos);
        }
        return -1f;
    }
    // this is for the optimized version, should have been named better
    // avoid vector = avoid the perpindicular vector
    // circle: results in same vector as if we calculated from origin to avoid pos, then had bend dampening factor, then 15 degrees cone
    public Vector2 GetAvoidVector(Vector2 intersectPoint)
    {
        if (type == SHAPE.CIRCLE)
        {
            // The circle result is the unnormalised offset from the centre to the point.
            return intersectPoint - (Vector2)transform.position;
        }
        else if (type == SHAPE.RECT)
        {
            Vector2 dir = intersectPoint - (Vector2)transform.position;
            // Dividing by the extents turns the box into a unit square, so the dominant axis picks
            // the face: with extents (4, 1) an offset of (2, 0.8) scales to (0.5, 0.8) and yields
            // up.
            Vector2 dirScaled = new Vector2(dir.x / collider2D.bounds.extents.x, dir.y / collider2D.bounds.extents.y); // right (1 ,0), up (0,1)
            if (dirScaled.x > 0f && dirScaled.x > Mathf.Abs(dirScaled.y))
            {
                return Vector2.right;
            }
            else if (dirScaled.x <= 0 && Mathf.Abs(dirScaled.x) > Mathf.Abs(dirScaled.y))
            {
                return -Vector2.right;
            }
            else if (dirScaled.y > 0f && dirScaled.y >= Mathf.Abs(dirScaled.x))
            {
                return Vector2.up;
            }
            else if (dirScaled.y <= 0 && Mathf.Abs(dirScaled.y) >= Mathf.Abs(dirScaled.x))
            {
                return -Vector2.up;
            }
        } 
        else if (type == SHAPE.LINE)
        {
            Vector2 leftEdge = GetLeftEdge();
            Vector2 rightEdge = GetRightEdge();
            // 2D cross product of the segment and the point offset, whose sign gives the side:
            // ends (0,0) and (1,0) with point (0.5, 2) give 2, so posNeg is true.
            float relPos = (rightEdge.x - leftEdge.x) * (intersectPoint.y - leftEdge.y) - (rightEdge.y - leftEdge.y) * (intersectPoint.x - leftEdge.x);
            bool posNeg = relPos > 0f;
            return Util.PerpindicularUnitVector(GetRightEdge() - GetLeftEdge(), posNeg);
        }

        return Vector2.zero;
    }

    public Vector3 GetReflectVector(Vector2 intersectPoint, Vector3 inDirection)
    {
        // The avoid vector serves as the surface normal; for rectangles it is a unit axis, and the
        // Vector2 becomes a Vector3 with z 0.
        Vector2 normal = GetAvoidVector(intersectPoint);
        return Vector3.Reflect(inDirection, normal);
    }

    public float GetRadius()
    {
        return radius;
    }

    public float GetRadiusSqr()
    {
        return radiusSqr;
    }

    public float GetRepelBuffer()
    {
        return repelBufferDist;
    }

    public float GetRepelRadius()
    {
        return repelRadius;
    }
    public float GetRepelRadiusSqr()
    {
        return repelRadiusSqr;
    }

    /// <summary>
    /// Transformed on every call, so moving or rotating the object moves the segment.
    /// </summary>
    private Vector2 GetLeftEdge()
    {
        return transform.TransformPoint(edgeColPoints[0]);
    }

    private Vector2 GetRightEdge()
    {
        return transform.TransformPoint(edgeColPoints[1]);
    }
}

/// <summary>
/// A rock the player can drag; its Obstacle reads isDragging.
/// </summary>
public class RockNode : DragNode
{
}
