/*
 * Tests the camera and the menus through play: the camera's opening move, two-finger pan and pinch
 * within the level's bounds, the pause menu, the photo-and-share menu, skippable cutscenes, hints
 * that end once followed, the level select's planets and the music fade. Input is sent as Play.Run
 * commands, where touch2, drag2 and release2 carry two finger positions. Results are read from
 * singletons, the state dump and files written to disk.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static string Run(params string[] commands) => Play.Run(commands);

	[Fact]
	public void TheCameraRunsItsIntro_AndTwoFingersPanAndPinchZoomWithinTheLevel()
	{
		Play.Start("Level02");
		Run("wait 0.5");
		Camera cam = Camera.main;
		// Half a second in, the camera is still high at y 3 and zoomed closer than its resting
		// size.
		Assert.Equal(3f, cam.transform.position.y, 2);
		Assert.True(cam.orthographicSize < 3);
		Assert.Single(LevelState.Instance.camController.cameraFocusPoints);
		Run("wait 5");
		// After the intro the camera rests at y -0.5 with size 3.5.
		Assert.Equal(-0.5f, cam.transform.position.y, 2);
		Assert.Equal(3.5f, cam.orthographicSize, 2);

		Run("touch2 -1 0 1 0", "drag2 -1 -1 1 -1", "release2");
		// Dragging both fingers down by 1 moves the camera up.
		Assert.True(cam.transform.position.y > 0);
		Run("touch2 -0.5 0 0.5 0", "drag2 -2 0 2 0", "release2");
		// Spreading the fingers from 1 apart to 4 apart zooms in, and the zoom stops at MIN_SIZE.
		Assert.Equal(CameraController.MIN_SIZE, cam.orthographicSize, 2);
		Assert.True(GameState.numTimesUsedManualCam > 0);
		Run("touch2 -1 0 1 0", "drag2 -1 -40 1 -40", "release2");
		float top = cam.transform.position.y;
		// A 40-unit pan is clamped so the top of the view stays at or below y 25. The camera
		// centre can be at most 25 minus the orthographic size, plus 0.01 of slack.
		Assert.True(top <= 25 - cam.orthographicSize + 0.01f);

		// The smart camera, stopped by the pan, comes back on a double tap and looks for the tree.
		Run("touch 0 -3.5", "drag 0 -2", "release", "wait 1");
		// Planting does not move the camera, because the pan turned the smart camera off.
		Assert.Equal(top, cam.transform.position.y, 2);
		Run("doubletap 0 0", "wait 3");
		Assert.True(cam.transform.position.y < top - 1);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void EscapeOpensThePauseMenu_ResumeAndATapBelowTheBarCloseIt_AndExitLeadsToTheLevelSelect()
	{
		Play.Start("Level01");
		Run("wait 1", "key Escape", "wait 1");
		Assert.True(GameGUI.Instance.isInMenu);
		// The pause menu stops game time entirely.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(GameGUI.Instance.confirmClip, GameGUI.Instance.GetComponent<AudioSource>().clip);
		Run("button menuResumeButton", "wait 1");
		Assert.False(GameGUI.Instance.isInMenu);
		Assert.Equal(1f, Time.timeScale);

		// A tap at y -2, below the menu bar, closes the menu as well.
		Run("button menuButton", "wait 1", "tap 0 -2", "wait 0.5");
		Assert.False(GameGUI.Instance.isInMenu);

		Run("key Escape", "wait 1", "button menuExitButton", "wait 4");
		Assert.Equal(GameState.LEVEL_SELECT, Util.LoadedLevelName());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheCameraMenuTakesAPictureAndSharesIt_InThePlayersLanguage()
	{
		Play.Start("Level01");
		// The share output goes to a folder the test can search afterwards.
		AndroidSocialGate.shareFolder = Path.Combine(Application.persistentDataPath, "shared");
		SystemLanguage before = Application.systemLanguage;
		// The language is switched to French and put back in the finally block, even if an
		// assertion fails.
		Application.systemLanguage = SystemLanguage.French;
		try
		{
			Run("wait 3", "button cameraButton", "wait 1");
			Assert.True(GameGUI.Instance.cameraMode);
			Run("button camMenuCameraButton", "wait 1", "button camMenuResumeButton", "wait 1");
			Assert.False(GameGUI.Instance.cameraMode);
		}
		finally
		{
			Application.systemLanguage = before;
		}
		// Single fails unless the picture produced exactly one .png file.
		string png = Directory.GetFiles(AndroidSocialGate.shareFolder, "*.png").Single();
		// The first four bytes of the file must match a fixed file header.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4));
		// The text beside the picture has the same name with a .txt extension and is written in
		// the language set above.
		Assert.Contains("Cultivez ce qui compte.", File.ReadAllText(Path.ChangeExtension(png, ".txt")));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ATouchInASkippableCutsceneShowsTheSkipPrompt_AndASecondTouchSkipsIt()
	{
		Play.Start("Level01");
		// Level01 is marked as a skippable cutscene by hand.
		LevelState.Instance.isCutscene = LevelState.Instance.isCutsceneSkippable = true;
		Run("wait 0.5", "tap 0 0", "wait 1");
		// The first tap only shows the prompt, and the level stays loaded.
		Assert.True(GameGUI.Instance.cutsceneGroup.alpha > 0);
		Assert.Equal("Level01", Util.LoadedLevelName());
		Run("tap 0 0", "wait 2");
		Assert.Equal("Level02", Util.LoadedLevelName());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheHintsStartInTheLevelsThatAskForThemAndStopAsThePlayerFollowsThem()
	{
		Play.Start("Intro");
		Run("wait 5");
		// The Intro asks to plant after 5 s, and planting ends that hint.
		Assert.Contains("plant", Run("state"));
		Run("touch 0 -3.5", "drag 0 -2", "release", "wait 4");
		Assert.DoesNotContain("hints: plant", Run("state"));

		Play.Start("Level01");
		Run("touch 0 -3.5", "drag 0 -2", "release", "wait 4.5");
		Assert.Contains("hints: prune", Run("state"));
		// A horizontal swipe at y 0.5 across the new tree ends the prune hint.
		Run("touch -1.5 0.5", "drag 1.5 0.5", "release", "wait 1");
		Assert.DoesNotContain("prune", Run("state"));

		Play.Start("Attract00");
		Run("touch 0 -3.5", "drag 0 -2", "release", "wait 5.5");
		Assert.Contains("hints: drag", Run("state"));
		// Dragging the attract node at (2, 0) ends the drag hint.
		Run("touch 2 0", "drag 1.5 0.5", "release", "wait 4");
		Assert.DoesNotContain("hints: drag", Run("state"));

		Play.Start("Level06");
		Run("wait 8");
		Assert.Contains("hints: pinch-zoom", Run("state"));
		// A small pinch outward ends the pinch-zoom hint.
		Run("touch2 -1 0 1 0", "drag2 -1.2 0 1.2 0", "release2", "wait 3");
		Assert.DoesNotContain("pinch-zoom", Run("state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheLevelSelectShowsTheSavedLevels_AClickSelectsAndASecondLoadsTheLevel()
	{
		Play.Start("Intro");
		GameState.Instance.player.UpdateFruitScore(LevelState.Instance.goalFruitScore);
		Run("wait 0.1");
		// After the forced Intro win the level select is loaded, and the 7-second wait covers its
		// opening.
		GameState.Instance.LoadLevelSelect(true);
		Run("wait 7");
		string state = Run("state");
		// Planets are numbered from 1 while button indices start at 0. Planet 1 is index 0
		// (Intro), planet 2 is index 1 and planet 3 is index 2.
		Assert.Contains("planet 1: COMPLETED", state);
		Assert.Contains("planet 2: UNLOCKED", state);
		Assert.Contains("planet 3: LOCKED", state);
		Assert.Contains("visible chapter: 0", state);
		// ToDictionary throws if two buttons share a levelIndex.
		var buttons = Object.FindObjectsOfType<ButtonChapterPlanet>().ToDictionary(b => b.levelIndex);
		Assert.Equal(1f, buttons[1].GetComponent<SpriteRenderer>().color.a, 2);
		// A locked planet is drawn faint, with alpha at most 0.25, while an open one is fully
		// opaque.
		Assert.InRange(buttons[3].GetComponent<SpriteRenderer>().color.a, 0, 0.25f);
		Assert.Equal("Chapter0Music", Music.Instance.audio.clip.name);

		Vector3 locked = buttons[2].transform.position, open = buttons[1].transform.position;
		// A click on the locked planet loads nothing.
		Run($"click {locked.x} {locked.y}", "wait 2");
		Assert.Equal(GameState.LEVEL_SELECT, Util.LoadedLevelName());
		Run($"click {open.x} {open.y}");
		// The first click on an open planet only selects it: its state line gains a colour and the
		// button grows past its default size.
		Assert.Contains("planet 2: UNLOCKED, color", Run("state").Split('\n').Single(l => l.StartsWith("planet 2:")));
		Assert.True(buttons[1].transform.localScale.x > buttons[1].defaultSize);
		Assert.Equal(GameState.LEVEL_SELECT, Util.LoadedLevelName());
		Run($"click {open.x} {open.y}", "wait 2");
		Assert.Equal("Level01", Util.LoadedLevelName());
		Assert.True(Music.Instance.audio.isPlaying);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ChoosingALevelFadesTheLevelSelectsMusicOut()
	{
		Play.Start("LevelSelect");
		// Two clicks at x -12.84 choose that planet's level.
		Run("wait 7", "click -12.84 0", "click -12.84 0");
		float start = Music.Instance.audio.volume;
		Run("wait 0.6");
		// After 0.6 s the volume has dropped by more than 0.1 but is not yet silent.
		Assert.InRange(Music.Instance.audio.volume, 0.01f, start - 0.1f);
		Assert.Empty(Host.exceptions);
	}
}
