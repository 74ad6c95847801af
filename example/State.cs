// What the `state` command prints: one fact a line.
using System.IO;
using System.Linq;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A read-only report built from the live singletons. Print dereferences GameState, LevelState,
/// GameGUI, Music and Camera.main without checks, so all of them must exist when it runs.
/// </summary>
public static class State
{
	/// <summary>
	/// Writes the lines in a fixed order, each starting with its label, to any TextWriter such as a
	/// console or a string buffer.
	/// </summary>
	public static void Print(TextWriter o)
	{
		GameState game = GameState.Instance;
		LevelState level = LevelState.Instance;
		o.WriteLine($"scene: {Util.LoadedLevelName()}");
		o.WriteLine($"level: index {game.levelIndex}, chapter {game.chapterIndex}");
		o.WriteLine($"time: {Time.time:F2}");
		foreach (Zone zone in level.zones)
			o.WriteLine($"zone {zone.id}: surface ({zone.surfaceLine.x:F2}, {zone.surfaceLine.y:F2})-({zone.surfaceLine.z:F2}, {zone.surfaceLine.w:F2}), seeds {zone.seeds}, dormant {zone.dormant}");
		// The null test also drops trees Unity has destroyed. Each remaining tree yields one line,
		// with stump and infected counts taken over its branch dictionary.
		foreach (Tree tree in game.trees.Where(t => t != null))
			o.WriteLine($"tree {tree.id}: at {tree.transform.position}, planted {tree.IsPlanted()}, growing {tree.currentlyGrowing}, lost {tree.IsTreeLost()}, branches {tree.branches.Count} of {tree.maxBranches}, stumps {tree.branches.Values.Count(b => b.IsStump())}, infected {tree.branches.Values.Count(b => b.infected)}, deepest {tree.currMaxDepth}, flowers {tree.currentFruitTotal}, bounds {tree.GetFullBounds().min}-{tree.GetFullBounds().max}");
		foreach (Obstacle obstacle in game.obstacles)
			o.WriteLine($"obstacle {obstacle.name}: {obstacle.transform.position}{(obstacle.GetComponent<RockNode>() is RockNode rock && rock.isDragging ? " dragging" : "")}");
		foreach (BadNode node in game.badNodes) o.WriteLine($"bad node: {node.transform.position}");
		foreach (GodRay ray in Object.FindObjectsOfType<GodRay>()) o.WriteLine($"god ray: {ray.transform.position}");
		foreach (AttractNode node in game.attractNodes) o.WriteLine($"attract node {node.name}: {node.transform.position}{(node.isDragging ? " dragging" : "")}");
		foreach (TreeNode node in game.treeNodes) o.WriteLine($"tree node {node.name}: {node.transform.position}, discovered {node.discovered}, seeds {node.seeds}");
		int bonus = game.fruit.Count(f => f.IsBonus());
		// The bonus line is left out when no flower is a bonus one.
		if (bonus > 0) o.WriteLine($"bonus flowers: {bonus}");
		if (level.starsScore != null)
			o.WriteLine("stars: petals fed " + string.Join(" ", level.starsScore.GetComponentsInChildren<Star>(true).Select(s => s.petalsFed)));
		// Prints no score line before a player exists. ", secret found" is added when secretScore
		// is above zero.
		if (game.player != null) o.WriteLine($"score: {game.player.fruitScore} of {level.goalFruitScore}{(game.player.secretScore > 0 ? ", secret found" : "")}");
		o.WriteLine($"won: {level.HasWonLevel()}, lost: {level.lostLevel}");
		// Reports paused only when timeScale is exactly 0.
		o.WriteLine($"menu: {GameGUI.Instance.isInMenu}, camera mode: {GameGUI.Instance.cameraMode}, paused: {Time.timeScale == 0}");
		// Lists only text that is enabled, not empty, and visible after every enclosing canvas
		// group's alpha is applied.
		foreach (Text text in Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != "" && Alpha(t) > 0))
			o.WriteLine($"text {text.name}: \"{text.text}\" (alpha {Alpha(text):F2})");
		foreach (TimeLapse timeLapse in Object.FindObjectsOfType<TimeLapse>())
			o.WriteLine($"time lapse: frame {timeLapse.frame}{(timeLapse.isPlaying ? ", playing" : "")}");
		foreach (EndCredits credits in Object.FindObjectsOfType<EndCredits>())
			o.WriteLine($"credits: {(credits.rolling ? "rolling" : "rolled")}");
		// Lists canvas groups that are at least partly visible, leaving out any group whose root
		// object carries the GameGUI.
		foreach (CanvasGroup screen in Object.FindObjectsOfType<CanvasGroup>().Where(g => g.alpha > 0 && !g.transform.root.GetComponent<GameGUI>()))
			o.WriteLine($"screen {screen.name} (alpha {screen.alpha:F2})");
		foreach (SmoothTrail trail in Object.FindObjectsOfType<SmoothTrail>().Where(t => t.points.Count > 0))
			o.WriteLine($"swipe trail: {trail.points.Count} points from {trail.points[0].Value} to {trail.points[^1].Value}");
		foreach (SplineTransform spline in Object.FindObjectsOfType<SplineTransform>())
			o.WriteLine($"spline target {spline.targetTransform.name}: {spline.targetTransform.position}");
		foreach (Switch lever in Object.FindObjectsOfType<Switch>())
			o.WriteLine($"switch {lever.name}: handle at {Mathf.DeltaAngle(0, lever.lever.localEulerAngles.z):F0} degrees");
		foreach (CameraFocusPoint focus in Object.FindObjectsOfType<CameraFocusPoint>())
			o.WriteLine($"focus point {focus.name}: {(focus.isActive ? "on" : "off")}");
		string hints = Hints();
		// Hints returns each name with a leading space, so the line reads, for example, "hints:
		// plant prune".
		if (hints != "") o.WriteLine("hints:" + hints);
		if (ChapterPlanet.Instance != null)
		{
			o.WriteLine($"visible chapter: {ChapterPlanet.Instance.GetVisibleChapter()}");
			foreach (ButtonChapterPlanet b in Object.FindObjectsOfType<ButtonChapterPlanet>())
			{
				SpriteRenderer sr = b.GetComponent<SpriteRenderer>();
				// Planets are numbered from 1 for display, but levelIndex itself indexes the saved
				// level states.
				o.WriteLine($"planet {b.levelIndex + 1}: {game.saveData.levelStates[b.levelIndex]}, color {sr.color}{(b == ChapterPlanet.Instance.activePlanet ? ", active" : "")}{(b.starSprite.gameObject.activeSelf ? ", star " + b.starSprite.color : "")}");
			}
		}
		Camera cam = Camera.main;
		o.WriteLine($"camera: {cam.transform.position}, size {cam.orthographicSize:F2}, fade {iTween.cameraFade:F2}");
		AudioSource music = Music.Instance.audio;
		// Shows "none" when the music source has no clip.
		o.WriteLine($"music: {(music.clip ? music.clip.name : "none")}, volume {music.volume:F2}, playing {music.isPlaying}");
		// Pairs each level's scene with the saved state at the same index, as in "scene=state".
		o.WriteLine("saved: " + string.Join(" ", GameState.LEVELS.Select((l, i) => l.scene + "=" + game.saveData.levelStates[i])));
	}

	/// <summary>The tutorial hints on screen.</summary>
	static string Hints()
	{
		// Collects the names of the tutorial icons that are currently visible. Each name is added
		// with a leading space, in a fixed order, and the result is an empty string when none
		// show.
		GameGUI gui = GameGUI.Instance;
		string hints = "";
		if (gui.gestureIcon.gameObject.activeInHierarchy && gui.gestureIcon.color.a > 0) hints += " plant";
		// GameObject.Find returns only active objects, so an inactive swipe or tap icon is simply
		// not found and adds no hint.
		GameObject swipe = GameObject.Find("SwipeIcon");
		if (swipe != null && swipe.GetComponent<SpriteRenderer>().color.a > 0) hints += " prune";
		GameObject tap = GameObject.Find("TapIcon");
		if (tap != null && tap.GetComponent<SpriteRenderer>().color.a > 0) hints += " drag";
		SpriteRenderer treenglish = LevelState.Instance.treenglishTutorialGestureIcon;
		// The treenglish hint needs the icon enabled, visible and active, and its particle effect
		// playing as well.
		if (treenglish.enabled && treenglish.color.a > 0 && treenglish.gameObject.activeInHierarchy && LevelState.Instance.treenglishTutorialEffect.isPlaying) hints += " treenglish";
		if (gui.pinchZoomGroup.gameObject.activeInHierarchy && gui.pinchZoomGroup.alpha > 0) hints += " pinch-zoom";
		// The skip icon's visibility is judged through its canvas groups with Alpha, not through
		// its own color.
		if (gui.skipIcon.gameObject.activeInHierarchy && Alpha(gui.skipIcon) > 0) hints += " skip";
		return hints;
	}

	/// <summary>The alpha an element shows with, through the canvas groups above it.</summary>
	public static float Alpha(Component c)
	{
		// Multiplies the alpha of every CanvasGroup from the element up to the root. A group at
		// 0.5 under one at 0.4 gives 0.2. The element's own color alpha is not included.
		float alpha = 1;
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			CanvasGroup g = t.GetComponent<CanvasGroup>();
			if (g != null) alpha *= g.alpha;
		}
		return alpha;
	}
}
