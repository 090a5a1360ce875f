/*
 * Moves a bomb around the playfield in response to "BombMoved" and "Tap" messages, and explodes it
 * when the bomb itself gets a short tap. Each target position is clamped to the game bounds, inset
 * by the bomb's radius, before the transform and the masked background's mask are both moved to
 * it. The drag flag is set by "BombMoved" and cleared by "FingerUp". OnMouseUpAsButton reads this
 * flag together with the OnMouseDown timestamp, so a press that was dragged, or held for 0.8
 * seconds or more, does not explode the bomb.
 */
using UnityEngine;

public class DraggableBomb : Bomb {
	
	public MaskedBackground maskedBackground;
	
	private bool drag = false;
	private bool enableDrag = true;
	[System.NonSerialized]
	public bool enableExplode = true;
	private bool mouseDown = false;
	private bool exploding = false;
	/// <summary>
	/// Unscaled time of the last OnMouseDown, so pauses or slow motion do not stretch the tap
	/// window.
	/// </summary>
	private float timeStamp = 0;

	private Transform _transform;

	private float minX;
	private float minY;
	private float maxX;
	private float maxY;

	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	protected override void Start () {
		base.Start();
		Messenger.AddListener<Vector3>("BombMoved", OnBombMoved);
		Messenger.AddListener<Vector3>("Tap", OnTap);
		Messenger.AddListener("FingerUp", OnFingerUp);

		if(SoundManager.Instance.GameSounds != null)
		{
			explosionSound = SoundManager.Instance.GameSounds.sunBlastExplodes;
		}

		Messenger.Broadcast("BombDrag");

		// The bounds are inset by the radius so the whole bomb stays inside; with min.x -5 and
		// radius 0.5, minX becomes -4.5.
		minX = GameController.instance.GameBounds.min.x + radius;
		minY = GameController.instance.GameBounds.min.y + radius;
		maxX = GameController.instance.GameBounds.max.x - radius;
		maxY = GameController.instance.GameBounds.max.y - radius;
	}
	
	void OnDestroy() {
		Messenger.RemoveListener<Vector3>("BombMoved", OnBombMoved);
		Messenger.RemoveListener<Vector3>("Tap", OnTap);
		Messenger.RemoveListener("FingerUp", OnFingerUp);
	}

	/// <summary>
	/// Any move message counts as a drag for the tap check, even when dragging is disabled.
	/// </summary>
	private void OnBombMoved(Vector3 newPosition) {
		drag = true;
		if (enableDrag) 
			MoveToPos(newPosition);
	}

	/// <summary>
	/// Each axis is clamped on its own; with minX -4.5 a request for x -6 lands at -4.5, and the
	/// mask follows the clamped point, not the requested one.
	/// </summary>
	private void MoveToPos(Vector3 newPosition)
	{
		if (newPosition.x < minX) {
			newPosition.x = minX;
		}
		else if (newPosition.x > maxX) {
			newPosition.x = maxX;
		}

		if (newPosition.y < minY) {
			newPosition.y = minY;
		}
		else if (newPosition.y > maxY) {
			newPosition.y = maxY;
		}

		_transform.position = new Vector3(newPosition.x, newPosition.y, _transform.position.z);
		maskedBackground.SetMaskPosition(newPosition, true);
	}

	void OnMouseDown() {
		mouseDown = true;
		timeStamp = Time.unscaledTime;
	}
	
	void OnTap(Vector3 newPosition) {
		// A tap elsewhere moves the bomb there, but not while the bomb itself is pressed or
		// already exploding.
		if (!mouseDown && !exploding && enableDrag) {
			MoveToPos(newPosition);
		}
	}
	
	void OnFingerUp() {
		drag = false;
	}

	void OnMouseUp() {
		mouseDown = false;
	}

	void OnMouseUpAsButton() {
		mouseDown = false;
		if (enableExplode && !drag && Time.unscaledTime - timeStamp < 0.8f) { // if it's just simple tap on the sun, not a drag
			exploding = true;
			ExplodeDelayed(0f);
			Messenger.Broadcast("BombDragFinished");
		}
	}

	/// <summary>
	/// Unlike MoveToPos, this neither clamps to the bounds nor checks enableDrag.
	/// </summary>
	public void MoveBombOnDemand(Vector3 newPosition)
	{
		_transform.position = new Vector3(newPosition.x, newPosition.y, _transform.position.z);
		maskedBackground.SetMaskPosition(newPosition, true);
	}

	public void EnableDrag(bool enable)
	{
		enableDrag = enable;
	}

	public void EnableExplode(bool enable)
	{
		enableExplode = enable;
	}
}
