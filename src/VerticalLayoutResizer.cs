/*
 * Keeps a layout element's preferred height at width divided by aspectRatio, recomputing only when
 * the width changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalLayoutResizer : MonoBehaviour
{
	public float aspectRatio;

	private float previousWidth;

	public void Resize()
	{
		float width = base.GetComponent<RectTransform>().rect.width;
		// For example, a width of 900 with aspectRatio 1.5 gives a height of 600.
		float preferredHeight = width / this.aspectRatio;
		base.GetComponent<LayoutElement>().preferredHeight = preferredHeight;
		base.transform.localScale = Vector2.one;
	}

	private void Update()
	{
		float width = base.GetComponent<RectTransform>().rect.width;
		if (width != this.previousWidth)
		{
			this.previousWidth = width;
			this.Resize();
		}
	}
}
