/*
 * Shows the level goal in one of three layouts chosen by level type: two counters for
 * COLORED_AND_TORCH, up to four colour counters for PAINT, and otherwise a single icon plus
 * counter. The full SetGoal stores its arguments in the static currentStatus, so any instance can
 * redraw the same goal through the object[] overload, and OnDestroy clears it. The first full
 * SetGoal on each instance may also tell the intro tutorial that the container has loaded.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class GoalContainer : MonoBehaviour
{
	public bool isInLevelPopover = false;

	public GameObject singleContainer;
	public GameObject doubleContainer;

	public GameObject singleYellow;
	public GameObject singleTorch;
	public GameObject singleHeart;
	public GameObject singleHoles;
	public GameObject singleSnow;
	public GameObject singleTrolls;
	public GameObject singleLamps;
	public GameObject singleScore;
	public GameObject singleSnowgies;

	public TextMeshProUGUI singleText;

	public TextMeshProUGUI doubleFirstText;
	public TextMeshProUGUI doubleSecondText;

	public GameObject paintContainer;
	public GameObject color1Container;
	public TextMeshProUGUI color1Text;
	public GameObject color1Tick;
	public GameObject color2Container;
	public TextMeshProUGUI color2Text;
	public GameObject color2Tick;
	public GameObject color3Container;
	public TextMeshProUGUI color3Text;
	public GameObject color3Tick;
	public GameObject color4Container;
	public TextMeshProUGUI color4Text;
	public GameObject color4Tick;
	public HorizontalLayoutGroup paintLayout;
	public AspectRatioFitter paintApectRatio;

	/// <summary>
	/// Holds, in order, level, first, totalFirst, second, totalSecond, third, totalThird, fourth,
	/// totalFourth; it is shared by all instances.
	/// </summary>
	public static object[] currentStatus;
	private bool onceTime = true;

	/// <summary>
	/// Ignores its argument and replays the last stored status; it does nothing until some instance
	/// has called the full overload.
	/// </summary>
	public void SetGoal(object[] status)
	{
		if(currentStatus != null)
		{
			SetGoal((LevelData)currentStatus[0], (int)currentStatus[1], (int)currentStatus[2], (int)currentStatus[3], (int)currentStatus[4], (int)currentStatus[5], (int)currentStatus[6], (int)currentStatus[7], (int)currentStatus[8]);
		}
	}

	/// <summary>
	/// The later counters default to -1 so single-goal callers can omit them.
	/// </summary>
	public void SetGoal(LevelData level, int first, int totalFirst, int second = -1, int totalSecond = -1, int third = -1, int totalThird = -1, int fourth = -1, int totalFourth = -1)
	{
		singleContainer.SetActive(level.type != LevelType.COLORED_AND_TORCH && level.type != LevelType.PAINT);
		doubleContainer.SetActive(level.type == LevelType.COLORED_AND_TORCH);
		paintContainer.SetActive(level.type == LevelType.PAINT);

		if(level.type == LevelType.COLORED_AND_TORCH)
		{
			doubleFirstText.text = first + "/" + totalFirst;
			doubleFirstText.enableWordWrapping = false;
			doubleSecondText.text = second + "/" + totalSecond;
			doubleSecondText.enableWordWrapping = false;
		}
		else if(level.type == LevelType.PAINT)
		{
			// Counts colours with a non-zero total; each colour whose total is 0 also has its
			// container hidden below.
			int colorsToDisplay = 0;

			if(totalFirst != 0)
				colorsToDisplay ++;
			if(totalSecond != 0)
				colorsToDisplay ++;
			if(totalThird != 0)
				colorsToDisplay ++;
			if(totalFourth != 0)
				colorsToDisplay ++;
			
			color1Container.SetActive(totalFirst != 0);
			// A reached colour hides its text and shows a tick, e.g. 5 of 5; this method never
			// switches tick or text back.
			if(first < totalFirst)
			{
				color1Text.text = first + "/" + totalFirst;
			}
			else
			{
				color1Tick.SetActive(true);
				color1Text.gameObject.SetActive(false);
			}

			color2Container.SetActive(totalSecond != 0);
			if(second < totalSecond)
			{
				color2Text.text = second + "/" + totalSecond;
			}
			else
			{
				color2Tick.SetActive(true);
				color2Text.gameObject.SetActive(false);
			}

			color3Container.SetActive(totalThird != 0);
			if(third < totalThird)
			{
				color3Text.text = third + "/" + totalThird;
			}
			else
			{
				color3Tick.SetActive(true);
				color3Text.gameObject.SetActive(false);
			}

			color4Container.SetActive(totalFourth != 0);
			if(fourth < totalFourth)
			{
				color4Text.text = fourth + "/" + totalFourth;
			}
			else
			{
				color4Tick.SetActive(true);
				color4Text.gameObject.SetActive(false);
			}

			// Padding and aspect ratio widen the paint panel as the colour count grows, with wider
			// ratios inside the level popover; a count of zero falls into the last branch like
			// four.
			if(paintApectRatio != null && paintLayout != null)
			{
				if(colorsToDisplay == 1)
				{
					paintLayout.padding.left = 0;
					paintLayout.padding.right = 6;
					paintApectRatio.aspectRatio = 2f;
				}
				else if(colorsToDisplay == 2)
				{
					paintLayout.padding.left = 9;
					paintLayout.padding.right = 15;
					paintApectRatio.aspectRatio = isInLevelPopover ? 3.33f : 2.92f;
				}
				else if(colorsToDisplay == 3)
				{
					paintLayout.padding.left = 9;
					paintLayout.padding.right = 15;
					paintApectRatio.aspectRatio = isInLevelPopover ? 4.7f : 3.94f;
				}
				else
				{
					paintLayout.padding.left = 15;
					paintLayout.padding.right = 13;
					// Spacing is set only in this branch, so it stays unchanged for one to three
					// colours.
					paintLayout.spacing = 7;
					paintApectRatio.aspectRatio = isInLevelPopover ? 5.4f : 4.2f;
				}
			}
		}
		else if(level.type == LevelType.SCORE)
		{
			// Score levels show the target total with group separators, e.g. 12500 as 12,500 in an
			// English culture, instead of a counter.
			singleText.text = totalFirst.ToString("N0");
			singleScore.SetActive(true);
			singleYellow.SetActive(false);
		}
		else
		{
			singleYellow.SetActive(level.type == LevelType.COLORED);
			singleTorch.SetActive(level.type == LevelType.TORCH);
			singleHeart.SetActive(level.type == LevelType.DROP_HEART);
			singleHoles.SetActive(level.type == LevelType.HOLES);
			singleSnow.SetActive(level.type == LevelType.FIGHT_THE_FREEZING);
			singleTrolls.SetActive(level.type == LevelType.TROLLS);
			singleLamps.SetActive(level.type == LevelType.TROLLS_CRYSTALS);
			singleSnowgies.SetActive(level.type == LevelType.SNOWGIE);
			singleScore.SetActive(false);
			
			singleText.text = first + "/" + totalFirst;
		}

		// Stored after drawing so the object[] overload can replay exactly these values.
		currentStatus = new object[9] { level, first, totalFirst, second, totalSecond, third, totalThird, fourth, totalFourth };
		// onceTime is per instance, so each new container can notify the tutorial once.
		if(onceTime)
		{
			onceTime = false;
			if(AppConfig.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro())
			{
				GameController.instance.introTutorial.GoalContainerLoaded();
			}
		}
	}

	/// <summary>
	/// Clearing means a later replay does nothing until a new goal is set.
	/// </summary>
	private void OnDestroy()
	{
		currentStatus = null;
	}
}
