/*
 * Draws an expanding ping marker that tells tree branches inside its circle collider to ping, then
 * fades itself out and calls Recycle. Awake records the default scale, radius, sprite scale and
 * colours, and OnEnable puts them all back and clears the pinged-branch list, so each enabling
 * starts from the same state. Ping scales the marker to the camera and, only in a meta level, runs
 * the timed ring animation that ends in Recycle. While the radius sprite is being rendered, Update
 * scans every tree's branches and pings each one inside the collider at most once per enabling.
 * Retire stops the ping animation and runs a shorter fade that also ends in Recycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AttractPing : LittleMissBehaviour {

    private const float PING_IN_TIME = 0.1f;
    private const float PING_STAY_TIME = 0.5f;
    private const float PING_OUT_TIME = 0.2f;
    private const int BRANCH_LIST_COUNT = 100;

    private const float MIN_SIZE = 0.1f;   
    private const float MAX_SIZE = 3f; 
    
	public SpriteRenderer circle;
	public SpriteRenderer innerRing;
	public SpriteRenderer outerRing;
	public SpriteRenderer radiusSprite;
	
	private float defaultRadius;
    private float defaultRadiusSpriteScale;

    private CircleCollider2D circleCol;
    private float radius;
    
    private Color defaultCircleColor;
    private Color defaultInnerRingColor;
    private Color defaultOuterRingColor;
    private Color defaultRadiusSpriteColor;

    private List<TreeBranch> branchList;

    private float camSizeRatio;
    
    private Vector3 defaultLocalScale;
    
    private AudioClip defaultClip;

    /// <summary>
    /// Needs the collider to be a CircleCollider2D: otherwise the cast gives null and reading its
    /// radius throws.
    /// </summary>
    void Awake () {
        defaultLocalScale = transform.localScale;
        
        circleCol = collider2D as CircleCollider2D;
        radius = circleCol.radius;
		defaultRadius = radius;
        defaultRadiusSpriteScale = radiusSprite.transform.localScale.x;
		
        defaultCircleColor = circle.color;
        defaultInnerRingColor = innerRing.color;
        defaultOuterRingColor = outerRing.color;
        defaultRadiusSpriteColor = radiusSprite.color;
        
        // Holds branches already pinged, so each is pinged only once a ping; OnEnable empties it
        // for the next. 100 is only the starting capacity.
        branchList = new List<TreeBranch>(BRANCH_LIST_COUNT);
    }
 
    /// <summary>
    /// Undoes what Ping_Internal and Retire_Internal change (collider off, rings hidden, alpha
    /// tweened to zero), so a reused instance looks and acts as it did after Awake.
    /// </summary>
    void OnEnable () {
        collider2D.enabled = true;
        
        circle.enabled = radiusSprite.enabled = outerRing.enabled = innerRing.enabled = true;
        
		radius = defaultRadius;
        circleCol.radius = defaultRadius;
        radiusSprite.transform.localScale = Vector3.one*defaultRadiusSpriteScale;
		
        circle.color = defaultCircleColor;
        innerRing.color = defaultInnerRingColor;
        outerRing.color = defaultOuterRingColor;
        radiusSprite.color = defaultRadiusSpriteColor;
        branchList.Clear();
   }
    
    /// <summary>
    /// The camera ratio is clamped to 0.1–3. For example, a y ratio of 5 becomes 3, so the scale is
    /// three times the default, and 0.05 becomes 0.1.
    /// </summary>
    private void SetSize() {    
        camSizeRatio = Mathf.Clamp(CameraController.GetSizeRatio().y,MIN_SIZE,MAX_SIZE);     
        
        transform.localScale = defaultLocalScale*camSizeRatio;
    }
    
    /// <summary>
    /// The scale is set every time, but outside a meta level no animation runs, so nothing here
    /// calls Recycle.
    /// </summary>
    public void Ping() {
        SetSize();
        if(LevelState.Instance.isMeta) {
            StartCoroutine(Ping_Internal());
        }
    }

    /// <summary>
    /// Timeline: both rings hide; the inner ring shows at 0.1 s and the outer at 0.2 s; they hold
    /// until 0.7 s; then the outer ring, inner ring and circle fade in 0.2 s steps, and Recycle
    /// runs at about 1.3 s.
    /// </summary>
    private IEnumerator Ping_Internal() {
        innerRing.enabled = false;
        outerRing.enabled = false;
        yield return new WaitForSeconds(PING_IN_TIME);
        innerRing.enabled = true;

        yield return new WaitForSeconds(PING_IN_TIME);
        outerRing.enabled = true;       
        yield return new WaitForSeconds(PING_STAY_TIME);

        // The radius sprite's one-second fade starts with the outer ring's but is slower.
        LeanTween.alpha(radiusSprite.gameObject, 0f, 1f);
        LeanTween.alpha(outerRing.gameObject, 0f, PING_OUT_TIME);         
        yield return new WaitForSeconds(PING_OUT_TIME);

        // The collider is turned off midway through the fade, and OnEnable turns it back on.
        collider2D.enabled = false;
        LeanTween.alpha(innerRing.gameObject, 0f, PING_OUT_TIME);         
        yield return new WaitForSeconds(PING_OUT_TIME);

        LeanTween.alpha(circle.gameObject, 0f, PING_OUT_TIME);
        yield return new WaitForSeconds(PING_OUT_TIME);

        this.Recycle();
    }
 
    /// <summary>
    /// Does nothing unless the radius sprite is being rendered by some camera. The cheap per-branch
    /// tests come before the collider test.
    /// </summary>
    void Update() {
        if(!radiusSprite.isVisible) {
            return;
        }

        foreach(Tree tree in GameState.Instance.trees) {
            foreach(TreeBranch b in tree.GetTreeBranches()) {
                if(b == null) {
                    continue;
                }
                
                if(!b.IsRoundRobinTurn()) {
                    continue;
                }

                if(!b.CanPing()) {
                    continue;
                }
 
                // A linear search of the branches pinged so far in this enabling.
                if(branchList.Contains(b)) {
                    continue;
                }
                
                if(PruneUtil.IsInside(collider2D, b)) {
                    // The branch is added before it is pinged, so the same branch is skipped on
                    // later frames.
                    branchList.Add(b);
                    b.Ping(transform.position);
                }
            }
        }
    }
    
    /// <summary>
    /// Stopping the coroutines ends any running Ping_Internal, so only the retire sequence goes on
    /// to call Recycle.
    /// </summary>
    public void Retire() {
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
        StartCoroutine(Retire_Internal());
    }
    
    /// <summary>
    /// Each step takes 0.1 s, so Recycle runs after about 0.3 s. The radius sprite is not faded
    /// here.
    /// </summary>
    private IEnumerator Retire_Internal() {
        float retireTime = 0.1f;
        
        collider2D.enabled = false;
        
        LeanTween.alpha(outerRing.gameObject, 0f, retireTime);         
        yield return new WaitForSeconds(retireTime);

        LeanTween.alpha(innerRing.gameObject, 0f, retireTime);         
        yield return new WaitForSeconds(retireTime);

        LeanTween.alpha(circle.gameObject, 0f, retireTime);
        yield return new WaitForSeconds(retireTime);

        this.Recycle();
    }   
}
