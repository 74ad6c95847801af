/*
 * Replays a swipe along an iTweenPath using the player's first swipe object, either after
 * delayTime at start or each time a chosen number key is pressed. Awake gives each instance a
 * unique path name from a static counter and copies the nodes once, so Play only reads pathArray.
 */
using UnityEngine;
using System.Collections;

public class SplineSwipe : LittleMissBehaviour
{
	public iTweenPath path;
	public float swipeTime = 0.2f;
	public float delayTime;

	public int numberKeyPressToPlay = -1;

	private Vector3[] pathArray;

	private static int numSplineSwipes = 0;
	private int id;

	private void Awake()
	{
		// The counter is shared by all instances, so the first Awake gets id 0, the next id 1, and
		// so on.
		id = numSplineSwipes;

		path.pathName = "SplineSwipePath" + id;
		++numSplineSwipes;

		pathArray = path.nodes.ToArray();

		// All nodes get the player swipe's z so the swipe is drawn at that depth.
		for(int i = 0; i < path.nodeCount; ++i)
		{
			pathArray[i].z = Player.PLAYER_SWIPE_Z;
		}
	}

	private IEnumerator Start()
	{
		// A key-triggered swipe skips the timed start, and Update plays it instead.
		if(numberKeyPressToPlay >= 0) { yield break; }

		yield return new WaitForSeconds(delayTime);

		StartCoroutine(Play());
	}

	private IEnumerator Play()
	{
		var swipe = GameState.Instance.player.swipes[0];

		swipe.transform.position = pathArray[0];
		swipe.Reserve(0, pathArray[0]);

		iTween.MoveTo(swipe.gameObject, iTween.Hash(
			"path", pathArray,
			"time", swipeTime,
			"easetype", iTween.EaseType.linear
		));

		// The extra 0.05 seconds lets the move, which lasts swipeTime, finish before the swipe is
		// released.
		yield return new WaitForSeconds(swipeTime + 0.05f);

		swipe.Release();
	}

	private void Update()
	{
		if(numberKeyPressToPlay >= 0)
		{
			if( Input.GetKeyDown(numberKeyPressToPlay.ToString()) )
			{
				StartCoroutine(Play());
			}
		}
	}
}
