/*
 * On Start, scales the first child uniformly by the factor MathUtils.Remap derives from this
 * RectTransform's height, the 0..heightAtCorrectSize range and the child's current x scale.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class CanvasMeshResizer : MonoBehaviour {

	public float heightAtCorrectSize;

	void Start () {
		RectTransform rect = GetComponent<RectTransform>();
		transform.GetChild(0).localScale = Vector3.one * MathUtils.Remap(rect.rect.height, 0f, heightAtCorrectSize, 0f, transform.GetChild(0).localScale.x);
	}
}
