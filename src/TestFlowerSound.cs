/*
 * Plays the first fruit clip at pitch 0.5·2^(index/5), which rises an octave every 5 steps.
 * Indices above 12 are remapped through randomSoundOrder, so 15 becomes 14.
 */
using UnityEngine;

public class TestFlowerSound : LittleMissBehaviour {
	static int[] randomSoundOrder = new int[] {14, 10, 12, 13, 11};
	
	public void SpawnFruitSound(int index)
	{
		Util.SetRandomSeed(Time.frameCount);
		float freq = 0.5f;
		audio.clip = LevelState.Instance.fruitClips[0];
		if (index > 12)
			index = randomSoundOrder[(index % randomSoundOrder.Length)];
		audio.pitch = (freq) * Mathf.Pow(2, index / 5.0f);
		audio.volume = Random.Range(0.15f, 0.3f);
		audio.Play();
		index++;
	}
}
