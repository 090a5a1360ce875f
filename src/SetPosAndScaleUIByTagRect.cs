/*
 * Tracks a RectTransform found by tag, copying its viewport-derived position, its size and its
 * local scale every frame. The reference is found once and exposed through ReferenceRect.
 */
using UnityEngine;

public class SetPosAndScaleUIByTagRect : MonoBehaviour
{
	public string tagName;

	public RectTransform ReferenceRect { get { return referenceRect; } }

	private RectTransform _rectTransform;
	private RectTransform _canvasRectTransform;
	private RectTransform referenceRect;
	/// <summary>
	/// This is a reused scratch vector: it first holds the canvas size for positioning, then the
	/// reference's size for sizeDelta.
	/// </summary>
	private Vector2 canvasRect;
	private Vector3[] corners;

	void Start ()
	{
		_rectTransform = GetComponent<RectTransform>();
		_canvasRectTransform = (RectTransform)GetComponentInParent<Canvas>().transform;
		// The lookup runs only in Start, so an object given the tag later is never picked up.
		referenceRect = (RectTransform)GameObject.FindWithTag(tagName).transform;
		canvasRect = Vector2.zero;
	}

	void Update ()
	{
		canvasRect.x = _canvasRectTransform.rect.width;
		canvasRect.y = _canvasRectTransform.rect.height;
		_rectTransform.anchoredPosition = Vector2.Scale(Camera.main.WorldToViewportPoint(referenceRect.position), canvasRect);
		canvasRect.x = referenceRect.rect.width;
		canvasRect.y = referenceRect.rect.height;
		_rectTransform.sizeDelta = canvasRect;
		_rectTransform.localScale = referenceRect.localScale;
	}
}
