/*
 * Moves targetTransform along each path in turn, each leg taking its matching entry in pathTimes.
 * It starts either after delayTime or when a chosen number key is pressed.
 */
using UnityEngine;
using System.Collections;

public class SplineTransform : LittleMissBehaviour
{
	public Transform targetTransform;
	public iTweenPath[] paths;
	public float delayTime;
	public float[] pathTimes;
	public iTween.EaseType easeType = iTween.EaseType.linear;
	public int numberKeyPressToPlay = -1;

	private Vector3[] pathArray;

	private IEnumerator Start()
	{
		if(numberKeyPressToPlay >= 0) { yield break; }

		yield return new WaitForSeconds(delayTime);

		StartCoroutine(Play());
	}

	private IEnumerator Play()
	{
			// pathTimes needs at least as many entries as paths. The target snaps to the first
			// node of each path, and each leg starts only after the previous leg's time has
			// elapsed.
			for(int i = 0; i < paths.Length; i++)
			{
				pathArray = paths[i].nodes.ToArray();
				targetTransform.position = pathArray[0];
				iTween.MoveTo(targetTransform.gameObject, iTween.Hash(
					"path", pathArray,
					"time", pathTimes[i],
					"easetype", easeType
				));

				yield return new WaitForSeconds(pathTimes[i]);
			}
	}

	private void Update()
	{
		if(numberKeyPressToPlay >= 0)
		{
			if( Input.GetKeyDown(numberKeyPressToPlay.ToString()) )
			{
				// Pressing the key again during playback starts a second, overlapping run.
				StartCoroutine(Play());
			}
		}
	}
}
