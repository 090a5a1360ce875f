/*
 * Popover that shows the current level's goal: on enable it picks a goal sprite and vertical nudge
 * by level type, sets a localized message and fits the panel to the camera aspect. Init gives each
 * child image its own clip material and hides the message, which IntroParticleHeightChanged then
 * reveals as a particle height sweeps across them. The initial reminder closes on touch or a
 * delayed Hide; later showings use the win message and PlayWinAnimation, whose end broadcasts
 * GameWinSequenceFinished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GoalReminderPopover : Popover, IPointerDownHandler
{	
	public RectTransform panel;
	public Image goalImage;
	public Text goalMessage;
	public Material clipMaterial;
	public Material textAlphaMaterial;

	public string[] goalSprites;
	public string[] summerGoalSprites;

	private List<Image> childImages;
	bool isInitialReminder;

	public void OnPointerDown(PointerEventData eventData)
	{
		// Only the initial reminder closes on touch, and the pending delayed Hide is cancelled so
		// it does not fire again.
		if(isInitialReminder)
		{
			CancelInvoke("Hide");
			Hide();
			isInitialReminder = false;
		}
	}

	public override void Init()
	{
		base.Init();

		isInitialReminder = true;

		childImages = new List<Image>(GetComponentsInChildren<Image>());
		// Walks backwards so RemoveAt does not skip entries; the popover's own image is left out.
		for(int i = childImages.Count - 1; i >= 0; i --)
		{
			if(childImages[i].gameObject == this.gameObject)
				childImages.RemoveAt(i);
			else
			{
				// Each image gets its own material instance so its _VerticalOffset can be set
				// independently.
				childImages[i].material = Instantiate(clipMaterial);
				childImages[i].material.SetFloat("_VerticalOffset", 1);
			}
		}

		// The message also gets its own material copy, with alpha starting at 0.
		goalMessage.material = Instantiate(textAlphaMaterial);
		Color color = goalMessage.material.color;
		color.a = 0f;
		goalMessage.material.color = color;

		this.gameObject.SetActive(true);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		_animator.enabled = false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Each type maps to a goalSprites index and a y nudge; unlisted types use index 5.
		switch(Level.Instance.SelectedLevel.type)
		{
			case LevelType.DROP_HEART:
				SetGoalBackground(0, 6, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.FIGHT_THE_FREEZING:
				SetGoalBackground(1, -8, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.HOLES:
				SetGoalBackground(2, 6, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.TORCH:
				SetGoalBackground(3, 0, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.TROLLS:
				SetGoalBackground(4, -8, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.COLORED_AND_TORCH:
				SetGoalBackground(6, -8, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.PAINT:
				SetGoalBackground(7, 0, Level.Instance.SelectedLevel.branch > 0);
				break;
			case LevelType.SNOWGIE:
				SetGoalBackground(8, -15f, Level.Instance.SelectedLevel.branch > 0);
				break;
			default:
				SetGoalBackground(5, 0, Level.Instance.SelectedLevel.branch > 0);
				break;
		}

		// Appends _win to the goal description key once the initial reminder is over.
		goalMessage.text = Localization.Instance.Get(Level.Instance.GetGoalDescription(Level.Instance.SelectedLevel.type) + (isInitialReminder ? string.Empty : "_win"));

		panel.offsetMax = Vector2.zero;
		panel.offsetMin = Vector2.zero;
		panel.offsetMin = new Vector2(panel.offsetMin.x, CameraSizeController.GetParamValue(Camera.main.aspect, 0f, 20f));
	}

	public void IntroParticleHeightChanged(float particleHeight)
	{
		if(!initialized)
			return;

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[1].y is
		// the top edge and corners[0].y the bottom.
		Vector3[] corners = new Vector3[4];
		for(int i = 0; i < childImages.Count; i ++)
		{
			childImages[i].rectTransform.GetWorldCorners(corners);
			childImages[i].material.SetFloat("_VerticalOffset", MathUtils.RemapClamped(particleHeight, corners[1].y, corners[0].y, 1f, 0f));
		}

		goalMessage.rectTransform.GetWorldCorners(corners);
		Color resultColor = goalMessage.material.color;
		resultColor.a = MathUtils.RemapClamped(particleHeight, corners[1].y, corners[0].y, 0f, 1f);
		goalMessage.material.color = resultColor;
	}

	public override void Hide()
	{
		base.Hide();
		isInitialReminder = false;
		GameController.instance.StartPinPivotGlowIncremental(0.1f, 0f);
	}
	/// <summary>
	/// Invoked by name so OnPointerDown can cancel it with CancelInvoke.
	/// </summary>
	public void HideDelayed(float delay)
	{
		Invoke("Hide", delay);
	}

	public void PlayWinAnimation()
	{
		if(_animator == null)
			_animator = GetComponent<Animator>();

		this.gameObject.SetActive(true);
		_animator.enabled = true;
		_animator.Play("Win");

		GameController.instance.gameWinSequence.LaunchSnowflakes();
	}

	public void WinAnimationEnded()
	{
		Messenger.Broadcast("GameWinSequenceFinished");
	}

	private void SetGoalBackground(int index, float yOffset, bool isBranch)
	{
		RectTransform rect = goalImage.transform as RectTransform;
		// On branch levels the summer sprite is used unless its entry is empty, in which case the
		// regular one is used.
		goalImage.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Goals/" + (isBranch ? (summerGoalSprites[index] == string.Empty ? goalSprites[index] : summerGoalSprites[index]) : goalSprites[index]));
		// The offset is added, not assigned, so each OnEnable shifts the image again.
		rect.anchoredPosition += new Vector2(0f, yOffset);
	}
}
