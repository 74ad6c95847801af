/*
 * Tests the PruneUtil level-name helpers and the IsInside and IsBetween extensions on 2D
 * colliders. Each test calls Host.Reset first so it starts from an empty scene.
 */
using UnityEngine;
using Xunit;

public class PruneUtilTests
{
	[Fact]
	public void IsLevel_IgnoresThePhoneSuffixOfTheLoadedScene()
	{
		Host.Reset();
		// The scene is registered with an empty setup, since only its name matters here.
		Host.RegisterScene("Garden_iPhone", () => { });
		Host.LoadScene("Garden_iPhone");
		Assert.True(PruneUtil.IsLevel("Garden"));
		// IsLevel drops the device suffix from the loaded scene's name before comparing. The
		// argument has to be the bare name, so "Garden" matches and "Garden_iPhone" does not.
		Assert.False(PruneUtil.IsLevel("Garden_iPhone"));
		Assert.Equal("Rocks", PruneUtil.StripLevelName("Rocks_iPhone_HD"));
	}

	[Fact]
	public void IsInsideAndIsBetween_OnCircleAndEdgeColliders()
	{
		Host.Reset();
		var circle = new GameObject("circle").AddComponent<CircleCollider2D>();
		circle.radius = 1;
		circle.transform.position = new Vector3(2, 0, 0);
		Assert.True(circle.IsInside(new Vector2(2.5f, 0)));
		Assert.False(circle.IsInside(new Vector2(3.5f, 0)));
		// With a radius the transform position is tested, not the shape.
		Assert.True(circle.IsInside(new Vector2(4, 0), 4.1f));
		Assert.False(circle.IsInside(new Vector2(4, 0), 3.9f));

		var edge = new GameObject("edge").AddComponent<EdgeCollider2D>();
		edge.points = new[] { new Vector2(0, 0), new Vector2(4, 0) };
		edge.transform.position = new Vector3(0, 1, 0);
		// In world space the edge runs from (0, 1) to (4, 1). The figures fit a test of the
		// squared distance against the second argument: 0.5² = 0.25 < 0.3 passes, while 0.6² =
		// 0.36 does not.
		Assert.True(edge.IsInside(new Vector2(2, 1.5f), 0.3f));
		Assert.False(edge.IsInside(new Vector2(2, 1.6f), 0.3f));
		// Past its end the distance to the nearer endpoint counts.
		Assert.False(edge.IsInside(new Vector2(4.5f, 1.5f), 0.3f));

		// (5, 0) is 3 from the centre (2, 0), so its squared distance of 9 lies between 4 and 16,
		// and the distance 3 is returned.
		Assert.Equal(3f, circle.IsBetween(new Vector2(5, 0), 4, 16), 4);
		Assert.Equal(-1f, circle.IsBetween(new Vector2(7, 0), 4, 16));
		// Squared distances of 25 and 0.25 fall outside 4 to 16, so both give -1.
		Assert.Equal(-1f, circle.IsBetween(new Vector2(2.5f, 0), 4, 16));
	}
}
