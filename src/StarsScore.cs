using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The level's goal markers: its Star children, one for each flower toward the goal, and a secret
/// star where the level has one. Flowers take their star by id.
/// </summary>
public class StarsScore : LittleMissBehaviour {

	List<Star> stars = new List<Star>();
	Star secretStar;

	void Awake() {
		foreach (Star star in GetComponentsInChildren<Star>(true)) {
			if (star.isSecret) {
				secretStar = star;
			} else {
				stars.Add(star);
			}
		}
	}

	/// <summary>
	/// A secret flower takes the secret star; the others share the goal stars in turn.
	/// </summary>
	public Star GetStar(int id, bool secret) {
		if (secret && secretStar != null) {
			return secretStar;
		}
		return stars[id % stars.Count];
	}

	public void ToggleMarkers(bool on, float time = 0f) {
		foreach (Star star in stars) {
			star.Toggle(on, time);
		}
		if (secretStar != null && secretStar.revealed) {
			secretStar.Toggle(on, time);
		}
	}
}
