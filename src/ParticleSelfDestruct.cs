/*
 * When enabled, waits out the attached particle system's emission and particle lifetime, then
 * recycles it.
 */
using UnityEngine;
using System.Collections;

public class ParticleSelfDestruct : LittleMissBehaviour {
	void OnEnable () {
		if (this.gameObject.GetComponent<ParticleSystem>()) {
			ParticleSystem particle = this.gameObject.GetComponent<ParticleSystem>();
			// Emission duration plus start lifetime lets the last particle finish, e.g. 2 + 1.5 =
			// 3.5 seconds.
			float duration = particle.duration + particle.startLifetime;
			StartCoroutine(RecycleMe(duration));
		}
	}
	
	private IEnumerator RecycleMe(float wait) {
		yield return new WaitForSeconds(wait);
		particleSystem.Recycle();
	}
}
