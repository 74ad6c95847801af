/*
 * Plays a teaser as a sequence of shots. Start sets anti-aliasing and the ground height and hides
 * the title, then Play runs Play_Internal, which skips shots until the first active one and plays
 * it and every later shot through PlayShot. The second shot holds most of the teaser: it starts
 * side coroutines for the buildings, clouds, smoke, comets and camera zoom, then shows the title,
 * the bad node and the end cards before quitting. Update writes the seconds since load to
 * clockText every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Teaser : LittleMissBehaviour
{
	public GameObject[] shots;
	public ParticleSystem windEffect;

	public GameObject tree;
	public GameObject sun;
	public SpriteRenderer badNode;
	public BadIntroSound badIntroSound;

	public TimeLapse timeLapse;

	public CanvasGroup websiteGroup;
	public CanvasGroup comingSoonGroup;

	public Transform shadowPivot;
	public Transform shadowPivotFinal;
	public SpriteRenderer shadow;

	public AudioClip titleClip;

	public SplineSwipe swipeLeft;
	public SplineSwipe swipeRight;

	public SpriteRenderer titleSprite;

	// Shot 2

	public AnimationCurve zoomCurve;
	public Transform buildingLeft;
	public Transform buildingRight;
	public Transform buildingRightUpper;
	public Text clockText;
	public ParticleSystem cloudsEffect;
	public ParticleSystem smokeEffect1;
	public ParticleSystem smokeEffect2;

	public SpriteRenderer easterEggSprite;

	public GameObject comet1;
	public GameObject comet2;
	public GameObject comet3;

	void Start()
	{
		QualitySettings.antiAliasing = 4;

		LevelState.Instance.groundPosY = tree.transform.position.y;

		titleSprite.enabled = false;

		Play();
	}

	private void Update()
	{
		// The "00.00" format gives two digits on each side of the point; for example, 7.456
		// seconds shows as 07.46.
		clockText.text = Time.timeSinceLevelLoad.ToString("00.00");
	}

	[Signal]
	void Play()
	{
		StartCoroutine(Play_Internal());
	}

	private IEnumerator Play_Internal()
	{

		// Only two durations exist, so only shots 0 and 1 can be played.
		var shotTimes = new float[]{5f, 5f};

		CameraController.FadeInCamera(4);

		bool foundActiveShot = false;

		for(int i = 0; i < shots.Length; ++i)
		{
			// Leading inactive shots are skipped; once an active shot is found, every following
			// shot is played even if inactive, since PlayShot activates it.
			if(!foundActiveShot && !shots[i].activeInHierarchy) { continue; }

			foundActiveShot = true;

			yield return StartCoroutine(PlayShot(shots[i], shotTimes[i]));
		}
	}

	void TweenEmissionRate(float val)
	{
		ParticleSystem.EmissionModule emission = windEffect.emission;
		emission.rateOverTime = val;
	}

	private IEnumerator PlayShot(GameObject shot, float time)
	{
		shot.SetActive(true);

		LevelState.Instance.SetupCamController();

		if(shot == shots[0])
		{
			// The first shot only zooms to size 3.1, over one second longer than its shot time.
			LevelState.Instance.camController.ZoomCameraOverTime(3.1f, time + 1f);
		}
		else if(shot == shots[1])
		{
			audio.volume = 0.8f;

			yield return new WaitForSeconds(0.5f);

			LeanTween.moveLocalY(LevelState.Instance.camController.gameObject, -2.5f, 6f).setEase(LeanTweenType.easeInOutQuad);
			LeanTween.moveLocalY(sun.gameObject, 10, 4f).setEase(LeanTweenType.easeInOutQuad);

			yield return new WaitForSeconds(1.5f);

			tree.gameObject.SetActive(true);
			StartCoroutine(FadeWindOut());

			yield return new WaitForSeconds(1.5f);

			timeLapse.Play(18);
			StartCoroutine(ShowBuildings());

			StartCoroutine(Clouds());
			StartCoroutine(Smoke());
			StartCoroutine(Comets());

			yield return new WaitForSeconds(1.9f + 0.2f);

			sun.SetActive(false);

			StartCoroutine(Shot2ZoomCam());

			yield return new WaitForSeconds(15.25f);		

			swipeLeft.gameObject.SetActive(true);
			yield return new WaitForSeconds(1);
			swipeRight.gameObject.SetActive(true);

			yield return new WaitForSeconds(5);

			// play title sound effect
			AudioSource.PlayClipAtPoint(titleClip, Vector3.zero, 0.66f);

			titleSprite.enabled = true;
			
			yield return new WaitForSeconds(6);
			GameState.Instance.ColorTo(titleSprite.gameObject, titleSprite.color.SetAlpha(0), 3.5f);

			yield return new WaitForSeconds(1.0f);

			badNode.gameObject.SetActive(true);
			badIntroSound.gameObject.SetActive(true);

			yield return new WaitForSeconds(2.5f);

			CameraController.FadeOutCamera(6);

			yield return new WaitForSeconds(5f);

			FadeGroupIn(comingSoonGroup, 2);

			LeanTween.scale(comingSoonGroup.gameObject, Vector3.one * 1.1f, 6).setEase(LeanTweenType.easeInSine);

			yield return new WaitForSeconds(3f);

			FadeGroupOut(comingSoonGroup, 2);
			yield return new WaitForSeconds(1.5f);

			FadeGroupIn(websiteGroup, 2);

			LeanTween.scale(websiteGroup.gameObject, Vector3.one * 1.1f, 6).setEase(LeanTweenType.easeInSine);

			yield return new WaitForSeconds(4);

			FadeGroupOut(websiteGroup, 2);

			yield return new WaitForSeconds(3);
			Application.Quit();
		}

		yield return new WaitForSeconds(time);

		// The second shot stays active after its time, while any earlier shot is hidden once its
		// time passes.
		if(shot != shots[1])
		{
			shot.SetActive(false);
		}
	}

	IEnumerator EasterEgg()
	{
		yield return new WaitForSeconds(18.3f);
		easterEggSprite.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		easterEggSprite.gameObject.SetActive(false);
	}

	IEnumerator Clouds()
	{
		yield return new WaitForSeconds(3);
		cloudsEffect.Play();

		ParticleSystem.MainModule effectMain = cloudsEffect.main;

		// The original start color is read once, so both fades run between its transparent version
		// and that color.
		Color startColor = effectMain.startColor.color;

		float duration = 5;
		// Fades the clouds in over 5 seconds as x/duration rises from 0 toward 1; for example, at
		// 2.5 seconds the alpha is half the original. The second loop runs the same ratio from 1
		// down to 0 before Stop.
		for(float x = 0; x < duration; x += Time.deltaTime)
		{
			effectMain.startColor = Color.Lerp(startColor.SetAlpha(0), startColor, x / duration);
			yield return null;
		}


		duration = 5;
		for(float x = duration; x >= 0; x -= Time.deltaTime)
		{
			effectMain.startColor = Color.Lerp(startColor.SetAlpha(0), startColor, x / duration);
			yield return null;
		}

		cloudsEffect.Stop();
	}

	IEnumerator Smoke()
	{
		// The second smoke starts 10.6 seconds after this coroutine begins, and the first starts
		// 0.9 seconds later.
		yield return new WaitForSeconds(10.6f);
		smokeEffect2.Play();
		yield return new WaitForSeconds(0.9f);
		smokeEffect1.Play();
	}


	IEnumerator Comets()
	{
		// Each comet replaces the previous one: comet1 appears at 6 seconds for 2.5 seconds,
		// comet2 for 3.5 seconds and comet3 for 1 second.
		yield return new WaitForSeconds(6);

		comet1.gameObject.SetActive(true);
		yield return new WaitForSeconds(2.5f);
		comet1.gameObject.SetActive(false);
		comet2.gameObject.SetActive(true);
		yield return new WaitForSeconds(3.5f);
		comet2.gameObject.SetActive(false);
		comet3.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);
		comet3.gameObject.SetActive(false);
	}


	IEnumerator ShowBuildings()
	{
		yield return new WaitForSeconds(10);

		buildingLeft.gameObject.SetActive(true);
		buildingRight.gameObject.SetActive(true);
		buildingRightUpper.gameObject.SetActive(true);

		// The buildings rise over 12 seconds, with the upper right one rising 2 units more than
		// the others.
		iTween.MoveBy(buildingLeft.gameObject, iTween.Hash("y", 4.5f, "time", 12f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.MoveBy(buildingRight.gameObject, iTween.Hash("y", 4.5f, "time", 12f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.MoveBy(buildingRightUpper.gameObject, iTween.Hash("y", 6.5f, "time", 12f, "easetype", iTween.EaseType.easeInOutQuad));

		GameState.Instance.ColorFrom(shadow.gameObject, shadow.color.SetAlpha(0), 4);

		// The shadow pivot turns to shadowPivotFinal's angles over 8 seconds.
		LeanTween.rotate(shadowPivot.gameObject, shadowPivotFinal.eulerAngles, 8).setEase(LeanTweenType.easeInOutSine);
	}

	/// <summary>
	/// Makes two camera moves on camController. The first goes to y -3.7 while the size eases from
	/// its current value to 3.5 over 15 seconds; the second, 15.75 seconds later, goes to y 2 and
	/// size 2 over 11 seconds. Size follows zoomCurve, while position uses easeInOutQuad.
	/// </summary>
	IEnumerator Shot2ZoomCam()
	{
		Vector3 zoomTowards = new Vector3(0, -3.7f, CameraController.DEFAULT_Z);

		float zoomTime = 15;
		float moveTime = 15;
		float size = 3.5f;

		LeanTween.moveLocal(LevelState.Instance.camController.gameObject, zoomTowards, moveTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.value(LevelState.Instance.camController.gameObject, Camera.main.orthographicSize, size, zoomTime).setOnUpdate(
			(float val) =>
			{
				Camera.main.orthographicSize = val;
			}).setEase(zoomCurve);

		// The 0.75-second gap after the 15-second tweens lets them finish, so the second size
		// tween starts from the finished size.
		yield return new WaitForSeconds(15.75f);

		zoomTowards = new Vector3(0, 2, CameraController.DEFAULT_Z);

		zoomTime = 11;
		moveTime = 11;
		size = 2f;

		LeanTween.moveLocal(LevelState.Instance.camController.gameObject, zoomTowards, moveTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.value(LevelState.Instance.camController.gameObject, Camera.main.orthographicSize, size, zoomTime).setOnUpdate(
			(float val) =>
			{
				Camera.main.orthographicSize = val;
			}).setEase(zoomCurve);
	}

	/// <summary>
	/// Fades this object's audio to zero and the wind emission from 4 to 0 over 8 seconds, and
	/// stops the wind particles at 5 seconds, before those fades end.
	/// </summary>
	private IEnumerator FadeWindOut()
	{
		iTween.AudioTo(gameObject, iTween.Hash(
			"volume", 0.0f,
			"easetype", iTween.EaseType.easeInQuad,
			"time", 8f
		));
		
		// The onupdate entry calls TweenEmissionRate on this object by name.
		iTween.ValueTo(windEffect.gameObject, iTween.Hash(
			"from", 4f,
			"to", 0f,
			"time", 8f,
			"easetype", iTween.EaseType.easeInQuad,
			"onupdate", "TweenEmissionRate",
			"onupdatetarget", this.gameObject
		));

		yield return new WaitForSeconds(5);

		windEffect.Stop();
	}

	private void FadeGroupIn(CanvasGroup group, float time = 1)
	{
		StartCoroutine(FadeGroupIn_Internal(group, time));
	}

	/// <summary>
	/// Alpha is set to 0 first so the fade always starts from transparent; the coroutine ends at
	/// once and LeanTween drives the rest.
	/// </summary>
	IEnumerator FadeGroupIn_Internal(CanvasGroup group, float time = 1)
	{
		group.alpha = 0;

		LeanTween.value(group.gameObject, 0, 1, time).setOnUpdate(
			delegate(float alpha)
			{
			group.alpha = alpha;

		}).setEase(LeanTweenType.easeInOutQuad);
		
		yield break;
	}

	private void FadeGroupOut(CanvasGroup group, float time = 1)
	{
		// An already transparent group is left alone; any other group fades from 1 whatever its
		// current alpha, so a half-faded group jumps to opaque first.
		if(group.alpha == 0) { return; }

		StartCoroutine(FadeGroupOut_Internal(group, time));
	}

	IEnumerator FadeGroupOut_Internal(CanvasGroup group, float time = 1)
	{
		LeanTween.value(group.gameObject, 1, 0, time).setOnUpdate(
			delegate(float alpha)
			{
				group.alpha = alpha;
				
			}).setEase(LeanTweenType.easeInOutQuad);
		
		yield break;
	}
}
