using UnityEngine;

/// <summary>
/// A level object the player drags by touch. A touch that starts on a draggable node is left to
/// it by the player; the node follows that finger until it lifts, and one dropped out of sight
/// goes back where it started.
/// </summary>
public class DragNode : LittleMissBehaviour {

	public bool isDraggable = true;
	public SpriteRenderer[] nubs;
	public SpriteRenderer helperSprite;

	[HideInInspector] public bool canDrag;
	[HideInInspector] public bool isDragging;
	[HideInInspector] public Color nubStartColor;
	[HideInInspector] public Vector3 startPos;
	[HideInInspector] public Player player;

	int fingerIndex = -1;
	Vector3 grabOffset;

	void OnEnable() {
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable() {
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	protected virtual void Start() {
		player = GameState.Instance.player;
		startPos = transform.position;
		canDrag = isDraggable;
	}

	void On_TouchStart(Gesture gesture) {
		if (!canDrag || isDragging || gesture.pickObject != gameObject || GameState.Instance.ShouldSleep()) {
			return;
		}

		fingerIndex = gesture.fingerIndex;
		grabOffset = transform.position - gesture.GetTouchToWordlPoint(transform.position.z);
		StartDrag();
	}

	void On_TouchDown(Gesture gesture) {
		if (isDragging && gesture.fingerIndex == fingerIndex) {
			transform.position = gesture.GetTouchToWordlPoint(transform.position.z) + grabOffset;
		}
	}

	void On_TouchUp(Gesture gesture) {
		if (isDragging && gesture.fingerIndex == fingerIndex) {
			StopDrag();
		}
	}

	/// <summary>
	/// Puts the node back where it started.
	/// </summary>
	public virtual void Reset() {
		transform.position = startPos;
	}

	public virtual void StartDrag() {
		isDragging = true;
		player.numActiveDragging++;
		GameState.firstTimeDragged = true;
	}

	public virtual void StopDrag() {
		isDragging = false;
		fingerIndex = -1;
		player.numActiveDragging = Mathf.Max(player.numActiveDragging - 1, 0);

		if (spriteRenderer != null && !spriteRenderer.isVisible) {
			Reset();
		}
	}

	/// <summary>
	/// Turns dragging on or off, showing the nubs only while the node can be dragged.
	/// </summary>
	public void ToggleDrag(bool value) {
		canDrag = value;
		foreach (SpriteRenderer nub in nubs) {
			nub.color = value ? nubStartColor : Util.SetAlpha(nubStartColor, 0f);
		}
	}
}
