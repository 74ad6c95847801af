// The prefabs and data that the scenes reference, made once per run as Unity would load them.
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

/// <summary>
/// Static holders for the prefabs and parameter assets. Each field stays null until Build runs, so
/// Build must come before any scene code reads them.
/// </summary>
public static class Assets
{
	/// <summary>
	/// Sizes treeParms and picks out the last chapter. Index CHAPTERS - 1, here 4, is the only
	/// chapter given the curved branch prefab, and it is also the template for tallTree.
	/// </summary>
	public const int CHAPTERS = 5;

	public static TreeParms[] treeParms;
	public static TreeParms tallTree;
	public static Tree tree;
	public static Seed seed;
	public static PlayerSwipe playerSwipe;
	public static AttractPing attractPing;

	public static void Build()
	{
		// A single flower prefab, shared by the FruitParms of every chapter.
		Fruit fruit = Fruit();
		TreeBranch branch = Prefab<TreeBranch>("Branch");
		branch.gameObject.AddComponent<MeshFilter>();
		branch.gameObject.AddComponent<MeshRenderer>();
		// The branch prefab uses its own transform as its container.
		branch.containerTransform = branch.transform;

		// the last chapter's branches bend along a curved mesh
		TreeBranch curved = Prefab<TreeBranch>("CurvedBranch");
		curved.gameObject.AddComponent<MeshFilter>();
		curved.gameObject.AddComponent<MeshRenderer>();
		curved.containerTransform = curved.transform;
		// The Curve child sits under the curved branch with its own mesh components. Through
		// thisBranch it points back to the branch that owns it.
		CurvedTreeBranch curve = Child<CurvedTreeBranch>(curved, "Curve");
		curve.gameObject.AddComponent<MeshFilter>();
		curve.gameObject.AddComponent<MeshRenderer>();
		curve.thisBranch = curved;

		treeParms = new TreeParms[CHAPTERS];
		// Each chapter gets its own TreeParms, BranchParms, FruitParms and effect prefabs, so
		// changing one chapter's assets leaves the others alone. Only the prefabs for the branch
		// and the flower are shared.
		for (int i = 0; i < CHAPTERS; i++)
		{
			TreeParms parms = ScriptableObject.CreateInstance<TreeParms>();
			parms.name = "Chapter" + i;
			// With 8, every curve runs from depth 0 to depth 8, and branchDepths gets 9 entries.
			parms.branchParms = Branches(8);
			parms.branchPrefab = i == CHAPTERS - 1 ? curved : branch;
			parms.fruitParms = ScriptableObject.CreateInstance<FruitParms>();
			parms.fruitParms.fruitPrefab = fruit;
			parms.fruitParms.minFruitDepth = 4;
			parms.fruitParms.maxFruitDepth = 7;
			parms.plantClips = new[] { new AudioClip("plant", 1) };
			parms.growLoopClip = new AudioClip("growLoop", 8);
			parms.pruneEffectPrefab = Effect("PruneEffect");
			parms.infectionEffectPrefab = Effect("InfectionEffect");
			parms.fruitRedistEffectPrefab = Prefab<FruitRedistEffect>("FruitRedistEffect");
			parms.pollenEffectPrefab = Prefab<PollenEffect>("PollenEffect");
			parms.pollenEffectPrefab.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(1, 1);
			Placeholders.Fill(parms.pollenEffectPrefab);
			treeParms[i] = parms;
		}

		// the last level's tree, tall enough to reach the sky
		tallTree = Object.Instantiate(treeParms[Assets.CHAPTERS - 1]);
		// Branches returns a new BranchParms, so overriding branchLengths on the next line leaves
		// chapter 4's curves untouched.
		tallTree.branchParms = Branches(10);
		tallTree.branchPrefab = branch;
		// Lengths fall linearly from 3 at depth 0 to 1.5 at depth 10, so a branch at depth 5 gets
		// 2.25. The default curve from Branches runs from 1.2 down to 0.5 instead.
		tallTree.branchParms.branchLengths = AnimationCurve.Linear(0, 3f, 10, 1.5f);

		tree = Prefab<Tree>("Tree");
		// The tree prefab starts with chapter 0's parameters.
		tree.parms = treeParms[0];
		Placeholders.Fill(tree);

		seed = Prefab<Seed>("Seed");
		seed.sprite = Child<SpriteRenderer>(seed, "SeedSprite");
		// Replaces the 1 by 1 sprite that Child gave the seed's renderer.
		seed.sprite.sprite = new Sprite(0.2f, 0.2f);

		playerSwipe = Prefab<PlayerSwipe>("PlayerSwipe");
		playerSwipe.trail = playerSwipe.gameObject.AddComponent<SmoothTrail>();
		playerSwipe.trail.Emit = false;
		playerSwipe.pruneClips = new[] { new AudioClip("prune", 0.5f) };
		Placeholders.Fill(playerSwipe);

		attractPing = Prefab<AttractPing>("AttractPing");
		attractPing.gameObject.AddComponent<CircleCollider2D>().radius = 1;
		Placeholders.Fill(attractPing);
	}

