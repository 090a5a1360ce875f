/*
 * Slides a UI element's anchors between their starting values and those of maxPos as the slider
 * moves. For example, a normalized value of 0.5 puts both anchors halfway between the two.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveWithSlider : MonoBehaviour {
	public Slider slider;
	public RectTransform maxPos;
	private RectTransform rectTransform;
	private Vector2 maxAnchorMax;
	private Vector2 minAnchorMax;
	private Vector2 maxAnchorMin;
	private Vector2 minAnchorMin;

	void Start () {
		rectTransform = GetComponent<RectTransform>();
		minAnchorMax = rectTransform.anchorMax;
		minAnchorMin = rectTransform.anchorMin;

		maxAnchorMax = maxPos.anchorMax;
		maxAnchorMin = maxPos.anchorMin;
	}

	void Update () {
		rectTransform.anchorMax = Vector2.Lerp(minAnchorMax, maxAnchorMax, slider.normalizedValue);
		rectTransform.anchorMin = Vector2.Lerp(minAnchorMin, maxAnchorMin, slider.normalizedValue);
	}
}
