/*
 * Writes one PNG per frame while capture is toggled on by space or captureOnStart, optionally
 * stopping after captureTime seconds and quitting. The output folder is created only when the
 * first frame is captured.
 */
using UnityEngine;
using System.IO;

public class ScreenshotMovie : MonoBehaviour {
	public string folder = "ScreenshotMovieOutput";
	public int frameRate = 30;
	
	public bool captureOnStart = false;
	public int sizeMultiplier = 2;
	public float captureTime = -1;
	public bool quitOnFinish = false;
	
	string realFolder = string.Empty;
	int numFramesToCapture = -1;
	bool toggled;
	bool hasSetup = false;
	int cnt;
	
	void Start () {
		if (captureTime > 0) {
			// For example 10 seconds at 30 fps gives 300 frames; a non-positive captureTime leaves
			// -1, meaning no limit.
			numFramesToCapture = (int)(captureTime * frameRate);
		}
		
		if (captureOnStart) {
			toggled = true;
		 	cnt = 0;
		}
	}
	void Setup () {
		hasSetup = true;
		// A fixed capture framerate makes game time advance one frame step per frame however long
		// saving takes.
		Time.captureFramerate = frameRate;
		
		// find a good directory to work in
		realFolder = folder;
		int n = 1;
		// Appending 1, 2, and so on until a name is unused keeps earlier runs from being
		// overwritten.
		while (Directory.Exists(realFolder)) {
			realFolder = folder + n;
			n++;
		}
		Directory.CreateDirectory(realFolder);
	}
	void Update () {
		if (Input.GetKeyDown("space")){
		    toggled = !toggled;
		    cnt = 0;
		}
		// Reaching the frame limit switches capture off, or quits the application when
		// quitOnFinish is set.
		if (numFramesToCapture > 0 && cnt >= numFramesToCapture) {
			toggled = false;
			if (quitOnFinish) {
				Application.Quit();
				return;
			}
		}
		if (!toggled) {
			return;
		}
		
		if (!hasSetup) {
			Setup();
		}
		
		// naming scheme makes ffmpeg happy
		string filename = string.Format("{0}/shot {1:D04}.png", Application.dataPath + "/../" + realFolder, Time.frameCount);
		
		cnt++;
		Util.Print(cnt);
		// sizeMultiplier scales the saved image, e.g. 2 doubles each dimension.
		ScreenCapture.CaptureScreenshot(filename, this.sizeMultiplier);
	}
}
