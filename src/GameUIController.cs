/*
 * Runs the in-game UI for a level: the pause/settings popover, the level-finished summary, retry
 * and exit, the lives popover, the undo screen and the recording indicator. Most buttons pass a
 * delegate to PopoverAction, and that delegate uses _levelWon and the current lives count to
 * choose between DelayedExit, which loads "Castle_Zone_Water", and DelayedRetry, which reloads
 * "GameLandscape". ShowLevelFinished sets _levelWon, which the summary buttons read later. The
 * continueButtonAlreadyClicked flag blocks repeat presses until a lose path opens the lives
 * popover. Messenger listeners added in Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ElmeNex.Core;

public class GameUIController : UIController
{

    public Popover lifeLostScreen;
    public UndoScreen undoScreen;
    public Canvas gameCanvas;
    public Animator extraBallSignAnimator;
    public GameObject bonusScore;
    public Camera mainCamera;
    public Camera perspectiveCamera;
    public Button settingsButton;
    public GameObject recordingIndicator;
    /// <summary>
    /// Set by ShowLevelFinished and read by the summary buttons and DelayedRetry to pick win or
    /// lose analytics labels.
    /// </summary>
    private bool _levelWon;
    private int _numStars;
    /// <summary>
    /// continueButtonAlreadyClicked blocks a second press of continue, retry or close, and only the
    /// paths that open the lives popover clear it. retrySettings is set by RetryInGame and stays
    /// set, so DelayedRetry reports the retry as coming from settings.
    /// </summary>
    bool continueButtonAlreadyClicked = false, retrySettings = false;
    /// <summary>
    /// Recorded in Start so PauseButtonClicked can ignore pause presses during the first second of
    /// a tutorial level.
    /// </summary>
    float timeStart = 0f;

    protected Popover _touch3DPopover;
    public Touch3DPopover touch3DPopover {
        get {
            // Created from a prefab on first access and cached. The `as` cast yields null if the
            // created popover is not a Touch3DPopover.
            if (_touch3DPopover == null) {
                _touch3DPopover = Popover.InstantiatePopover("Touch3DPopover", "Popovers", Vector3.zero);
            }
            return _touch3DPopover as Touch3DPopover;
        }
    }

    protected Popover _replayKitPopover;
    public Popover replayKitPopover {
        get {
            if (_replayKitPopover == null) {
                _replayKitPopover = Popover.InstantiatePopover("ReplayKitPopover", "Popovers", Vector3.zero);
            }
            return _replayKitPopover;
        }
    }

    protected override void Start()
    {
        base.Start();

        timeStart = Time.time;

        // Both listeners are removed in OnDestroy with the same delegates.
        Messenger.AddListener("SettingsPopoverClosed", OnClosePauseButtonClicked);
        Messenger.AddListener("LivesPopoverClosed", this.CloseLivesPopover);

        GameController.instance.replayKitController.OnErrorRecordingEvent.AddListener(OnErrorRecordingEvent);
    }

    private void Update()
    {
        // Escape, which is also the Android back button, opens pause only when no overlay is up,
        // the settings button is interactable and the alerts loading popover is hidden.
        if (Input.GetKeyDown(KeyCode.Escape) && !Overlay.Instance.IsShowed && settingsButton.interactable && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            PauseButtonClicked();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("SettingsPopoverClosed", OnClosePauseButtonClicked);
        Messenger.RemoveListener("LivesPopoverClosed", this.CloseLivesPopover);

        // Clears the static instance so it no longer points at this destroyed controller.
        UIController.Instance = null;
    }

    public void ShowLevelFinished(bool levelWon, int numStars, LoseType loseType = LoseType.NO_MORE_BALLS, bool bonus = false)
    {
        _levelWon = levelWon;
        _numStars = numStars;

        Overlay.Instance.Show();

        ((LevelPopoverLandscape)levelPopover).Show(levelWon, numStars, loseType, bonus);

        // Balls are removed after the summary is shown, so nothing keeps playing behind it.
        GameController.instance.DestroyAllBalls();

		LevelData data = Level.Instance.SelectedLevel;
		FTUELogsManager.Instance.LogFTUE("_end_summary",data);
    }

    public void PauseButtonClicked()
    {
		Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		// On a tutorial level, a press 0.6 s after Start gives 0.6 < 1 and is ignored, while a
		// press at 1.2 s goes on.
		if(levelTutorial != Tutorials.NONE && ((Time.time - timeStart) < 1f)){
			return;
		}
        // Controls are disabled only when the popover really opens. The matching re-enable happens
        // in OnClosePauseButtonClicked, through the "SettingsPopoverClosed" message.
        if (!GameMode.GameWon() && !Overlay.Instance.IsShowed )
        {
            // Input is disabled only when the settings popover opens, since its close turns it back on.
            Messenger.Broadcast<bool>("EnableControl", false);
            PopoverAction(true, delegate {
                settingsPopover.Show(true);
            }, UISound.CLICK);
        }
        // This runs even when the popover did not open. OnClosePauseButtonClicked turns the flare
        // back on.
        GameController.instance.cannon.SetFlare(false);
    }

    public void GiveUpButtonClicked()
    {
        // The analytics context is the remaining goals percentage as text.
        string context = GameController.instance.gameMode.GetRemainingGoalsPercentage().ToString();

        AnalyticsManager.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "quit", context, GameController.instance.cannon.RemainingBalls().ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
        AnalyticsManager.Instance.NavigationAction("quit_settings_ingame", "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "main_map");


        settingsPopover.Hide();
        SoundManager.Instance.PlayClickSound();

        Messenger.Broadcast<bool>("CannonLoseFocus", true);

        // Without any infinite lives, and once firstBall is false, the lost-life screen is shown
        // and the exit waits 1.5 s so the screen can be seen. Otherwise the exit happens after
        // 0.35 s.
        if (!LivesSystem.HasInfiteLivesForever && !LivesSystem.Instance.HasInfiteLives && !GameController.instance.firstBall)
        {
            if (lifeLostScreen != null)
            {
                lifeLostScreen.Show();
            }
            // Invoke looks the method up by its string name, so renaming DelayedExit breaks this
            // call without a compile error.
            this.Invoke("DelayedExit", 1.5f);

            // When lives reach 0, the game start counter is sent with "out_of_lives" and then
            // reset to 0.
            if (LivesSystem.Instance.Lives == 0)
            {
                AnalyticsManager.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "out_of_lives", AnalyticsManager.gameStartCounter.ToString(), string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
                AnalyticsManager.gameStartCounter = 0;
            }
        }
        else
        {
            this.Invoke("DelayedExit", 0.35f);
        }
    }

    void OnClosePauseButtonClicked()
    {
		Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		// Control is restored on tutorial levels. On other levels it is restored only when
		// noRestoreControlAfterPause is false.
		if(levelTutorial != Tutorials.NONE || !LandscapeTutorialsManager.noRestoreControlAfterPause ){
			Messenger.Broadcast<bool>("EnableControl", true);  
		}
        GameController.instance.cannon.SetFlare(true);
    }

    public void ContinueButtonClicked()
    {
        if (continueButtonAlreadyClicked)
        {
            return;
        }
        continueButtonAlreadyClicked = true;
        // Tells MapController that the summary was left through continue, not close.
        MapController.levelSummaryClosedWithCloseBtn = false;

        PopoverAction(null, () =>
        {
            if (_levelWon) //CONTINUAR EN WIN
            {
                LevelData data = Level.Instance.SelectedLevel;
                FTUELogsManager.Instance.LogFTUE("_end_summary_next_pressed", data);

                AnalyticsManager.Instance.NavigationAction("continue_level_summary_ingame_win", "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "main_map");
                this.Invoke("DelayedExit", 0.1f);                   
            }
            else if (LivesSystem.Instance.Lives > 0) //CONTINUAR EN LOSE Y REINTENTA SI SE PUEDE
            {
                string level =  "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();
                AnalyticsManager.Instance.NavigationAction("tryAgain_level_summary_ingame_lose", level, level);
                this.Invoke("DelayedRetry", 0.1f);
            }
            else //CONTINUAR EN LOSE Y HAY QUE REINTENTAR PAGANDO
            {
                InAppsManager.context = "post_game_store";
                this.ShowLivesPopover();
                // The flag is cleared so the player can press again after leaving the lives
                // popover.
                continueButtonAlreadyClicked = false;
            }
            
        }, UISound.PLAY_CLICK);
    }

    public void Retry()
    {
        if (continueButtonAlreadyClicked)
        {
            return;
        }
        continueButtonAlreadyClicked = true;

        // Hides the lost-life screen that RetryInGame may have shown 1.5 s earlier.
        if (lifeLostScreen != null)
        {
            lifeLostScreen.Hide();
        }

        PopoverAction(null, delegate
        {
            if (LivesSystem.Instance.Lives > 0)
            {
                this.Invoke("DelayedRetry", 0.1f);
            }
            else
            {
                InAppsManager.context = "in_game_store";
                // Both callbacks go to CloseLivesPopover, which retries if lives are now above 0
                // and exits otherwise.
                livesPopover.ShowLivesPopUp(true, new System.Action(this.CloseLivesPopover), new System.Action(this.CloseLivesPopover));
                continueButtonAlreadyClicked = false;
            }
                
        }, UISound.CLICK);
    }

    /// <summary>
    /// Called from settings. Under the same lives conditions as GiveUpButtonClicked, it shows the
    /// lost-life screen and calls Retry by name after 1.5 s. Otherwise it retries at once.
    /// </summary>
    public void RetryInGame(){
        retrySettings = true;

        AnalyticsManager.Instance.NavigationAction(_levelWon ? "close_level_summary_ingame_win" : "close_level_summary_ingame_lose",
            "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "main_map");

        if (!LivesSystem.HasInfiteLivesForever && !LivesSystem.Instance.HasInfiteLives && !GameController.instance.firstBall)
        {
            this.settingsPopover.Hide();
            if (lifeLostScreen != null)
            {
                lifeLostScreen.Show();
            }
            this.Invoke("Retry", 1.5f);
        }
        else
        {
            this.Retry();
        }
    }

    public void ShowLivesPopover() {
        // The flag stays true while the lives popup is up. CloseLivesPopover or the custom
        // callback clears it.
        LevelPopover.popUpOverlayed = true;

        System.Action customCallback = () => {
            LevelPopover.popUpOverlayed = false;
        };

        livesPopover.ShowLivesPopUp(true, new System.Action(this.CloseLivesPopover), customCallback);

    }

    public void CloseLivesPopover()
    {
        LevelPopover.popUpOverlayed = false;

        PopoverAction(null, delegate
        {
            // The lives count is checked again here, so a player who gained a life in the popover
            // retries instead of leaving.
            if (LivesSystem.Instance.Lives > 0)
            {
                this.Invoke("DelayedRetry", 0.1f);
            }
            else
            {
                this.Invoke("DelayedExit", 0.1f);
                livesPopover.Hide();
            }
        }, UISound.CANCEL);
    }

    public void CloseLevelFinishedButtonClicked()
    {
        if (continueButtonAlreadyClicked)
        {
            return;
        }
        continueButtonAlreadyClicked = true;
        // Tells MapController that the summary was left through close. The exit itself is delayed
        // 0.1 s by the popover delegate.
        MapController.levelSummaryClosedWithCloseBtn = true;

        PopoverAction(null, delegate
        {
            this.Invoke("DelayedExit", 0.1f);
        }, UISound.CANCEL);

        LevelData data = Level.Instance.SelectedLevel;
        FTUELogsManager.Instance.LogFTUE("_end_summary_next_pressed", data);
        
        AnalyticsManager.Instance.NavigationAction(_levelWon ? "close_level_summary_ingame_win" : "close_level_summary_ingame_lose", 
            "level_" + data.AnalyticsCodifiedIndex(), "main_map");
    }


    public void ShowExtraBallSign()
    {
        extraBallSignAnimator.Play("Show", 0, 0f);
    }
    #region UndoMechanic
    /// <summary>
    /// Shows the undo screen to revert the blast of the balls, when the blast was too powerfull
    /// </summary>
    /// <param name="callback"> The callback when the player decides to no revert the settings</param>
    public void ShowUndo(System.Action callback)
    {
        PopoverAction(true, undoScreen.Show, UISound.NONE);
        // The callback is added with +=, next to any handlers already attached to onUndoTimeout.
        undoScreen.onUndoTimeout += callback;
    }
    #endregion

    private void DelayedExit()
    {
        // Sets the device sleep timeout to never before the next scene loads.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        string goTo = "Castle_Zone_Water";
        if (lifeLostScreen != null)
        {
            lifeLostScreen.Hide();
        }

        // Loads the map scene through the overlay and passes null as the object argument, where
        // DelayedRetry passes this object's parent.
        Overlay.Instance.LoadLevel(goTo, null, false, true);
    }

    private void DelayedRetry()
    {
        AnalyticsManager.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "retry", Level.Instance.SelectedLevel.type.ToString(), string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
        string level = "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();
        // retrySettings takes priority. Otherwise _levelWon picks between the win and lose summary
        // labels.
        AnalyticsManager.Instance.NavigationAction(retrySettings ? "retry_settings_ingame" : _levelWon ? "retry_level_summary_ingame_win" : "retry_level_summary_ingame_lose", level, level);
      
        // Music is stopped before the level reloads.
        SoundManager.Instance.audioMusic.Stop();
        Overlay.Instance.LoadLevel("GameLandscape", transform.parent.gameObject, false, true);
    }

    public void ShowTouch3DPopover() {
        UIController.PopoverAction(true, ()=>{
            touch3DPopover.Show();
        }, UISound.CLICK);
    }

    public void HideTouch3DPopover() {
        // The false argument mirrors the true used in ShowTouch3DPopover for the opening call.
        UIController.PopoverAction(false, () => {
            touch3DPopover.Hide();
        }, UISound.CANCEL);
    }


    public void ShowReplayKitTutorialPopover(float time) {
        StartCoroutine(ShowReplayKitTutorialPopover_c(time));
    }

    /// <summary>
    /// Waits the given number of seconds, then shows the cached or newly created ReplayKit popover.
    /// </summary>
    IEnumerator ShowReplayKitTutorialPopover_c(float time) {
        yield return new WaitForSeconds(time);
        replayKitPopover.Show();
    }

    public void ShowRecordingIndicator(bool show = true) {
        recordingIndicator.SetActive(show);
    }

    private void OnErrorRecordingEvent() {
        // A recording error resets the flags so a new recording can start, and hides the
        // indicator.
        GameController.instance.recording = false;
        GameController.instance.readyForRecording = true;
        ShowRecordingIndicator(false);
    }
}
