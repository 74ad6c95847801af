using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A level object the player can drag by touch.
/// </summary>
public class DragNode : LittleMissBehaviour {

	const string HAZARDS_ISSUE = "Filled by the hazards issue (draggable nodes).";

	public bool isDraggable = true;
	public SpriteRenderer[] nubs;
	public SpriteRenderer helperSprite;

	[HideInInspector] public bool canDrag = true;
	[HideInInspector] public bool isDragging;
	[HideInInspector] public Color nubStartColor;
	[HideInInspector] public Vector3 startPos;
	[HideInInspector] public Player player;

	protected virtual void Start() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public virtual void Reset() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public virtual void StartDrag() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public virtual void StopDrag() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void ToggleDrag(bool value) { throw new NotImplementedException(HAZARDS_ISSUE); }
}
