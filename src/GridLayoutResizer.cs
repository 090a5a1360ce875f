/*
 * Keeps a GridLayoutGroup's cells sized to its RectTransform: when the rect width changes between
 * frames, cells are resized so constraintCount of them fit across the width for vertical
 * scrolling, or down the height for horizontal, keeping the current cell aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutResizer : MonoBehaviour 
{
	public Direction scrollDirection;
	float previousWidth = 0;
	float width = 0;

	void Start () 
	{
		Update();
	}
	
	public void Resize()
	{
		float width = this.gameObject.GetComponent<RectTransform>().rect.width;
		float height = this.gameObject.GetComponent<RectTransform>().rect.height;

		GridLayoutGroup layoutGroup = this.gameObject.GetComponent<GridLayoutGroup>();
		float rows = layoutGroup.constraintCount;
		float aspectRatio = layoutGroup.cellSize.x/layoutGroup.cellSize.y;

		if(scrollDirection == Direction.VERTICAL)
		{	
			// Width 500, padding 10 and 10, spacing 20 and 3 columns gives (500-20-40)/3 ≈ 146.7.
			float newWidth = (width - layoutGroup.padding.left - layoutGroup.padding.right - layoutGroup.spacing.x * (rows - 1))/rows;
			layoutGroup.cellSize = new Vector2(newWidth, newWidth/aspectRatio);
		}
		else if(scrollDirection == Direction.HORIZONTAL)	
		{
			float newHeight = (height - layoutGroup.padding.top - layoutGroup.padding.bottom - layoutGroup.spacing.y * (rows - 1))/rows;
			layoutGroup.cellSize = new Vector2(newHeight * aspectRatio, newHeight);
		}

		// Only width is tracked, so a height-only change does not trigger a resize.
		previousWidth = width;
	}

	void Update()
	{
		width = this.gameObject.GetComponent<RectTransform>().rect.width;

		if(width != previousWidth)
			Resize();
	}
}
