/*
 * Captures the screen into a texture and shares it with a caption through an Android share intent,
 * then waits until sharing ends before destroying the texture. TakeScreenshot has to finish before
 * Share so screenshotTex holds an image. Start registers this object as the diffusion event
 * receiver; OnCancelled or StopSharing clears isSharing to end the wait.
 */
using UnityEngine;
using System.Collections;
using System;

public class ScreenshotTool : LittleMissBehaviour {
	private const string filename = "prune_screenshot.png";
	private const string filenameJpg = "prune_screenshot.jpg";
	
	static readonly string[] tweets = new string[] {
		"Zen and the art of permaculture.",
		"Just me and the trees.",
		"A tree of one's own.",
		"It's full of stars.",
		"Cultivate what matters.",	
	};
	
	private bool isSharing;
	private string fullPath;
	private string fullPathJpg;
	
	private Texture2D screenshotTex;
	
	void Start () {
		GameState.Instance.diffusion.eventReceiver = this.gameObject;
	}
	void OnCancelled () {
		isSharing = false;
	}
	public void StopSharing() {
		isSharing = false;
	}
	
	public IEnumerator TakeScreenshot () {
		// Pixels are read only after the frame has finished rendering.
		yield return new WaitForEndOfFrame();
        screenshotTex = new Texture2D(Screen.width,Screen.height, TextureFormat.RGB24,false);   
        screenshotTex.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0);
        screenshotTex.Apply();
	}

	public IEnumerator Share() {
		this.isSharing = true;
		
		Util.SetRandomSeed(Time.frameCount);
		string tweet = "";
		// Non-English systems get one localized caption; English picks one of the fixed lines at
		// random, seeded from the frame count.
		if (Application.systemLanguage != SystemLanguage.English) {
			tweet = StringManager.GetString("cultivateWhatMatters", true) + " #prunegame";
		}
		else {
			tweet = tweets[UnityEngine.Random.Range(0, tweets.Length)] + " #prunegame";
		}
		AndroidSocialGate.StartShareIntent("Share", tweet, screenshotTex, String.Empty);
		// Polls once per frame until isSharing is cleared.
		while (this.isSharing == true) {
			yield return null;
		}
		GameState.Instance.CheckWhiteWhale();
		yield return null;
		// The texture is released only after sharing ends and one more frame passes.
		if (screenshotTex != null) {
			Destroy(screenshotTex);
		}
	}
}
