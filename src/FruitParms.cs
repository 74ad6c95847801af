/*
 * Holds the fruit prefab and the depth and branch-length limits for spawning fruit.
 */
using UnityEngine;


[System.Serializable]
public class FruitParms : ScriptableObject
{

    public Fruit fruitPrefab;

    public int minFruitDepth = 7; //start spawning
    public int maxFruitDepth = 8; //start stunting

    public float minLengthToSpawnFruit = 0.125f;
}
