/*
 * Runs whole levels to check the hazards and helpers a growing tree meets: bad nodes, rocks, god
 * rays, attract nodes, meta tree nodes, round-robin turns and dormant zones. Each test starts a
 * scene with Play.Start, sends text commands (touch, drag, release, tap, wait, state) through
 * Play.Run, then inspects the GameState, LevelState and Music singletons. Each test ends by
 * requiring that Host.exceptions caught nothing during play.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HazardTests
{
	/// <summary>
	/// Returns the text that Play.Run produces, which the "state" command fills with a dump of the
	/// game.
	/// </summary>
	static string Run(params string[] commands) => Play.Run(commands);

	static Tree PlantAndGrow(string level, float seconds)
	{
		Play.Start(level);
		// A touch at y -3.5 dragged up to -2 is the planting gesture. The half-second wait comes
		// before it and the growth time after it.
		Run("wait 0.5", "touch 0 -3.5", "drag 0 -2", "release", "wait " + seconds);
		return GameState.Instance.trees[0];
	}

	[Fact]
	public void ABranchGrownIntoABadNodeIsInfected_ItsFlowersDie_AndTheStingerDucksTheMusic()
	{
		Tree tree = PlantAndGrow("Level05", 4);
		// Single throws unless the level holds exactly one bad node.
		BadNode node = GameState.Instance.badNodes.Single();
		TreeBranch[] infected = tree.branches.Values.Where(b => b.infected).ToArray();
		Assert.NotEmpty(infected);
		// A branch counts as having met the node if its start, middle or end lies inside the
		// node's collider.
		Assert.Contains(infected, b => node.collider2D.OverlapPoint(b.GetEndPos()) || node.collider2D.OverlapPoint(b.GetStartPos()) || node.collider2D.OverlapPoint(b.GetMidPos()));
		Assert.All(infected, b => Assert.Empty(b.myFruit));
		Assert.True(tree.IsInfected() && GameState.Instance.TreesInfected());
		Assert.True(Music.Instance.infectStinger.isPlayingInfectLoop);
		Run("wait 1");
		// One second after the infection, the music volume has fallen below half.
		Assert.True(Music.Instance.audio.volume < 0.5f);
		Assert.Contains(tree.branches.Values, b => b.fullyInfected && !b.CanGrow());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ABranchGrowingAtARockBreaksOnIt()
	{
		Tree tree = PlantAndGrow("Level03", 5);
		Collider2D rock = GameObject.Find("Rock").GetComponent<Collider2D>();
		// The rock is found by object name. The comparison casts both positions to 2D, so z is
		// ignored, and asks for a stump ending within 1 unit of it.
		Assert.Contains(tree.branches.Values, b => b.IsStump() && ((Vector2)b.GetEndPos() - (Vector2)rock.transform.position).magnitude < 1f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ABranchInAGodRayGrowsABonusFlower()
	{
		PlantAndGrow("Level06", 5);
		Assert.Contains(GameState.Instance.fruit, f => f.IsBonus());
		Assert.Contains("bonus flowers:", Run("state"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ADraggedAttractNodeMovesAndPullsTheBranches()
	{
		PlantAndGrow("Attract00", 3);
		AttractNode node = GameState.Instance.attractNodes.Single();
		Assert.True(node.canDrag);
		// The touch at (2, 0) lands on the attract node, and the drag moves it while the touch is
		// still held.
		Run("touch 2 0", "drag 1 1");
		Assert.True(node.isDragging);
		Assert.Equal(1, GameState.Instance.player.numActiveDragging);
		Run("release");
		Assert.False(node.isDragging);
		Assert.True(Vector3.Distance(node.startPos, node.transform.position) > 0.5f);
		Assert.True(GameState.firstTimeDragged);
		Assert.Contains(GameState.Instance.trees[0].branches.Values, b => b.boosted);
		// Dragging the node must use no swipe that is not free.
		Assert.DoesNotContain(GameState.Instance.player.swipes, s => !s.IsFree());
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AMetaTreeNodeIsDiscoveredByANearbyBranch_ThenTakesASeed_AndATapPingsTheTree()
	{
		Play.Start("Meta01");
		TreeNode upper = GameState.Instance.treeNodes.Single(n => !n.initialHome);
		Assert.False(upper.discovered);
		// The upper node has not been discovered yet, so planting at it grows nothing.
		Run("wait 0.5", "touch 0 2.2", "drag 0 3.8", "release");
		Assert.Empty(GameState.Instance.trees);

		// Planting at the lower node and growing for 5 s lets its branches reach and discover the
		// upper node.
		Run("touch 0 -2.2", "drag 0 -0.6", "release", "wait 5");
		Assert.True(upper.discovered);
		int seeds = upper.seeds;
		Run("touch 0 2.2", "drag 0 3.8", "release", "wait 1");
		// Planting at the discovered node costs it one seed and adds the second tree.
		Assert.Equal(seeds - 1, upper.seeds);
		Assert.Equal(2, GameState.Instance.trees.Count);

		Tree lower = GameState.Instance.trees[0];
		int maxBranches = lower.maxBranches;
		// Each tap at (0, 1) pings the lower tree and raises its branch cap by 5.
		Run("tap 0 1", "wait 0.5");
		Assert.Equal(maxBranches + 5, lower.maxBranches);
		// The next tap reuses the pooled ping, which pings the same branches again.
		Run("wait 1.5", "tap 0 1", "wait 0.5");
		Assert.Equal(maxBranches + 10, lower.maxBranches);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ObstaclesAndGodRaysLeftAfterOthersAreDestroyedStillGetTheirTurn()
	{
		Play.Start("Level03");
		var obstacles = GameState.Instance.obstacles.ToList();
		Assert.True(obstacles.Count >= 3);
		Obstacle last = obstacles[obstacles.Count - 1];
		// All obstacles but the last are destroyed. A frame runs, and then a copy of the last is
		// added, so the turn order has to cope with both removals and an addition.
		foreach (Obstacle o in obstacles.Take(obstacles.Count - 1)) Object.Destroy(o.gameObject);
		Host.RunFrames(1);
		Object.Instantiate(last);
		Host.RunFrames(1);
		Assert.True(TakesATurn(last.IsRoundRobinTurn));

		Play.Start("Level06");
		GodRay ray = Object.FindObjectOfType<GodRay>();
		// Two copies are made so that, after the original and the first copy are destroyed, the
		// second copy is left among removed neighbours and a new instance.
		GodRay first = Object.Instantiate(ray), second = Object.Instantiate(ray);
		Object.Destroy(ray.gameObject);
		Object.Destroy(first.gameObject);
		Host.RunFrames(1);
		Object.Instantiate(second);
		Assert.True(TakesATurn(second.IsRoundRobinTurn));
		Assert.Empty(Host.exceptions);
	}

	/// <summary>
	/// Checks isTurn up to 8 times, running one frame after each check that fails (the loop's
	/// increment runs the frame). So a turn must come within 7 frames of the first check.
	/// </summary>
	static bool TakesATurn(System.Func<bool> isTurn)
	{
		for (int i = 0; i < 8; i++, Host.RunFrames(1))
		{
			if (isTurn()) return true;
		}
		return false;
	}

	[Fact]
	public void PollenFromAGrownTreeWakesADormantZoneWhichGrowsItsTree()
	{
		Play.Start("Level04");
		Zone dormant = LevelState.Instance.zones.Single(z => z.dormant);
		// While the zone is dormant, planting half a unit below its centre is refused.
		Assert.False(dormant.CanPlant(dormant.transform.position + Vector3.down * 0.5f));
		Run("wait 0.5", "touch -1 -3.5", "drag -1 -2", "release", "wait 12");
		Assert.False(dormant.dormant);
		Tree woken = GameState.Instance.trees.Single(t => t.GetZone() == dormant);
		Assert.True(woken.IsPlanted());
		// The tree the zone wakes stands at the zone's x, to 2 decimal places.
		Assert.Equal(dormant.transform.position.x, woken.transform.position.x, 2);
		Assert.Contains(GameState.Instance.trees[0].branches.Values, b => b.windVolume != null);

		// Pollen effects come back from their pool in their own colour, not the last release's.
		Run("wait 4");
		GameState.Instance.trees[0].branches.Values.First(b => b.myFruit.Count > 0).ReleasePollen(dormant);
		Color pollenColor = GameState.Instance.trees[0].parms.pollenEffectPrefab.spriteRenderer.color;
		PollenEffect reused = Object.FindObjectsOfType<PollenEffect>().Single();
		// Alpha is set to 1 on both sides, so only the RGB of the reused effect is compared with
		// the prefab colour.
		Assert.Equal(Util.SetAlpha(pollenColor, 1), Util.SetAlpha(reused.spriteRenderer.color, 1));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ALostTreeThatStillHoldsFlowersWakesTheDormantZone()
	{
		Play.Start("Level04");
		Zone dormant = LevelState.Instance.zones.Single(z => z.dormant);
		// The tree is planted at x -1.5. After 2.5 s a horizontal swipe at y -0.5 runs from x -3.5
		// to -1.6, and the tree is then left to play out for 14 s.
		Run("wait 0.5", "touch -1.5 -3.5", "drag -1.5 -2", "release", "wait 2.5", "touch -3.5 -0.5", "drag -1.6 -0.5", "release", "wait 14");
		Tree lost = GameState.Instance.trees[0];
		// The tree must be lost and still hold flowers, so waking the zone does not depend on the
		// tree staying alive.
		Assert.True(lost.IsTreeLost() && lost.currentFruitTotal > 0);
		Assert.False(dormant.dormant);
		Assert.Contains(GameState.Instance.trees, t => t.GetZone() == dormant);
		Assert.Empty(Host.exceptions);
	}
}
