/*
 * Shows the pre-level popover on the map for a selected level and starts or cancels play from it.
 * Show fills in the goal text, level name, summer or normal skin, goal art, stars, leaderboard and
 * pre-level power-ups. ShowGoalPanel then either triggers the animator or, at the lowest quality,
 * lays out the panel and fades it in directly. The play handlers copy the chosen power-ups and the
 * snowgies flag into static GameController fields and call the map controller after a short delay,
 * or open the lives popover when no lives remain. The closing and play-click flags keep closing
 * and playing from running twice.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System;
using ElmeNex;
using System.Collections.Generic;

public class LevelPopoverMap : LevelPopover
{
	public Button playButton;

	public Text objetiveMessage;
    public GameObject infinite;
    public Image goalImage;
	/// <summary>
	/// Goal sprite names under OnDemand/Sprites/Goals, indexed by SetGoalBackground; the switch in
	/// Show uses indexes 0 to 8, so the array needs at least nine entries.
	/// </summary>
	public string[] goalSprites;
    /// <summary>
    /// Parallel to goalSprites for branch levels; an empty entry makes SetGoalBackground fall back
    /// to the goalSprites name at the same index.
    /// </summary>
    public string[] summerGoalSprites;

	public GameObject closeParticles;
	public GameObject playParticles;

    public PreLevelPowerUps preLevelPowerUps;

    #region private variables

    /// <summary>
    /// Set by CloseButtonClickedMap and cleared in Show, so repeated close requests while the
    /// popover is going away are ignored.
    /// </summary>
    private bool closing;
    /// <summary>
    /// Blocks repeat play clicks; it is cleared only on the no-lives path, so the click can be
    /// retried after a refill.
    /// </summary>
    private bool playButtonAlreadyClicked;

    #endregion

    #region private functions

    protected override void Update()
    {
        // Escape is ignored while a map tutorial or the loading alert is up. If another popup was
        // opened over this one, the first Escape only clears popUpOverlayed and leaves this
        // popover open.
        if (Input.GetKeyDown(KeyCode.Escape) && !CastleTutorialsManager.anyMapTutorialActive && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            if (!popUpOverlayed)
            {
                CloseButtonClickedMap();
            }
            else
            {
                popUpOverlayed = false;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        goalImage = null;
    }

    /// <summary>
    /// Only this popover's own animator is handled: when it finishes, the animator is stopped, the
    /// ribbon is re-enabled and the popover is deactivated.
    /// </summary>
    protected override void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
        if (animator == _animator)
        {
            _animator.enabled = false;
            ribbon.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    #endregion

    #region public functions

    public void Show(LevelData level)
	{
        // Resets the close guard so a popover that was closed earlier can be closed again.
        closing = false;

        gameObject.SetActive(true);
        playButtonAnimator.enabled = false;
        playButtonParticles.SetActive(false);

        objetiveMessage.gameObject.SetActive(true);
        objetiveMessage.text = Localization.Instance.Get(Level.Instance.GetGoalDescription(level.type));
        // Level numbers are zero-based, so number 4 shows as level 5. The prefix is the localized
        // bonus word for branch levels and the level word otherwise.
        levelName.text = (level.branch > 0 ? Localization.Instance.Get("bonus") : Localization.Instance.Get("level")) + " " + (level.number + 1);

        // Branch levels get the summer skin, and each summer asset is applied only if it is set,
        // so the current sprite stays otherwise. The check reads the branch of
        // Level.Instance.SelectedLevel rather than the level argument.
        if (Level.Instance.SelectedLevel.branch > 0)
        {
            if (!string.IsNullOrEmpty(backgroundTopSummerSprite))
            {
                // Summer top pieces are loaded by name with _left and _right suffixes and drawn as
                // Simple images, while the normal top uses one sprite drawn Sliced on both sides.
                backgroundTopLeft.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_left");
                backgroundTopLeft.type = Image.Type.Simple;
                backgroundTopRight.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_right");
                backgroundTopRight.type = Image.Type.Simple;
            }

            if (backgroundSummer != null)
            {
                background.sprite = backgroundSummer;
                background.type = Image.Type.Simple;
                backgroundEffect.gameObject.SetActive(false);
            }

            if (snowHeapSummer != null)
            {
                snowHeap.sprite = snowHeapSummer;
            }

            ribbonImage.color = ribbonSummerColor;

            if (starEmptySummer != null)
            {
                starEmpty1.sprite = starEmptySummer;
                starEmpty2.sprite = starEmptySummer;
                starEmpty3.sprite = starEmptySummer;
            }
        }
        else
        {
            if (backgroundTopNormal != null)
            {
                backgroundTopLeft.sprite = backgroundTopNormal;
                backgroundTopLeft.type = Image.Type.Sliced;
                backgroundTopRight.sprite = backgroundTopNormal;
                backgroundTopRight.type = Image.Type.Sliced;
            }

            ribbonImage.color = ribbonColor;
            
            if (backgroundNormal != null && background != null)
            {
                background.sprite = backgroundNormal;
                background.type = Image.Type.Sliced;
                backgroundEffect.gameObject.SetActive(true);
            }

            if (snowHeapNormal != null)
            {
                snowHeap.sprite = snowHeapNormal;
            }

            if (starEmptyNormal != null)
            {
                starEmpty1.sprite = starEmptyNormal;
                starEmpty2.sprite = starEmptyNormal;
                starEmpty3.sprite = starEmptyNormal;
            }
        }

        goalImage.gameObject.SetActive(true);
		// Each goal type picks a sprite index, a vertical offset for the goal image as a fraction
		// of its height, and a snow-heap anchor; any type not listed uses index 5.
		switch (level.type)
		{
            case LevelType.DROP_HEART:
                SetGoalBackground(0, 0.1f, snowHeapHighAnchoredPosition, level.branch > 0);
                break;

            case LevelType.FIGHT_THE_FREEZING:
                SetGoalBackground(1,0.04f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;

            case LevelType.HOLES:
                SetGoalBackground(2,0.05f, snowHeapHighAnchoredPosition, level.branch > 0);
                break;

            case LevelType.TORCH:
                SetGoalBackground(3,0.07f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;

            case LevelType.TROLLS:
                SetGoalBackground(4,0.1f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;

            case LevelType.COLORED_AND_TORCH:
                SetGoalBackground(6,0.05f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;

            case LevelType.PAINT:
                SetGoalBackground(7,0.05f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;

            case LevelType.SNOWGIE:
                SetGoalBackground(8,-0.02f, snowHeapLowestAnchoredPosition, level.branch > 0);
                break;
					
            default:
                SetGoalBackground(5,0.05f, snowHeapLowAnchoredPosition, level.branch > 0);
                break;
		}

        // Stars are read for the selected level. star1 shows for one or more, star2 for two or
        // more and star3 for three, so 2 stars lights the first two.
        int stars = SaveManager.Instance.User.GetStars(Level.Instance.SelectedLevel.codifiedIndex);

        star1.SetActive(stars > 0);
        star2.SetActive(stars > 1);
        star3.SetActive(stars > 2);

        // Moving the ribbon to the first sibling draws it behind the other children under the same
        // parent.
        ribbonImage.transform.SetAsFirstSibling();

		leaderboard.Load(level.codifiedIndex);

		ShowGoalPanel();

        // The power-up selection is set up for this level here; PlayButtonClicked later reads
        // preLevelPowerUps.powerUpsSelected.
        preLevelPowerUps.Init(AppConfig.Instance.PreLevelPowerUpsAvailable, level);

        // Since && binds tighter than ||, this is true for branch 5 level 0, or for the snowgies
        // tutorial level when snowgies are enabled and SnowgiesTutorial is still 0. In either case
        // the close, no-highscores close and invite buttons are hidden only while the level has no
        // saved score.
        if (level.branch == 5 && level.number == 0 || Level.Instance.IsLevelTutorial(Tutorials.SNOWGIES, level.codifiedIndex) && AppConfig.Instance.Snowgies && SaveManager.Instance.User.GetIntProgressPref("SnowgiesTutorial", 0) == 0)
        {
            if (SaveManager.Instance.User.GetScore(level.codifiedIndex) <= 0)
            {
                closeButton.SetActive(false);
                closeNoHighscoresButton.SetActive(false);
                inviteButton.SetActive(false);
            }
        }

        // The invite button ends up hidden regardless of the branch above.
        inviteButton.SetActive(false);
    }

    /// <summary>
    /// Loads the goal sprite and positions the goal image and snow heap. With isBranch true,
    /// summerGoalSprites[index] is used unless it is an empty string. The goal image is raised by
    /// its own height times yOffset, so a 200-unit image with 0.1 sits 20 units up and with -0.02
    /// drops by 4. heapOffset becomes the snow heap's top anchor y.
    /// </summary>
    private void SetGoalBackground(int index, float yOffset, float heapOffset, bool isBranch)
    {
        RectTransform goalRect = goalImage.transform as RectTransform;
        RectTransform snowHeapRect = snowHeap.transform as RectTransform;

        // Set goal sprite
        goalImage.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Goals/" + (!isBranch ? goalSprites[index] : summerGoalSprites[index] == string.Empty ? goalSprites[index] : summerGoalSprites[index]));

        // Offset positions
        goalRect.anchoredPosition = Vector2.up * goalRect.rect.size.y * yOffset;
        snowHeapRect.anchorMax = new Vector2(snowHeapRect.anchorMax.x, heapOffset);
    }

    /// <summary>
    /// At normal quality the animator plays the Show trigger. At the lowest quality the animator is
    /// disabled and the layout is set by hand. When CheckShowHighscores returns true, the panel's
    /// second child and the ribbon move to x = -200 and the leaderboard's parent is shown;
    /// otherwise both sit at x = 0 and the leaderboard is hidden. The popover then fades in.
    /// </summary>
    public void ShowGoalPanel()
    {
        if (AppConfig.Instance.Quality != QualityLevel.LOWEST)
        {
            CheckShowHighscores();

            _animator.enabled = true;
            _animator.SetTrigger("Show");
        }
        else
        {
            _animator.enabled = false;
            if (CheckShowHighscores())
            {
                // GetChild(1) needs panelParent to have at least two children; only the x of the
                // anchored position changes.
                Vector2 position = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                position.x = -200f;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = position;
                position = (ribbon.transform as RectTransform).anchoredPosition;
                position.x = -200f;
                (ribbon.transform as RectTransform).anchoredPosition = position;

                leaderboard.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                Vector2 position = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                position.x = 0f;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = position;
                position = (ribbon.transform as RectTransform).anchoredPosition;
                position.x = 0f;
                (ribbon.transform as RectTransform).anchoredPosition = position;
                leaderboard.transform.parent.gameObject.SetActive(false);
            }

            // Ribbon scale is set directly because the animator does not run on this path.
            ribbonImage.transform.localScale = Vector3.one;

            StartCoroutine(FadePopover(0f, 1f));
        }
    }

    /// <summary>
    /// Lerps the CanvasGroup alpha over 0.15 seconds of frame time; from 0 to 1 it is about 0.5 at
    /// 0.075 s. SetScrollPosition is called before the loop and on every frame. The alpha is then
    /// forced to the exact target, and a fade to 0 deactivates the popover. A CanvasGroup must be
    /// on this object.
    /// </summary>
    private IEnumerator FadePopover(float fromAlpha, float toAlpha)
    {
		// Fades the popover

        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = fromAlpha;

        SetScrollPosition();

        float elapsedTime = 0f;

        while (elapsedTime < 0.15f)
        {
            SetScrollPosition();

            canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime/0.15f);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        canvasGroup.alpha = toAlpha;

		if(toAlpha == 0f)
		{
			gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// Invoked by name from the play handlers, so renaming it breaks those Invoke calls.
    /// UIController.Instance must be a MapUIController.
    /// </summary>
    private void DelayedPlay()
    {
        (UIController.Instance as MapUIController).DelayedPlay();
    }

    /// <summary>
    /// With lives left, records the level for analytics, replaces the static starting power-ups
    /// with this popover's selection, sets the snowgies flag and starts the level 0.1 s later
    /// through DelayedPlay. Without lives, it opens the lives popover, and a successful refill
    /// calls this method again with the same useSnowgies value.
    /// </summary>
    public void PlayButtonClicked(bool useSnowgies = false)
    {
        if (playButtonAlreadyClicked)
        {
            return;
        }

        playButtonAlreadyClicked = true;

        if (Singleton<LivesSystem>.Instance.Lives > 0)
        {
            LevelData level = Level.Instance.SelectedLevel;

            Level.lastPlayedLevelCodifiedIndex = level.AnalyticsCodifiedIndex();
            FTUELogsManager.Instance.LogFTUE("_play_pressed", level);

            AnalyticsManager.Instance.NavigationAction(useSnowgies ? "play_level_snowgies" : "play_level", "main_map", "level_" + level.AnalyticsCodifiedIndex(), string.Empty);

            // The static list is cleared first so power-ups from an earlier start do not carry
            // over.
            GameController.startingPowerUps.Clear();

            if (preLevelPowerUps.powerUpsSelected.Count > 0)
            {
                GameController.startingPowerUps.AddRange(preLevelPowerUps.powerUpsSelected);
            }

            GameController.playWithSnowgies = useSnowgies;

			SoundManager.Instance.PlayClickSound();
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);

            // Play particles are skipped at the lowest quality.
            playParticles.SetActive(AppConfig.Instance.Quality != QualityLevel.LOWEST);

            Invoke("DelayedPlay", 0.1f);
		}
        else
        {
            // The guard is released so the call from onLivesRefilled is not swallowed.
            // popUpOverlayed is set so that Update's Escape handling leaves this popover open
            // while the lives popup is on top; both callbacks clear it again.
            InAppsManager.context = "pre_game_store";
            playButtonAlreadyClicked = false;
            Action onLivesRefilled = () => { PlayButtonClicked(useSnowgies); popUpOverlayed = false; };
            Action onCancel = () => { popUpOverlayed = false; };
            popUpOverlayed = true;
            UIController.Instance.livesPopover.ShowLivesPopUp(true, onLivesRefilled, onCancel);
        }
    }

    /// <summary>
    /// Starts the level with snowgies without spending them: consumeSnowgies is turned off and
    /// SNOWGIES is broadcast as a selected power-up. Unlike PlayButtonClicked, it does not touch
    /// startingPowerUps, and its no-lives path passes no cancel callback and does not set
    /// popUpOverlayed.
    /// </summary>
    public void PlaySnowgiesFreeButtonClicked()
    {
        if (playButtonAlreadyClicked)
        {
            return;
        }

        playButtonAlreadyClicked = true;

        if(Singleton<LivesSystem>.Instance.Lives > 0)
        {
            AnalyticsManager.Instance.NavigationAction("play_level_snowgies_free", "main_map", "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
            Level.lastPlayedLevelCodifiedIndex = Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();

            GameController.consumeSnowgies = false; 
            Messenger.Broadcast<PowerUpType>("PowerUpSelected", PowerUpType.SNOWGIES);
            GameController.playWithSnowgies = true;

            SoundManager.Instance.PlayClickSound();
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);

            Invoke("DelayedPlay", 0.1f);
        }
        else
        {
            playButtonAlreadyClicked = false;
            Action onLivesRefilled = () => { PlaySnowgiesFreeButtonClicked(); };
            UIController.Instance.livesPopover.ShowLivesPopUp(true, onLivesRefilled, null);
        }
    }

    /// <summary>
    /// At normal quality the hide goes through UIController.PopoverAction with Hide. At the lowest
    /// quality the overlay is hidden at once, and the popover fades out over 0.15 s and deactivates
    /// itself at the end.
    /// </summary>
    public void CloseButtonClickedMap()
    {
        if (closing)
            return;

        closing = true;
        showPlayAnimator = false;
        playButtonAnimator.enabled = false;
        playButtonParticles.SetActive(false);

        if (AppConfig.Instance.Quality != QualityLevel.LOWEST)
        {
            UIController.PopoverAction(false, Hide, UISound.CANCEL);
        }
        else
        {
            StartCoroutine(FadePopover(1f, 0f));
            Overlay.Instance.Hide();
            SoundManager.Instance.PlayCancelSound();
        }
    }

    public void InviteButtonClickedMap()
    {
        // Marks an overlaid popup so that the next Escape in Update is consumed instead of closing
        // this popover.
        popUpOverlayed = true;
        UIController.Instance.InviteFriendsButtonClicked();
    }

    public void TransferScore()
    {
    }

    public void PlayWinContinueAnimation()
    {
    }

	public void FixInviteButtonScale()
	{
	}
    #endregion
}
