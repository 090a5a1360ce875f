/*
 * Runs the one-off tutorials on the castle map: a branches tutorial that leads to level 1 of
 * branch 5 and its play button, a chest tutorial for the chest in cofre, and a snowgies tutorial
 * started from a level selection. Start runs the check at once if the menu was already shown, or
 * after the "CoverAnimationEnded" message. CheckShowTutorial launches either the branches tutorial
 * or the chest tutorial, never both. While a tutorial runs, the static anyMapTutorialActive and
 * MapController.blockMapButtons are set and the map ScrollRect is disabled; PlayBranchLevel and
 * OnTreasureChestHidden clear them. Camera zooms go through AnimateCamera, with the pre-zoom
 * position kept for ZoomOutChest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CastleTutorialsManager : MonoBehaviour 
{
	public TutorialPopover tutorialPopover;
	public Text info;
	public GameObject chestIcon;
	public GameObject pedestalTap;
	public GameObject playButton;
	public GameObject selectSnowgiesIcon;
	public GameObject snowgiesSelectedIcon;

	public MapUIController mapUIController;

	public ScrollRect scrollRectCamera;

	public TreasureChest cofre;

	/// <summary>
	/// Static, so other scripts can read it without a reference to this instance; each launch path
	/// sets it and PlayBranchLevel or OnTreasureChestHidden clears it.
	/// </summary>
	public static bool anyMapTutorialActive = false;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null while no manager is alive.
	/// </summary>
	public static CastleTutorialsManager Instance { get; private set; }

	/// <summary>
	/// Local positions the map camera is animated to for the branch and chest tutorials;
	/// ipadZoomOffset is added to each at launch.
	/// </summary>
	public Vector3 branchZoomPosition = new Vector3(4.2f, 14.6f, 78.0f);
	public Vector3 chestZoomPosition  = new Vector3(5.1f, 17.3f, 79.9f);

	/// <summary>
	/// Rescaled in Awake from the screen aspect; it is added to the zoom targets and subtracted
	/// from the world positions passed to tutorialPopover.UseMask.
	/// </summary>
	public Vector3 ipadZoomOffset = new Vector3(6f, 0f, 0f);

	/// <summary>
	/// Camera local position saved just before the latest zoom-in; each launch overwrites it and
	/// ZoomOutChest animates back to it.
	/// </summary>
	private Vector3 previousCameraPosition;
	public float zoomInTime = 0.5f;
	public AnimationCurve zoomAnimation;

	void Awake()
	{
		Instance = this;

		// forget this in case a app is re-initialized
		anyMapTutorialActive = false;

		Messenger.AddListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);

		// Each component of the inspector offset goes through CameraSizeController.GetParamValue
		// with the main camera's current aspect; this runs once, so later aspect changes are not
		// applied.
		ipadZoomOffset = new Vector3(
			CameraSizeController.GetParamValue(Camera.main.aspect, 0f, ipadZoomOffset.x),
			CameraSizeController.GetParamValue(Camera.main.aspect, 0f, ipadZoomOffset.y),
			CameraSizeController.GetParamValue(Camera.main.aspect, 0f, ipadZoomOffset.z));
	}

	void Start () 
	{
		// Otherwise the check waits for the cover animation, but scrolling is locked right away
		// when a tutorial is due, so the map cannot be dragged in the meantime.
		if(MenuController.menuShowed) 
			CheckShowTutorial();
		else 
		{
			Messenger.AddListener("CoverAnimationEnded", CheckShowTutorial);
			if(WillShowTutorial()) BlockCameraScroll();
		}
	}

	void OnDestroy()
	{
		Instance = null;
		Messenger.RemoveListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);
		// The chest listeners are added only by LaunchOpenChestTutorial, and each is normally
		// removed by its own handler.
		Messenger.RemoveListener("OpenTreasureChest", OnOpenTreasureChest);
		Messenger.RemoveListener("TreasureChestHidden", OnTreasureChestHidden);
	}

	private void CheckShowTutorial()
	{
		// Unsubscribes first, so the check runs once even when the message triggered it.
		Messenger.RemoveListener("CoverAnimationEnded", CheckShowTutorial);
		// The chest tutorial is only considered when the branches tutorial is not due.
		if(ShowBranchTutorial())
		{
			BlockCameraScroll();
			MapController.blockMapButtons = true;
			StartCoroutine(LaunchBranchesTutorial());
		}
		else if(ShowChestTutorial())
		{
			BlockCameraScroll();
			MapController.blockMapButtons = true;
			Invoke("LaunchOpenChestTutorial", 0.5f);
		}
	}

	public void BlockCameraScroll()
	{
		// Scrolls to the bottom (0) before disabling; UnlockCameraScroll only re-enables scrolling
		// and does not restore the position.
		scrollRectCamera.verticalNormalizedPosition = 0;
		scrollRectCamera.enabled = false;
	}

	public void UnlockCameraScroll()
	{
		scrollRectCamera.enabled = true;
	}

	public bool WillShowTutorial()
	{
		// Used by Start to lock scrolling before the cover animation ends.
		return ShowBranchTutorial() || ShowChestTutorial();
	}

	public bool ShowBranchTutorial()
	{
		// Due only while MaxLevel is exactly 5 and the "BranchesTutorial" progress pref is still
		// 0.
		return SaveManager.Instance.User.MaxLevel == 5	
			&& SaveManager.Instance.User.GetIntProgressPref("BranchesTutorial") == 0;
	}

	public bool ShowChestTutorial()
	{
		// Runs once per chest, only after the bonus level before it (number 0 of branch 5) has a score.
		return SaveManager.Instance.User.GetIntProgressPref(cofre.id) == 0
				&& SaveManager.Instance.User.GetScore(new Level.LevelIndex(0, 5).CodifiedIndex) > 0;
	}

	/// <summary>
	/// The snowgies case matches when the selected level's codified index is one past the level
	/// where snowgies unlock (unlock at 11 triggers on 12), its pref is 0 and AppConfig enables
	/// snowgies. It is checked before the branch case, so it wins when both match.
	/// </summary>
	private void OnLevelSelected(Level.LevelIndex levelIndex)
	{
		// snowgies unlock tutorial
		if(Level.Instance.UnlockPowerupInLevel(PowerUpType.SNOWGIES) + 1 == levelIndex.CodifiedIndex 
			&& SaveManager.Instance.User.GetIntProgressPref("SnowgiesTutorial") == 0
			&& AppConfig.Instance.Snowgies)
		{
			anyMapTutorialActive = true;
			// After a 1.2 s delay the overlay appears, and the level popover's own play button is
			// disabled while this flow runs.
			Invoke("LaunchPlayLevelWithSnowgiesTutorial", 1.2f);

			// deactivate play button
			(mapUIController.levelPopover as LevelPopoverMap).playButton.enabled = false;
		}
		else if(levelIndex.Branch == 5 && levelIndex.Number == 1 
				&&  SaveManager.Instance.User.MaxLevel == 5 
				&& SaveManager.Instance.User.GetIntProgressPref("BranchesTutorial") == 0)
		{
			// Level 1 of branch 5 selected while the branches tutorial is still due; this is the
			// node BranchesTutorialLevelClicked clicks.
			anyMapTutorialActive = true;
			Invoke("LaunchPlayBranchLevelTutorial", 1.2f);
		}
	}

	private IEnumerator LaunchBranchesTutorial()
	{
		// Starts half a second after the check, and the flag is set only after this wait.
		yield return new WaitForSeconds(0.5f);
		anyMapTutorialActive = true;
		LevelNode node = MapController.instance.GetNode(new Level.LevelIndex(1, 5));
		previousCameraPosition = MapController.instance.mapCamera.transform.localPosition;
		StartCoroutine(AnimateCamera((branchZoomPosition + ipadZoomOffset), zoomInTime));

		pedestalTap.SetActive(false);
		playButton.SetActive(false);
		selectSnowgiesIcon.SetActive(false);
		snowgiesSelectedIcon.SetActive(false);

		info.text = Localization.Instance.Get("branches_tuto_step1");
		scrollRectCamera.verticalNormalizedPosition = 0;
		UIController.PopoverAction(null, delegate
			{
				// The mask sits on the branch-5 level-1 node, shifted by the same offset that was
				// added to the zoom target.
				tutorialPopover.UseMask(node.transform.position - ipadZoomOffset);
				tutorialPopover.Show();
			}
		);

		// When the last won level had number 4, the pedestal tap hint appears two seconds later
		// instead of at once.
		if(MapController.LevelWon.Number == 4)
			yield return new WaitForSeconds(2);

		pedestalTap.SetActive(true);
	}

	public void BranchesTutorialLevelClicked()
	{
		Level.LevelIndex levelIndex = new Level.LevelIndex(1, 5);
		FTUELogsManager.Instance.LogFTUE("_preview_displayed", Level.Instance.GetLevel(levelIndex.Number, levelIndex.Branch));
		UIController.PopoverAction(null, tutorialPopover.Hide);
		
		// Clicks the node's ResizableMapButton from code with argument true, so the flow continues
		// as if the player had tapped it.
		MapController.instance.GetNode(levelIndex).instantiatedButton.GetComponent<ResizableMapButton>().OnClick(true);
	}

	private void LaunchPlayBranchLevelTutorial()
	{
		// Hides the text by disabling its component instead of changing its content.
		info.enabled = false;
		pedestalTap.SetActive(false);
		chestIcon.SetActive(false);
		playButton.SetActive(true);
		selectSnowgiesIcon.SetActive(false);
		UIController.PopoverAction(null, tutorialPopover.Show);
	}

	public void PlayBranchLevel()
	{
		// Starts the level as a normal play press with argument false, then clears the tutorial
		// flag and unlocks map scrolling and buttons.
		UIController.PopoverAction(null, tutorialPopover.Hide);
		(UIController.Instance.levelPopover as LevelPopoverMap).PlayButtonClicked(false);
		anyMapTutorialActive = false;
		UnlockCameraScroll();
		MapController.blockMapButtons = false;
	}


	private void LaunchPlayLevelWithSnowgiesTutorial()
	{
		info.text = Localization.Instance.Get("branches_tuto_step2");
		// Moves the text 242 UI units down from its current spot; the shift is relative, so a
		// second call lowers it again.
		var rectPosition= info.rectTransform.anchoredPosition;
		rectPosition.y -= 242f;
		info.rectTransform.anchoredPosition = rectPosition;
		pedestalTap.SetActive(false);
		chestIcon.SetActive(false);
		playButton.SetActive(false);
		selectSnowgiesIcon.SetActive(true);
		snowgiesSelectedIcon.SetActive(false);
		UIController.PopoverAction(null, tutorialPopover.Show);
	}

	/// <summary>
	/// The select icon is positioned from its ReferenceRect, and the PreLevelPowerUpElement on that
	/// rect is selected as if it had been tapped.
	/// </summary>
	public void SnowgiesSelected()
	{
		playButton.SetActive(true);
		selectSnowgiesIcon.SetActive(false);
		snowgiesSelectedIcon.SetActive(true);

		// select tapped snowgies powerup
		selectSnowgiesIcon.GetComponent<SetPosAndScaleUIByTagRect>().ReferenceRect
			.GetComponent<PreLevelPowerUpElement>().Select();
	}

	private void LaunchOpenChestTutorial()
	{
		anyMapTutorialActive = true;
		// Same as BlockCameraScroll, done inline.
		scrollRectCamera.verticalNormalizedPosition = 0;
		scrollRectCamera.enabled = false;
		previousCameraPosition = MapController.instance.mapCamera.transform.localPosition;
		StartCoroutine(AnimateCamera((chestZoomPosition + ipadZoomOffset), zoomInTime));
		info.text = Localization.Instance.Get("open_chest_tuto_step1");
		pedestalTap.SetActive(false);
		chestIcon.SetActive(true);
		playButton.SetActive(false);
		selectSnowgiesIcon.SetActive(false);
		snowgiesSelectedIcon.SetActive(false);
		UIController.PopoverAction(null, delegate
			{
				Vector3 pos = cofre.transform.position;
				// The mask goes 7 units below the chest and to its left by 2 plus an
				// aspect-dependent amount from GetParamValue, before the ipadZoomOffset
				// correction.
				pos.x -= 2 + CameraSizeController.GetParamValue(Camera.main.aspect, 0f, 3f);
				pos.y -= 7;
				tutorialPopover.UseMask(pos - ipadZoomOffset);
				tutorialPopover.Show();
			}
		);
		// Unsubscribed in their own handlers.
		Messenger.AddListener("OpenTreasureChest", OnOpenTreasureChest);
		Messenger.AddListener("TreasureChestHidden", OnTreasureChestHidden);

		FTUELogsManager.Instance.LogFTUE("_chest_tutorial_displayed", Level.Instance.SelectedLevel);
	}

	public void ZoomOutChest()
	{
		// Animates back to the position stored by the most recent launch.
		StartCoroutine(AnimateCamera(previousCameraPosition, zoomInTime));
	}

	private void OnOpenTreasureChest()
	{
		Messenger.RemoveListener("OpenTreasureChest", OnOpenTreasureChest);
		FTUELogsManager.Instance.LogFTUE("_chest_tutorial_tap",Level.Instance.SelectedLevel);
	}

	private void OnTreasureChestHidden()
	{
		Messenger.RemoveListener("TreasureChestHidden", OnTreasureChestHidden);
		// Closing the chest ends the chest tutorial: the next level summary is shown and the map
		// is unlocked again.
		MapController.instance.ShowNextLevelSummary();
		FTUELogsManager.Instance.LogFTUE("_chest_tutorial_collect_pressed", Level.Instance.SelectedLevel);
		anyMapTutorialActive = false;
		UnlockCameraScroll();
		MapController.blockMapButtons = false;
	}

	private IEnumerator AnimateCamera(Vector3 toPos, float animationTime)
	{
		float elapsedTime = 0;
		// The start point is the camera's position at the moment the coroutine begins.
		Vector3 previousPosition = MapController.instance.mapCamera.transform.localPosition;
		while(elapsedTime <= animationTime)
		{
			elapsedTime += Time.deltaTime;
			// Progress is elapsed/animationTime shaped by zoomAnimation; with zoomInTime 0.5 and
			// 0.02 s frames, the curve is sampled at 0.04, 0.08 and so on, for about 25 frames.
			MapController.instance.mapCamera.transform.localPosition = Vector3.Lerp(previousPosition, toPos, zoomAnimation.Evaluate(elapsedTime / animationTime));
			yield return null;
		}
		// The last loop step can sample past 1, so the camera is then set exactly on the target.
		MapController.instance.mapCamera.transform.localPosition = toPos;
	}
}
