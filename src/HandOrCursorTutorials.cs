/*
 * At start shows the hand and hides the cursor, for whichever pair, UI images or sprite renderers,
 * is fully assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandOrCursorTutorials : MonoBehaviour
{
	public SpriteRenderer hand, cursor;
	public Image handImage, cursorImage;

	void Start()
	{		
		if(handImage != null && cursorImage != null)
		{
			handImage.enabled = true;
			cursorImage.enabled = false;
		}
		if(hand != null && cursor != null)
		{
			hand.enabled = true;
			cursor.enabled = false;
		}
	}
}
