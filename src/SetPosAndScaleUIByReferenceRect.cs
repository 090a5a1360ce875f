/*
 * Every frame, this UI rect is placed over a world-space RectTransform and given its width and
 * height.
 */
using UnityEngine;

public class SetPosAndScaleUIByReferenceRect : MonoBehaviour 
{

    public RectTransform referenceRect;
    private RectTransform _transform;
    private RectTransform _canvas;
	
	private void Start ()
	{
        _transform = (RectTransform)transform;
        _canvas = (RectTransform)GetComponentInParent<Canvas>().transform;
    }



	void Update ()
	{

        // Viewport coordinates from 0 to 1 are scaled by the canvas size. A point at (0.5, 0.5) on
        // a 1920×1080 canvas gives (960, 540) from the anchor.
        _transform.anchoredPosition = Vector2.Scale(Camera.main.WorldToViewportPoint(referenceRect.position), new Vector2(_canvas.rect.width, _canvas.rect.height));
        _transform.sizeDelta = new Vector2(referenceRect.rect.width, referenceRect.rect.height);

    }
}
