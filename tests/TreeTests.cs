/*
 * Grows real trees in levels to test planting, pruning, flower and score rules, the branch cap,
 * depth and angle limits, shadow, secret stars and identical growth across runs. Plant starts a
 * level and plants with a touch at y -3.5 dragged to -2. Branches reads the tree's branch
 * dictionary. Most tests end by requiring that Host.exceptions caught nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TreeTests
{
	static string Run(params string[] commands) => Play.Run(commands);

	/// <summary>Starts the level and plants a tree in its zone: a touch in the soil dragged up past the surface.</summary>
	static Tree Plant(string level = "Level01", float growSeconds = 3)
	{
		Play.Start(level);
		Run("wait 0.5", "touch 0 -3.5", "drag 0 -2", "release", "wait " + growSeconds);
		// Single also checks that exactly one tree exists.
		return GameState.Instance.trees.Single();
	}

	static IEnumerable<TreeBranch> Branches(Tree tree) => tree.branches.Values;

	[Fact]
	public void PlantingGrowsATreeWithBranchesDeeperThanItsTrunk()
	{
		Tree tree = Plant();
		Assert.True(tree.IsPlanted());
		Assert.True(tree.currMaxDepth >= 2);
		Assert.Contains(Branches(tree), b => b.depth > tree.trunkBranch.depth);
		// The zone's one seed is used up by the planting.
		Assert.Equal(0, LevelState.Instance.zones[0].seeds);
		// The state dump shows the tree at the zone's planting spot, (0, -3, 0).
		Assert.Contains("tree 0: at (0.00, -3.00, 0.00), planted True, growing True", Run("state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ASwipeAcrossABranchPrunesItWithItsChildrenAndLeavesAStump()
	{
		Tree tree = Plant();
		TreeBranch branch = tree.trunkBranch.directChildren.First(b => b.directChildren.Count > 0);
		// The children are copied before the cut, because the swipe changes the branch's own child
		// list.
		var cutOff = new List<TreeBranch>(branch.directChildren);
		// Crossing the branch's up vector with forward gives a perpendicular in the 2D plane.
		// Going 0.6 to each side makes a 1.2-long swipe straight across the branch's middle.
		Vector3 mid = branch.GetMidPos(false), across = Vector3.Cross(branch.transform.up, Vector3.forward) * 0.6f;
		Run($"touch {mid.x - across.x} {mid.y - across.y}", $"drag {mid.x + across.x} {mid.y + across.y}", "release", "wait 0.1");

		Assert.True(branch.IsStump());
		// The stump ends at about the cut point.
		Assert.True(branch.GetEndPos().y < mid.y + 0.1f);
		Assert.All(cutOff, c => Assert.True(c.prunedOff));
		Assert.DoesNotContain(Branches(tree), b => cutOff.Contains(b));
		Assert.True(GameState.firstTimePruned);
		Run("wait 2");
		// Two seconds after the cut, the pruned children have been recycled.
		Assert.All(cutOff, c => Assert.True(c.recycled));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheWinningScoreHoldsForASecondAfterTheWin()
	{
		Plant("Level01", 0);
		while (!LevelState.Instance.HasWonLevel()) Run("wait 0.1");
		Player player = GameState.Instance.player;
		int score = player.fruitScore;
		player.UpdateFruitScore(-1);
		// For a second after the win, score losses are ignored.
		Assert.Equal(score, player.fruitScore);
		Run("wait 1.1");
		score = player.fruitScore;
		player.UpdateFruitScore(-1);
		// After 1.1 s the same loss lowers the score by one.
		Assert.Equal(score - 1, player.fruitScore);
	}

	[Fact]
	public void FlowersRaiseTheScoreToTheGoal_WinTheLevel_AndBlowToTheStars()
	{
		Tree tree = Plant("Level01", 15);
		Assert.True(LevelState.Instance.HasWonLevel());
		Assert.True(GameState.Instance.player.fruitScore >= LevelState.Instance.goalFruitScore);
		// Every flower in the game belongs to this one tree.
		Assert.Equal(tree.currentFruitTotal, GameState.Instance.fruit.Count);
		Run("button winButton", "wait 3");
		Assert.True(LevelState.Instance.starsScore.GetComponentsInChildren<Star>().Sum(s => s.petalsFed) > 0);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AReleaseBeforeBreakingThroughLeavesNoTreeAndTheSeedInTheZone()
	{
		Play.Start("Level01");
		// The drag ends at y -3.3, well short of the -2 used to plant, so the seed never breaks
		// the surface.
		Run("wait 0.5", "touch 0 -3.8", "drag 0.5 -3.3", "release", "wait 1");
		Assert.Empty(GameState.Instance.trees);
		Assert.Equal(1, LevelState.Instance.zones[0].seeds);
		Assert.False(GameState.Instance.player.plantedTree);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void PlantingWithNoSeedLeftDecaysTheOlderTreeWhichGivesItsSeedBack()
	{
		Tree first = Plant("Level01", 2);
		// The second planting at x 1 finds no seed, so the first tree decays. Its seed comes back
		// and is spent on the new tree.
		Run("touch 1 -3.5", "drag 1 -2", "release", "wait 4");
		Tree second = GameState.Instance.trees.Single();
		Assert.NotSame(first, second);
		Assert.True(second.IsPlanted());
		Assert.Empty(first.branches);
		Assert.Equal(0, LevelState.Instance.zones[0].seeds);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void SplitAnglesStayWithinTheirLimits()
	{
		Play.Start("Level01");
		BranchParms parms = Assets.treeParms[0].branchParms;
		// Setting heliotropism to 0 on the shared parameters before planting leaves the split
		// angles to the angle limits alone.
		parms.heliotropism = 0;
		Run("wait 0.5", "touch 0 -3.5", "drag 0 -2", "release", "wait 4");
		foreach (TreeBranch b in GameState.Instance.trees.Single().branches.Values.Where(b => b.directChildren.Count > 0))
		{
			// DeltaAngle gives each child's signed turn from its parent, in the range -180 to 180.
			List<float> angles = b.directChildren.Select(c => Mathf.DeltaAngle(b.transform.eulerAngles.z, c.transform.eulerAngles.z)).ToList();
			Assert.All(angles, a => Assert.InRange(Mathf.Abs(a), 0, parms.maxAngleRelativeToParent + 0.01f));
			for (int i = 0; i < angles.Count; i++)
				for (int j = i + 1; j < angles.Count; j++)
					Assert.True(Mathf.Abs(angles[i] - angles[j]) >= parms.minAngleRelativeToSister - 0.01f);
		}
	}

	[Fact]
	public void OnlyMiniBranchesGoPastTheMaxDepth_NoneSplits_AndFlowersGrowFromTheirFirstDepthOn()
	{
		Tree tree = Plant("Level02", 20);
		FruitParms fruit = tree.parms.fruitParms;
		Assert.True(tree.branches.Count <= tree.maxBranches);
		List<TreeBranch> minis = Branches(tree).Where(b => b.IsOnMinibranch()).ToList();
		Assert.NotEmpty(minis);
		Assert.All(minis, b => Assert.Empty(b.directChildren));
		Assert.All(minis, b => Assert.True(b.depth > tree.GetBranchParms().miniBranchMinDepth));
		// Only minibranches may be deeper than maxDepth.
		Assert.Contains(minis, b => b.depth > tree.maxDepth);
		Assert.All(Branches(tree).Where(b => !b.IsOnMinibranch()), b => Assert.InRange(b.depth, 0, tree.maxDepth));
		List<TreeBranch> flowering = Branches(tree).Where(b => b.myFruit.Count > 0).ToList();
		Assert.All(flowering, b => Assert.True(b.depth >= fruit.minFruitDepth));
		// Flowers on branches deeper than maxFruitDepth show that maxFruitDepth does not cap where
		// flowers appear.
		Assert.Contains(flowering, b => b.depth > fruit.maxFruitDepth);
	}

	[Fact]
	public void FlowersOfCutBranchesGoBackToTheirPool_SoAReplantedTreeWinsAndBlowsWithoutFault()
	{
		Tree tree = Plant("Level01", 8);
		Assert.NotEqual(0, tree.currentFruitTotal);
		// A swipe across the whole width at y -1.2 cuts the tree low down.
		Run("touch -4 -1.2", "drag 4 -1.2", "release", "wait 3");
		Assert.All(GameState.Instance.fruit, f => Assert.True(f.gameObject.activeInHierarchy));
		Run("touch 1 -3.5", "drag 1 -2", "release", "wait 15");
		Assert.True(LevelState.Instance.HasWonLevel());
		Assert.All(GameState.Instance.fruit, f => Assert.True(f.gameObject.activeInHierarchy));
		Run("button winButton", "wait 10");
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ATipHeldByTheBranchCapSplitsOnceAPingMakesRoom_AndTheTreeIsNotLostMeanwhile()
	{
		Play.Start("Meta01");
		Run("wait 0.5", "touch 0 -2.2", "drag 0 -0.6", "release", "wait 5");
		Tree tree = GameState.Instance.trees[0];
		// After 5 s the tree has reached its branch cap, yet it is neither lost nor has it lost
		// the level.
		Assert.Equal(tree.maxBranches, tree.branches.Count);
		Assert.False(tree.IsTreeLost());
		Assert.False(LevelState.Instance.lostLevel);
		Run("tap 0 1", "wait 1");
		// A ping adds 5, so the cap of 100 becomes 105, and the waiting tip fills the new room
		// within a second.
		Assert.Equal(105, tree.maxBranches);
		Assert.Equal(105, tree.branches.Count);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void FlowersCutByAPruneGoToTheReserve_WhichFlowersAgainOnTheRemainingTips()
	{
		Tree tree = Plant("Level03", 4.5f);
		// Picks a flowering end tip that is not on a minibranch, so its flower can go to the
		// reserve.
		TreeBranch cut = Branches(tree).First(b => b.myFruit.Count > 0 && b.directChildren.Count == 0 && !b.IsOnMinibranch());
		Vector3 mid = cut.GetMidPos(false), across = Vector3.Cross(cut.transform.up, Vector3.forward) * 0.1f;
		Assert.DoesNotContain(GameState.Instance.fruit, f => f.IsReserve());
		Run($"touch {mid.x - across.x} {mid.y - across.y}", $"drag {mid.x + across.x} {mid.y + across.y}", "release", "wait 3");
		// The reserve has already been spent, which means the cut flower grew again on another
		// tip.
		Assert.False(tree.FruitInReserve());
		Assert.Contains(GameState.Instance.fruit, f => f.IsReserve());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AFlowerCutWithAMiniBranchPastTheMaxDepthDoesNotGoToTheReserve()
	{
		Play.Start("Level03");
		// An unreachable goal keeps the level from being won while the tree grows for 10 s.
		LevelState.Instance.goalFruitScore = 999;
		Run("wait 0.5", "touch 0 -3.5", "drag 0 -2", "release", "wait 10");
		Tree tree = GameState.Instance.trees.Single();
		TreeBranch cut = Branches(tree).First(b => b.IsOnMinibranch() && b.depth > tree.maxDepth && b.myFruit.Count > 0 && !b.myFruit[0].IsBonus());
		// The swipe is only 0.06 long and sits halfway between the branch's middle and its end, to
		// cut that short branch alone.
		Vector3 mid = Vector3.Lerp(cut.GetMidPos(false), cut.GetEndPos(), 0.5f), across = Vector3.Cross(cut.transform.up, Vector3.forward) * 0.03f;
		Run($"touch {mid.x - across.x} {mid.y - across.y}", $"drag {mid.x + across.x} {mid.y + across.y}", "release", "wait 3");
		Assert.True(cut.IsStump());
		Assert.DoesNotContain(GameState.Instance.fruit, f => f.IsReserve());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ATipWithABranchOfItsTreeAboveCollectsAsInShadow()
	{
		Tree tree = Plant("Level01", 0);
		// A minimum flower depth of 99 keeps flowers out of the energy count.
		tree.parms.fruitParms.minFruitDepth = 99;
		// Returns the energy the tree gains over exactly one frame.
		float EnergyOfAFrame()
		{
			float before = tree.GetEnergy();
			Host.RunFrames(1);
			return tree.GetEnergy() - before;
		}
		// Measured just after planting, while the trunk is the only tip.
		float trunkOnly = EnergyOfAFrame();
		Run("wait 20");
		Assert.False(tree.currentlyGrowing);
		int tips = Branches(tree).Count(b => b.directChildren.Count == 0 && !b.IsStump());
		// Each tip collects less than the lone trunk did. With 10 tips the frame must yield
		// between 6 and 9.5 times the trunk-only amount.
		Assert.InRange(EnergyOfAFrame(), tips * trunkOnly * 0.6f, tips * trunkOnly * 0.95f);
	}

	[Fact]
	public void ATipReachingTheHiddenSecretStarGrowsASecretFlower_ForASecretWinThatTheLevelSelectShows()
	{
		Plant("Level02", 5);
		Star secret = LevelState.Instance.starsScore.GetComponentsInChildren<Star>(true).Single(s => s.isSecret);
		Assert.True(secret.revealed);
		Assert.True(LevelState.Instance.HasWonLevel());
		// Secret number 2 is this level's index, Level02.
		Assert.True(GameState.Instance.HasFoundSecret(2));
		Assert.Equal(GameGUI.Instance.secretWinColor, GameGUI.Instance.winButton.colors.normalColor);
		Run("wait 3");
		Assert.True(secret.petalsFed > 0);
		Run("key Escape", "wait 1", "button menuExitButton", "wait 4");
		ButtonChapterPlanet button = Object.FindObjectsOfType<ButtonChapterPlanet>().Single(b => b.levelIndex == 2);
		Assert.True(button.starSprite.gameObject.activeSelf);
		// In the level select, planet 3 shows its secret star in a colour other than the completed
		// one.
		Assert.NotEqual(button.completedColor, button.starSprite.color);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void NoSecretFlowerGrowsAfterTheWin()
	{
		Play.Start("Level02");
		// Planting at x -2.8 grows a tree that wins before reaching the secret star.
		Run("wait 0.5", "touch -2.8 -3.5", "drag -2.8 -2", "release", "wait 8");
		Assert.True(LevelState.Instance.HasWonLevel());
		Assert.False(LevelState.Instance.starsScore.GetStar(0, true).revealed);
		Assert.Equal(0, GameState.Instance.player.secretScore);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheSameLevelGrowsTheSameTreeEveryRun()
	{
		string Shape()
		{
			Tree tree = Plant("Level02", 4);
			// Records each branch's id and end position, ordered by id, so two runs can be
			// compared as strings.
			return string.Join(";", tree.branches.Values.OrderBy(b => b.id).Select(b => b.id + "@" + b.GetEndPos()));
		}
		Assert.Equal(Shape(), Shape());
	}
}
