using UnityEngine;

/// <summary>
/// One kind of tree: its branch and flower settings, prefabs, sounds and behaviour flags.
/// </summary>
[System.Serializable]
public class TreeParms : ScriptableObject
{
	public BranchParms branchParms;
	public TreeBranch branchPrefab;
	public TreeParms rootsParms;
	public FruitParms fruitParms;

	public bool autoGrow = false;
	public bool hasFruit = true;
	public bool hideTrunk = false;
	public bool isRed = false;
	public bool isRoots = false;
	public bool isWhite = false;
	public bool instantDecay = false;

	/// <summary>
	/// -1 seeds from the level's build index, -2 leaves the random state untouched.
	/// </summary>
	public int randomSeed = -1;

	public AudioClip[] plantClips;
	public AudioClip growLoopClip;

	public ParticleSystem pruneEffectPrefab;
	public ParticleSystem infectionEffectPrefab;
	public FruitRedistEffect fruitRedistEffectPrefab;
	public PollenEffect pollenEffectPrefab;
}
