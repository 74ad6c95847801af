/*
 * Spins the object about an axis through a pivot, one full turn every revolutionTime seconds, with
 * pausing and a speed multiplier.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	public bool local = true;
	public Vector3 axis;
	public float revolutionTime = 5f;
	public Vector3 pivot;
	
	private bool paused = false;
	
	private float defaultRevolutionTime;
	
	void Start () {
		this.defaultRevolutionTime = this.revolutionTime;
	}
	
	void Update () {
		if (paused) return;
		// In local mode pivot is an offset from the object's position; otherwise it is a world
		// point.
		Vector3 pos = this.local ? this.transform.position + this.pivot : this.pivot;
		this.transform.RotateAround(pos, this.axis, 360 * Time.deltaTime / this.revolutionTime);
	}
	
	public void Pause() {
		this.paused = true;
	}
	public void Unpause() {
		this.paused = false;
	}
	public void SetRate(float rate) {
		// Rate scales the period captured in Start, so rate 2 on a 5 s default gives 2.5 s per
		// turn.
		this.revolutionTime = this.defaultRevolutionTime / rate;
	}
}
