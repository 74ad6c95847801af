/*
 * Holds a colored segment with a lifetime in seconds, which Expired counts down by each frame's
 * delta time.
 */
using UnityEngine;

public class Line {
	public Vector3 start;
	public Vector3 end;
	public Color color;
	public float time;
	
	public Line(Vector3 _start, Vector3 _end, Color _color, float _time) {
		start = _start;
		end = _end;
		color = _color;
		time = _time;
	}
	
	public bool Expired() {
		// Each call consumes one frame's time, so call it exactly once per frame.
		time -= Time.deltaTime;
		return (time <= 0);
	}
}