	/// <summary>
	/// Builds every per-depth curve as a straight line from depth 0 to maxDepth. With maxDepth 8,
	/// branchAngles gives 30 at depth 0, 35 at depth 4 and 40 at depth 8. The flat curves, such as
	/// branchesPerDepth at 2, give the same value at every depth.
	/// </summary>
	static BranchParms Branches(int maxDepth)
	{
		BranchParms p = ScriptableObject.CreateInstance<BranchParms>();
		p.heliotropism = 3f;
		p.miniBranchMinDepth = 5;
		p.branchAngles = AnimationCurve.Linear(0, 30, maxDepth, 40);
		p.chanceSkipBranch = AnimationCurve.Linear(0, 0, maxDepth, 0.3f);
		p.chanceContinueTrunk = AnimationCurve.Linear(0, 0.5f, maxDepth, 0.2f);
		p.branchesPerDepth = AnimationCurve.Linear(0, 2, maxDepth, 2);
		p.branchWidths = AnimationCurve.Linear(0, 0.25f, maxDepth, 0.04f);
		p.branchLengths = AnimationCurve.Linear(0, 1.2f, maxDepth, 0.5f);
		p.maxWidth = AnimationCurve.Linear(0, 0.4f, maxDepth, 0.06f);
		p.maxLength = AnimationCurve.Linear(0, 1.5f, maxDepth, 0.6f);
		p.extraGrowthAccel = AnimationCurve.Linear(0, 0.01f, maxDepth, 0.01f);
		p.extraGrowthMaxRate = AnimationCurve.Linear(0, 0.05f, maxDepth, 0.05f);
		p.extraThickenAccel = AnimationCurve.Linear(0, 0.01f, maxDepth, 0.01f);
		p.extraThickenMaxRate = AnimationCurve.Linear(0, 0.02f, maxDepth, 0.02f);
		p.branchBreakClips = new[] { new AudioClip("break", 0.5f) };
		p.pollenClips = new[] { new AudioClip("pollen", 0.5f) };
		// Holds one entry per depth from 0 to maxDepth inclusive, so the array has maxDepth + 1
		// entries. Each entry is a default BranchDepthParms.
		p.branchDepths = new BranchDepthParms[maxDepth + 1];
		for (int d = 0; d <= maxDepth; d++) p.branchDepths[d] = new BranchDepthParms();
		return p;
	}

	static Fruit Fruit()
	{
		Fruit fruit = Prefab<Fruit>("Fruit");
		fruit.transform.localScale = Vector3.one * 0.3f;
		fruit.petals = new SpriteRenderer[5];
		for (int i = 0; i < 5; i++)
		{
			fruit.petals[i] = Child<SpriteRenderer>(fruit, "Petal" + i);
			// The five petals are turned in 72-degree steps (0, 72, 144, 216 and 288), which
			// closes a full circle.
			fruit.petals[i].transform.localEulerAngles = new Vector3(0, 0, i * 72);
		}
		fruit.stamenBase = Child<SpriteRenderer>(fruit, "StamenBase");
		fruit.stamenFilaments = new[] { Child<SpriteRenderer>(fruit, "Filament0"), Child<SpriteRenderer>(fruit, "Filament1") };
		fruit.petalScaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
		fruit.gameObject.AddComponent<TestFlowerSound>();
		Placeholders.Fill(fruit);
		return fruit;
	}

	static ParticleSystem Effect(string name)
	{
		// Reuses a ParticleSystem already on the new asset, or adds one. Duration and start
		// lifetime are both set to one second.
		ParticleSystem ps = Prefab<ParticleSystem>(name);
		ps.duration = 1f;
		ps.startLifetime = 1f;
		ps.gameObject.AddComponent<ParticleSelfDestruct>();
		return ps;
	}

	/// <summary>A prefab asset with the component and an AudioSource.</summary>
	public static T Prefab<T>(string name) where T : Component
	{
		GameObject go = Host.NewAsset(name);
		// The AudioSource is added before the lookup. So when T is AudioSource, this same
		// component is returned and no second one is added.
		go.AddComponent<AudioSource>();
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	/// <summary>
	/// Makes a child GameObject holding a new T. Because SetParent is called with false, the child
	/// keeps its zero local position and sits at the parent's origin.
	/// </summary>
	public static T Child<T>(Component parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		T c = go.AddComponent<T>();
		// A SpriteRenderer child gets a 1 by 1 sprite here, so it never starts without one.
		// Callers may replace it afterwards.
		if (c is SpriteRenderer sr) sr.sprite = new Sprite(1, 1);
		return c;
	}
}
