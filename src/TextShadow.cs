/*
 * Gives a GUIText a drop shadow by cloning it once in Start, recoloring and offsetting the copy
 * and parenting it to the original. Each LateUpdate then copies the original's text without markup
 * tags, mirrors its enabled state and clears the shadow color when the original is fully
 * transparent.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class TextShadow : LittleMissBehaviour {
    public int distance = 3;
    public Color color = Color.black;
	
	private GUIText thisGuiText;
	private GUIText shadow;
	private Transform thisTransform;
	private Transform shadowTransform;
	
	void Start () {
		this.thisGuiText = this.GetComponent<GUIText>();
		// Instantiate copies every component including this one, which is why the clone's
		// TextShadow is destroyed at the end of Start to stop it making its own shadow.
		this.shadow = (GUIText)Instantiate(this.thisGuiText);
		this.shadow.color = this.color;
		// Offset right and down by distance pixels.
		this.shadow.pixelOffset = new Vector2(this.distance, -this.distance);
		Vector3 shadowPos = this.shadow.transform.position;
		shadowPos.z -= 0.1f;
		this.shadow.transform.position = shadowPos;
		
		this.thisTransform = this.transform;
		this.shadowTransform = this.shadow.transform;
		
		this.shadowTransform.parent = this.thisTransform;
		
		TextShadow shadowShadow = this.shadow.GetComponent<TextShadow>();
		Destroy(shadowShadow);
	}
	
	void LateUpdate () {
		// The lazy pattern removes each tag separately, so "<b>Hi</b>" becomes "Hi".
		this.shadow.text = Regex.Replace(this.thisGuiText.text, "<.*?>", string.Empty);
		Vector3 modpos = this.thisTransform.position;
		// Each frame this replaces the small z offset set in Start with a 50 unit offset from the
		// original's position.
		modpos.z -= 50;
		this.shadowTransform.position = modpos;
		this.shadow.enabled = this.thisGuiText.enabled;
		// Fully transparent text gets a clear shadow, so the shadow is never left showing alone.
		if (this.thisGuiText.color.a == 0f) {
			this.shadow.color = Color.clear;
		}
		else {
			this.shadow.color = this.color;
		}
	}
}
