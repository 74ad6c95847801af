/*
 * Covers level flow: loading, the level label and music, winning, saving COMPLETED and UNLOCKED,
 * the skip offer for a level chosen again, saved progress carried into a new run, and prev/next
 * navigation through the level list. Wins are forced by setting the player's score to the level's
 * goal instead of growing a tree. Passing the same save folder to several Start calls lets a later
 * run read the earlier run's progress.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelFlowTests
{
	static void Start(string scene, string saveFolder = null) => Play.Start(scene, saveFolder);
	static string Run(params string[] commands) => Play.Run(commands);

	/// <summary>
	/// Finds the scene's position in GameState.LEVELS and reads the saved state at that index. A
	/// scene missing from LEVELS gives index -1.
	/// </summary>
	static LEVEL_STATE Saved(string scene) => GameState.Instance.saveData.levelStates[System.Array.FindIndex(GameState.LEVELS, l => l.scene == scene)];

	/// <summary>Wins the first level, then starts a new run at the level select with that progress.</summary>
	static void StartAtTheLevelSelectAfterWinningTheIntro()
	{
		// Each call gets its own random temp folder, so the saves of separate tests never mix.
		string folder = Path.Combine(Path.GetTempPath(), "level-test-" + Path.GetRandomFileName());
		Start("Intro", folder);
		GameState.Instance.player.UpdateFruitScore(LevelState.Instance.goalFruitScore);
		// The short wait lets the win be saved before the second run starts from the same folder.
		Run("wait 0.1");
		Start("LevelSelect", folder);
	}

	[Fact]
	public void ALevelLoadsAndShowsItsName()
	{
		Start("Level02");
		string state = Run("wait 0.5", "state");
		Assert.Contains("scene: Level02", state);
		// Index 2 is shown on screen as "3".
		Assert.Contains("level: index 2, chapter 0", state);
		Assert.Contains("text levelText: \"3\"", state);
		Assert.Contains("music: Chapter0Music", state);
		// The level label is gone from the state dump 3 s later.
		Assert.DoesNotContain("levelText", Run("wait 3", "state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ReachingTheGoalWins_SavesAndUnlocks_AndTheWinButtonLoadsTheNextLevel()
	{
		Start("Level01");
		Run("wait 0.5");
		// Before the win the button is not on screen, and Run answers with an error line instead
		// of throwing.
		Assert.Equal("error: no button 'winButton' on screen", Run("button winButton").Trim());
		GameState.Instance.player.UpdateFruitScore(LevelState.Instance.goalFruitScore);
		Assert.Contains("won: True", Run("wait 1.5", "state"));
		Assert.Equal(LEVEL_STATE.COMPLETED, Saved("Level01"));
		Assert.Equal(LEVEL_STATE.UNLOCKED, Saved("Level02"));
		Run("button winButton", "wait 7");
		Assert.Equal("Level02", Util.LoadedLevelName());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ALevelLeftUnfinishedAndChosenAgainInTheLevelSelectOffersTheSkip_WhichSavesSkippedAndMovesOn()
	{
		StartAtTheLevelSelectAfterWinningTheIntro();
		// At x -12.14 the first click selects the planet and the second loads its level.
		Run("wait 7", "click -12.14 0", "click -12.14 0", "wait 3");
		Assert.Equal("Level01", Util.LoadedLevelName());
		Assert.DoesNotContain("skip", Run("state"));

		Run("key Escape", "wait 1", "button menuExitButton", "wait 4", "click -12.14 0", "click -12.14 0", "wait 3");
		Assert.Equal("Level01", Util.LoadedLevelName());
		// Only a level that was left unfinished and then chosen again offers the skip.
		Assert.Contains("hints: skip", Run("state"));
		Run("button nextButton", "wait 3");
		Assert.Equal("Level02", Util.LoadedLevelName());
		Assert.Equal(LEVEL_STATE.SKIPPED, Saved("Level01"));
		Assert.Equal(LEVEL_STATE.UNLOCKED, Saved("Level02"));

		GameState.Instance.player.UpdateFruitScore(LevelState.Instance.goalFruitScore);
		// Level02 is won first, and choosing it again after the win offers no skip.
		Run("wait 1", "key Escape", "wait 1", "button menuExitButton", "wait 4", "click -11.44 0", "click -11.44 0", "wait 3");
		Assert.Equal("Level02", Util.LoadedLevelName());
		Assert.DoesNotContain("skip", Run("state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void SavedProgressComesBackInTheNextRun()
	{
		StartAtTheLevelSelectAfterWinningTheIntro();
		Assert.Contains("saved: Intro=COMPLETED Level01=UNLOCKED Level02=LOCKED", Run("state"));
	}

	[Fact]
	public void HoldingPrevAndNextCyclesTheUnlockedLevelsAndStopsAtTheEnds()
	{
		Start("Level01");
		// Every level is unlocked so that navigation is limited only by the ends of the list.
		for (int i = 0; i < GameState.LEVELS.Length; i++) GameState.Instance.saveData.levelStates[i] = LEVEL_STATE.UNLOCKED;
		GameGUI gui = GameGUI.Instance;
		gui.PrevLevelHold();
		Run("wait 3");
		// From Level01, holding prev stops at index 0 and goes no further.
		Assert.Equal(0, GameState.Instance.levelIndex);
		gui.PrevLevelCommit();
		Run("wait 0.5");
		Assert.Equal("Intro", Util.LoadedLevelName());

		// Going back from the first level keeps Intro loaded.
		GameState.Instance.PrevLevel(false);
		Run("wait 0.5");
		Assert.Equal("Intro", Util.LoadedLevelName());

		GameState.Instance.LoadLevel(GameState.LEVELS.Length - 1, true);
		Run("wait 0.5");
		GameGUI.Instance.NextLevelHold();
		Run("wait 3");
		Assert.Equal(GameState.LEVELS.Length - 1, GameState.Instance.levelIndex);
		GameState.Instance.NextLevel(false, false, false);
		Run("wait 0.5");
		// Going forward from the last entry in LEVELS loads the scene CivEnding.
		Assert.Equal("CivEnding", Util.LoadedLevelName());
	}
}
