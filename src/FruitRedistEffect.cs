using UnityEngine;
using System;

/// <summary>
/// Pooled effect that carries a lost flower's worth to another flower.
/// </summary>
public class FruitRedistEffect : LittleMissBehaviour {

	public void Setup(Fruit targetFruit, float time) { throw new NotImplementedException("Filled by the tree issue (planting, growth, pruning, flowers)."); }
}
