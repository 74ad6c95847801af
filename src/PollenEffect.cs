/*
 * A pooled pollen sprite tied to one branch and zone. Setup parents it under the branch container,
 * hides it and gives it a random alpha, then a coroutine waits and grows it in. Release flies it
 * along a curved path while tinting it to releaseColor, then shrinks, fades and recycles it;
 * RecycleMe stops pending coroutines first, so none of them act after the instance returns to the
 * pool.
 */
using UnityEngine;
using System.Collections;

public class PollenEffect : LittleMissBehaviour
{
	public Color releaseColor;

    private TreeBranch myBranch;
    [HideInInspector] public Zone myZone;
    private Color defaultColor;

    void Awake()
    {
        // Read once, before a release tints the pooled effect.
        defaultColor = spriteRenderer.color;
    }
    
	public void Setup( TreeBranch branch, Zone zone )
	{
		myBranch = branch;
		transform.parent = myBranch.containerTransform;
		myZone = zone;

        spriteRenderer.enabled = false;

        // Give the pollen effect some random alpha to make sure the fills are seamless
        spriteRenderer.color = Util.SetAlpha(defaultColor, Random.Range(0.66f, 1.0f) );

		StartCoroutine(Setup_Internal());
	}

	private IEnumerator Setup_Internal()
	{
		// Later pollen waits longer: with pollenCount 10 the delay is 0.5 to 0.75 seconds.
		yield return new WaitForSeconds(myBranch.tree.pollenCount * 0.05f + Random.Range(0.0f,0.25f));
		spriteRenderer.enabled = true;
		// Starts at zero scale and tweens over 0.4 seconds to between 0.01 and 0.02 of unit scale.
		transform.localScale = Vector3.zero;
        float scaleDesired = Random.Range(0.01f, 0.02f);
		Vector3 scale = scaleDesired * Vector3.one;
		LeanTween.scale(this.gameObject, scale, 0.4f).setEase(LeanTweenType.easeInOutSine);
	}

    public void Release( Vector3 targetPos, float time )
    {
        Vector2 fullSwipe = targetPos - transform.position;
        float swipeLength = fullSwipe.magnitude;

        Vector2 swipePerp = Util.PerpindicularUnitVector(fullSwipe);

        // Control points lie 25–40% and 60–75% along the line, each pushed sideways by 10–25% of
        // its length in a random direction; a 4-unit flight bends 0.4 to 1.0 units.
        Vector3 point1 = transform.position + (Vector3)(Random.Range(0.25f, 0.4f) * fullSwipe);
        point1 += (Vector3)(swipeLength * Util.RandomSign() * Random.Range(0.1f, 0.25f) * swipePerp);
        Vector3 point2 = transform.position + (Vector3)(Random.Range(0.6f, 0.75f) * fullSwipe);
        point2 += (Vector3)(swipeLength * Util.RandomSign() * Random.Range(0.1f,0.25f) * swipePerp);

        LTBezierPath path = new LTBezierPath(new Vector3[4] { transform.position, point1, point2, targetPos });
        LeanTween.move(this.gameObject, path.pts, time).setEase(LeanTweenType.easeInOutSine);

        // The tint keeps the current alpha and finishes halfway through the flight.
        GameState.Instance.ColorTo(this.gameObject, Util.SetAlpha(releaseColor ,spriteRenderer.color.a),time / 2.0f);

        StartCoroutine(RecycleMeDelay(time));
    }

    public void RecycleMe()
    {
        StopAllCoroutines();
        this.Recycle();
    }

    private IEnumerator RecycleMeDelay(float time)
    {
        yield return new WaitForSeconds(time);

        // After the flight time, 0.4 seconds of shrinking and fading run before the instance is
        // recycled.
        LeanTween.scale(this.gameObject, Vector3.zero, 0.4f).setEase(LeanTweenType.easeInOutSine);
        GameState.Instance.ColorTo(this.gameObject, Util.SetAlpha(releaseColor, 0), 0.4f);
        yield return new WaitForSeconds(0.4f);

        RecycleMe();
    }
}
