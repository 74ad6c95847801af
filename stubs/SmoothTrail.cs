// Stand-in for the SmoothTrail trail renderer (PigeonCoopToolkit.Effects.Trails): keeps its
// settings and records the object's positions while Emit is on; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class PCTrailRendererData
	{
		public float Lifetime = 1f;
		public AnimationCurve SizeOverLife = new AnimationCurve();
		public AnimationCurve SizeOverTime = new AnimationCurve();
	}

	public class SmoothTrail : MonoBehaviour
	{
		public bool Emit = true;
		public PCTrailRendererData TrailData = new PCTrailRendererData();
		/// <summary>The recorded points with the time each was made, oldest first.</summary>
		public readonly List<KeyValuePair<float, Vector3>> points = new List<KeyValuePair<float, Vector3>>();

		void LateUpdate()
		{
			points.RemoveAll(p => Time.time - p.Key > TrailData.Lifetime);
			if (Emit) points.Add(new KeyValuePair<float, Vector3>(Time.time, transform.position));
		}

		public void ClearSystem(bool emitState)
		{
			points.Clear();
			Emit = emitState;
		}
	}
}
