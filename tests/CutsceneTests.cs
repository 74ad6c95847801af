/*
 * Starts named scenes with Play.Start, drives them with text commands through Play.Run, and then
 * asserts on the state the game's singletons and found objects expose. Commands such as "wait",
 * "touch", "drag", "release", "key" and "click" are passed as plain strings, and the text "state"
 * returns is searched for expected lines. Most tests end by asserting that Host.exceptions is
 * empty, so an error raised while the scene runs fails the test even when every other assertion
 * held.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CutsceneTests
{
	/// <summary>
	/// Forwards the commands unchanged and returns Play.Run's text, which only the tests that send
	/// "state" inspect.
	/// </summary>
	static string Run(params string[] commands) => Play.Run(commands);

	[Fact]
	public void TheLastLevelPlaysItsTimeLapse_GrowsTheTreeToTheTop_SavesTheGameFinished_AndRollsTheCredits()
	{
		Play.Start("CivEnding");
		Run("wait 5");
		TimeLapse timeLapse = Object.FindObjectOfType<TimeLapse>();
		Assert.True(timeLapse.isPlaying);
		Run("wait 45");
		Assert.True(LevelState.Instance.postCivTouchedFirstStar);
		Assert.True(GameState.Instance.GetCachedTotalTreeBounds().max.y >= 15);
		Assert.True(GameState.Instance.HasFinishedGame());
		Assert.Equal(LEVEL_STATE.COMPLETED, GameState.Instance.saveData.levelStates[GameState.LEVELS.Length - 1]);
		Assert.True(Object.FindObjectOfType<EndCredits>().rolling);
		Assert.Equal(Music.Instance.endingMusicClip, Music.Instance.audio.clip);
		Run("wait 25");
		Assert.Equal(GameState.LEVEL_SELECT, Util.LoadedLevelName());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheTeaserRunsItsShotsToTheQuit()
	{
		Play.Start("Teaser");
		Run("wait 30");
		Assert.False(Host.quitRequested);
		Assert.Equal(2, Object.FindObjectOfType<TimeLapse>().frame);
		Run("wait 16");
		Assert.True(Object.FindObjectOfType<BadIntroSound>().GetComponent<AudioSource>().isPlaying);
		Run("wait 24");
		Assert.True(Host.quitRequested);
		Assert.Contains(Object.FindObjectOfType<Teaser>().titleClip, AudioSource.clipsAtPoint);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheTeaserPlaysItsSwipesWhenItSwitchesThemOn()
	{
		Play.Start("Teaser");
		Run("wait 25");
		Transform swipe = GameState.Instance.player.swipes[0].transform;
		Vector3 end = Object.FindObjectOfType<Teaser>().swipeRight.path.nodes[^1];
		// With a precision of 2, this requires the x values to differ after rounding to two
		// decimals, so the swipe must still be short of the path's last node at 25 s and reach it
		// by 28 s.
		Assert.NotEqual(end.x, swipe.position.x, 2);
		Run("wait 3");
		Assert.Equal(end.x, swipe.position.x, 2);
		Assert.Equal(end.y, swipe.position.y, 2);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheTrailersMoveTheCameraToTheirEnds_AndTheCaptureRigHidesTheGoalMarkers()
	{
		Play.Start("Trailer");
		// The rig is a direct child found by exact name and starts inactive, so it is switched on
		// by hand before any time passes, ahead of the check that every star sprite ends with
		// alpha 0.
		Object.FindObjectOfType<Trailer>().transform.Find("ScreenCaptureRig").gameObject.SetActive(true);
		Run("wait 25");
		Assert.All(LevelState.Instance.starsScore.GetComponentsInChildren<SpriteRenderer>(), s => Assert.Equal(0f, s.color.a));
		Assert.Equal(6.17f, Camera.main.transform.position.y, 2);
		Assert.Equal(0.3f, Camera.main.orthographicSize, 2);

		Play.Start("Trailer_TimeLapse");
		Run("wait 33");
		Assert.Contains("screen secondScreenGroup (alpha 1.00)", Run("state"));

		Play.Start("Trailer_TimeLapseIntro");
		Run("wait 21");
		Assert.Equal(2f, Camera.main.transform.position.y, 2);
		Assert.Equal(3f, Camera.main.orthographicSize, 2);
		Assert.Equal(2, Object.FindObjectOfType<TimeLapse>().frame);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheDemoShowsItsOutroAfterATreeIsPlantedAndRestarts()
	{
		Play.Start("Cutscene20_Demo");
		// DEMO_MODE is static and this scene sets it, so the finally block clears it even if an
		// assertion fails; otherwise later tests in the process would start in demo mode.
		try
		{
			Assert.True(GameState.DEMO_MODE);
			Run("wait 7", "touch 0 -3.5", "drag 0 -2", "release", "wait 16");
			Assert.Contains("screen outroSplashGroup", Run("state"));
			Run("wait 25");
			Assert.Equal("Intro", Util.LoadedLevelName());
		}
		finally
		{
			GameState.DEMO_MODE = false;
		}
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ThePromoPansOnKeyFive_AndTheSplinesFollowTheirPaths()
	{
		Play.Start("PromoGIF");
		Run("wait 3");
		Assert.Equal(0f, Camera.main.transform.position.x, 2);
		Run("key 5", "wait 12");
		Assert.Equal(-42f, Camera.main.transform.position.x, 2);

		Play.Start("Splines");
		Transform comet = GameObject.Find("Comet").transform;
		PlayerSwipe swipe = GameState.Instance.player.swipes[0];
		Run("wait 2.5");
		Assert.True(comet.position.y > 0.5f);
		Run("wait 3");
		Assert.InRange(Vector3.Distance(new Vector3(2, 1, 0), comet.position), 0, 0.01f);
		Run("key 1", "wait 0.1");
		Assert.False(swipe.IsFree());
		Run("wait 0.5");
		Assert.True(swipe.IsFree());
		Assert.InRange(Vector2.Distance(new Vector2(1, 1), swipe.transform.position), 0, 0.01f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheScreenshotMovieWritesNumberedFramesWhileToggledAndQuits()
	{
		// A fresh random folder under the temp path becomes both the working directory and the
		// parent of Application.dataPath, so the output folder starts out absent and nothing is
		// written beside the test binaries.
		string folder = Path.Combine(Path.GetTempPath(), "movie-test-" + Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(folder);
		try
		{
			Play.Start("ScreenshotMovie");
			Application.dataPath = Path.Combine(folder, "Assets");
			Run("wait 0.5");
			Assert.False(Directory.Exists(Path.Combine(folder, "ScreenshotMovieOutput")));
			Run("key space", "wait 2");
			Assert.True(Host.quitRequested);
			string[] frames = Directory.GetFiles(Path.Combine(folder, "ScreenshotMovieOutput"), "shot *.png");
			Assert.Equal(30, frames.Length);
			Assert.Equal(30, Time.captureFramerate);
		}
		finally
		{
			// Both the working directory and dataPath are process-wide, so both are put back even
			// when an assertion throws.
			Directory.SetCurrentDirectory(cwd);
			Application.dataPath = Path.Combine(cwd, "Assets");
		}
	}

	[Fact]
	public void PruningTheLevelsTreeThrowsTheLeverWhoseSignalTurnsTheFocusPointOn()
	{
		Play.Start("Level02");
		CameraFocusPoint focus = Object.FindObjectOfType<CameraFocusPoint>();
		Assert.False(focus.isActive);
		Run("wait 6", "touch 0 -3.5", "drag 0 -2", "release", "wait 3", "touch -1.5 0.5", "drag 1.5 0.5", "release", "wait 1");
		Assert.True(focus.isActive);
		Assert.Contains("switch Lever: handle at -15 degrees", Run("state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheSmallScripts_RotateScaleShadowLinkDropAndCurve()
	{
		Play.Start("CivEnding");
		GameObject credits = Object.FindObjectOfType<PostCiv>().endCredits.gameObject;
		credits.SetActive(true);
		Run("wait 0.1");
		// Single fails unless exactly one child text has this name; "(Clone)" is the suffix
		// Instantiate adds, so the match is the copied shadow text, not the original.
		GUIText shadow = credits.GetComponentsInChildren<GUIText>().Single(t => t.name == "CreditsText(Clone)");
		Assert.Equal("Thanks for playing", shadow.text);
		Assert.Equal(new Vector2(3, -3), shadow.pixelOffset);
		Run("click 0 -5");
		Assert.Equal("https://example.org/", Application.openedURLs.Last());

		Play.Start("LevelSelect");
		Transform planet = ChapterPlanet.Instance.chapters[0];
		Run("wait 15");
		// DeltaAngle folds the reported z into the range -180 to 180 before comparing, so any
		// equivalent angle passes, with a precision of 0 decimals.
		Assert.Equal(90f, Mathf.DeltaAngle(0, planet.eulerAngles.z), 0);

		Play.Start("Level03");
		Transform rock = GameObject.Find("Rock").transform;
		Transform noise = LevelState.Instance.noise.transform;
		Assert.True(rock.position.y > 2);
		Run("wait 8", "touch2 -1 0 1 0", "drag2 -2 0 2 0", "release2");
		Assert.Equal(-0.5f, rock.position.y, 2);
		Assert.Equal(CameraController.MIN_SIZE / CameraController.GetDefaultSize(), noise.localScale.x, 2);

		ParticleSystem effect = Assets.treeParms[0].pruneEffectPrefab.Spawn(Vector3.zero, Quaternion.identity);
		// The effect must still be active 1.9 s after Spawn and inactive by 2.1 s, which pins its
		// switch-off time between the two.
		Run("wait 1.9");
		Assert.True(effect.gameObject.activeSelf);
		Run("wait 0.2");
		Assert.False(effect.gameObject.activeSelf);

		Play.Start("Meta01");
		Run("wait 0.5", "touch 0 -2.2", "drag 0 -0.6", "release", "wait 3");
		// Only a branch with depth above 0 is taken, so the root's CurvedTreeBranch is skipped and
		// the check applies to a grown branch.
		CurvedTreeBranch curve = Object.FindObjectsOfType<CurvedTreeBranch>().First(c => c.thisBranch.depth > 0);
		Vector3[] vertices = curve.GetComponent<MeshFilter>().sharedMesh.vertices;
		Assert.True(vertices.Length > 4);
		Assert.Empty(Host.exceptions);
	}
}
