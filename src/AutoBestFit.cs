/*
 * Runs once at start to scale the best-fit maximum font size of Text components to the current
 * screen, then removes itself. It adjusts either its own Text or every child Text, inactive ones
 * included. The scale blends width and height ratios by weigth.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class AutoBestFit : MonoBehaviour
{
	public bool allChildrenMode = false;

	[Range(1,4096)]
	public float workingWidthPx;
	[Range(1,4096)]
	public float workingHeightPx;

	Text myTextComponent = null;
	Text[] textComponents = null;

	[Range(0f,1f)]
	public float weigth = 1f;

	/// Initialize some values.
	void Reset()
	{
		workingWidthPx = 1280;
		workingHeightPx = 768;
		weigth = 1f;
	}

	/// Check all texts and resize them if needed then it destroy this instance.
	void Start ()
	{
		if(!allChildrenMode)
		{
			myTextComponent = GetComponent<Text>();
			if(myTextComponent != null && myTextComponent.resizeTextForBestFit)
			{
				// For a 1920x1080 screen, working size 1280x768 and weigth 1, the factor is
				// 1080/768 = 1.40625, so a max size of 40 becomes 56.25, floored to 56. With
				// weigth 0 the factor is 1920/1280 = 1.5.
				float scaleFactor = Screen.width / workingWidthPx * (1-weigth) + Screen.height / workingHeightPx * weigth;

				// Lowering the minimum to 1 lets best fit shrink text as far as needed. The new
				// maximum is clamped to the range 1 to 300.
				myTextComponent.resizeTextMinSize = 1;
				myTextComponent.resizeTextMaxSize = Mathf.FloorToInt( Mathf.Clamp(myTextComponent.resizeTextMaxSize * scaleFactor, 1f, 300f) );
			}
		}
		else
		{
			textComponents = GetComponentsInChildren<Text>(true);
			if(textComponents != null && textComponents.Length > 0)
			{
				float scaleFactor = Screen.width / workingWidthPx * (1-weigth) + Screen.height / workingHeightPx * weigth;

				for(int i=0, iMax=textComponents.Length; i<iMax; ++i)
				{
					if(textComponents[i].resizeTextForBestFit)
					{
						textComponents[i].resizeTextMinSize = 1;
						textComponents[i].resizeTextMaxSize = Mathf.FloorToInt( Mathf.Clamp(textComponents[i].resizeTextMaxSize * scaleFactor, 1f, 300f) );
					}
				}
			}
		}

		// Removes only this component, not the GameObject, so the sizes are scaled once.
		Destroy(this);
	}
}
