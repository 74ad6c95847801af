/*
 * Serializable asset of tuning values for branch growth, where curves, per-depth entries in
 * branchDepths, randomness, timing and mini-branch settings are grouped under inspector headers.
 */
using UnityEngine;

[System.Serializable]
public class BranchParms : ScriptableObject
{
    [Header("ANGLES")]
    public float heliotropism = 0f;
    public AnimationCurve branchAngles;
    public AnimationCurve chanceSkipBranch;
    public AnimationCurve chanceContinueTrunk;

    public bool enableBranchesPerDepth = false;
    public AnimationCurve branchesPerDepth;

    [Header("SIZE")]
    public AnimationCurve branchWidths;
    public AnimationCurve branchLengths;
    public AnimationCurve maxWidth;
    public AnimationCurve maxLength;

    [Header("EXTENDED")]
	public AnimationCurve extraGrowthAccel;
	public AnimationCurve extraGrowthMaxRate;
	
	public AnimationCurve extraThickenAccel;
	public AnimationCurve extraThickenMaxRate;

	[Header("OTHER")]
    public Mesh meshCenter;
    public AudioClip[] branchBreakClips;
    public AudioClip[] pollenClips;

    /// <summary>
    /// One timing entry per branch depth.
    /// </summary>
    public BranchDepthParms[] branchDepths;

    public bool useOrderedIDs = true;

     public float angleRandom = 5f;
     public float maxAngleRelativeToParent = 60f; // in degrees
     public float minAngleRelativeToSister = 15f; // in degrees
     public float lengthVariance = 0.1f;
     public float widthVariance = 0.1f;

      [Header("DEBUG")]
      public bool flattenTopOnLengthen = true;
      public bool makeLeafBranchesPointy = true;
      public bool snapTrunkVertsToGround = true;
      public bool snapToParent = true;
     
      [Header("MISC")]
      public float branchLengthenTimeVariance = 0.5f;
      public float branchSplitTimeVariance = 0.5f;
      public float branchSplitTimeRatio = 0.33f;
      public float startThicknessRatio = 0.25f;

      [Header("CURVES")]
      [Range(0f, 1f)] public float ratioOfMaxAngleToStartCurving = 0.5f;
      [Range(0f, 1f)] public float maxCurveAmount = 0.1f;
      [Range(0f, 1f)] public float minThickness = 0.6f;

      [Header("MINIBRANCHES")]
      public float miniBranchChance = 0.5f;
      public int miniBranchMinDepth = 1;
      public int maxMiniBranchesPerBranch = 1;
      public float miniBranchFruitChance = 1f;
      public float minLengthToSplit = 0.15f;
}

[System.Serializable]
public class BranchDepthParms
{
	public float growthTime = 2f;
	public float thickenTime = 4f;
}
