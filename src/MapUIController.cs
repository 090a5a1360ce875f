/*
 * Drives the map scene's UI: popovers built on first use, button handlers, the Escape quit prompt,
 * level selection and the special-offer flow. On Start it checks whether a power-up, tutorial,
 * Oaken or roadblock popup is due, and when special offers are active SpecialOffers uses that
 * answer to choose between only showing the offer button and scheduling the offer popover. On
 * resume from pause the same check reruns with no other popup assumed. A scheduled popup goes
 * through DailyPopup, at once if MenuController.menuShowed is set or else after the cover camera
 * animation, and ShowDailyPopup opens it after a short delay. The PlayerPrefs key
 * CurrentSpecialOffer carries the chosen offer between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Map user interface controller.
/// </summary>
public class MapUIController : UIController {
	/// <summary>
	/// Kind of popup queued for ShowDailyPopup; its switch handles only specialOffers.
	/// </summary>
	private enum DailyPopupEnum{
		sendLives,
		specialOffers
	}
    #region PUBLIC_MEMBERS
    public Camera mainCamera;
    public GameObject menuParent;
    public MenuController menuController;
    #endregion

    #region PRIVATE_MEMBERS
    /// <summary>
    /// Backing fields for the popover properties below; each stays null until its property is first
    /// read.
    /// </summary>
    private Popover _roadblockPopover = null;
    private Popover _powerUpUnlockedPopover = null;
    private Popover _quitPopover = null;
    private Popover _oakenPopover = null;
	private Popover _specialOffersPopover = null;
	private Popover _preLevelPurchasePopover = null;
    private bool _messagesShown = false;
    /// <summary>
    /// Set when the offer popup waits for the cover camera animation, so DailyPopup knows to
    /// unregister that listener and uses the shorter 0.5 s delay.
    /// </summary>
    bool comesFromMapCover = false;
    /// <summary>
    /// Flips on every messages-button click; analytics are sent only on clicks that find it false.
    /// </summary>
    private bool inboxRegistered = false;

    private int daysFromBaseDate;
    private DailyPopupEnum dailyPopup;
    #endregion

    #region PUBLIC_PROPERTIES
    /// <summary>
    /// Created on first read with Popover.InstantiatePopover and cached in the backing field; the
    /// as cast yields null if the created popover is not a RoadblockPopover. The other popover
    /// properties follow the same pattern.
    /// </summary>
    public RoadblockPopover roadblockPopover {
        get {
            if (_roadblockPopover == null) {
                _roadblockPopover = Popover.InstantiatePopover("RoadblockPopover", "RoadblockPopoverCanvas", Vector3.zero);
            }
            return _roadblockPopover as RoadblockPopover;

        }
    }
    
    public PowerUpUnlockedPopover powerUpUnlockedPopover {
        get {
            if (_powerUpUnlockedPopover == null) {
                _powerUpUnlockedPopover = Popover.InstantiatePopover("PowerupUnlockedPopUp", "Popovers", Vector3.zero);
            }
            return _powerUpUnlockedPopover as PowerUpUnlockedPopover;            
        }
    }

    public QuitPopover quitPopover {
        get {
            if (_quitPopover == null) {
                _quitPopover = Popover.InstantiatePopover("QuitPopover", "Popovers", Vector3.zero);
            }
            return _quitPopover as QuitPopover;
        }
    }
    
    public OakenPopover oakenPopover {
        get {
            if (_oakenPopover == null) {
                _oakenPopover = Popover.InstantiatePopover("OakenPopover", "Popovers", Vector3.zero);
            }
            return _oakenPopover as OakenPopover;
        }
    }

	public SpecialOffersPopover specialOffersPopover {
		get {
			if (_specialOffersPopover == null) {
				_specialOffersPopover = Popover.InstantiatePopover("SpecialOfferPopover", "Popovers", Vector3.zero);
			}
			return _specialOffersPopover as SpecialOffersPopover;
		}
	}

	public PreLevelPurchasePopover preLevelPurchasePopover {
		get {
			if (_preLevelPurchasePopover == null) {
				_preLevelPurchasePopover = Popover.InstantiatePopover("PreLevelPurchasePopover", "Popovers", Vector3.zero);
			}
			return _preLevelPurchasePopover as PreLevelPurchasePopover;
		}
	}

    #endregion

    #region MONOBEHAVIOUR_METHODS
    protected override void Start() {
        base.Start();
        // Paired with the RemoveListener in OnDestroy, so a destroyed controller no longer
        // receives level selections.
        Messenger.AddListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);

		bool showPowerUpPopup = MapController.instance.NextLevelUnlockPowerUp();
		bool showTutorialsOrChest = CastleTutorialsManager.Instance.ShowBranchTutorial() ||
									CastleTutorialsManager.Instance.ShowChestTutorial();
        bool showOakenPopup = MapController.instance.ShowOaken();
        bool showLeavesPopup = MapController.IsUserInRoadblock;

        // When true, SpecialOffers cannot open the offer popover; a still-valid stored offer only
        // gets its button.
        bool anyPopupShowed = showPowerUpPopup || showTutorialsOrChest || showOakenPopup || showLeavesPopup;
		
		if(Singleton<AppConfig>.Instance.SpecialOffersActive){
			bool specialOfferShowed = SpecialOffers(anyPopupShowed);
			anyPopupShowed = anyPopupShowed || specialOfferShowed;
		}
    }

    void Update(){
        // Escape opens the quit popover only when no overlay, map tutorial or alerts loading
        // popover is showing.
        if (Input.GetKeyDown(KeyCode.Escape) && !Overlay.Instance.IsShowed && !CastleTutorialsManager.anyMapTutorialActive && !alertsLoadingPopover.IsShowed)
        {
            UIController.PopoverAction(true, quitPopover.Show, UISound.CLICK);
        }
    }
    
    /// <summary>
    /// Only resuming (pauseState false) triggers the offer check.
    /// </summary>
    void OnApplicationPause(bool pauseState){
        if (!pauseState){
            StartCoroutine(WaitForAppConfigApplicationPause());
        }
    }
    
    /// <summary>
    /// Waits frame by frame until AppConfig clears its paused flag, then reruns the offer check as
    /// if no other popup were on screen.
    /// </summary>
    IEnumerator WaitForAppConfigApplicationPause(){
            while(Singleton<AppConfig>.Instance.paused) yield return null;
            
			if (Singleton<AppConfig>.Instance.SpecialOffersActive && !CastleTutorialsManager.anyMapTutorialActive) {
                SpecialOffers(false);
            }
    }

    /// <summary>
    /// Returns true when the offer popover was scheduled. A valid stored offer only gets its button
    /// if another popup is due or its timer has started (initTime set); otherwise
    /// SelectSpecialOffer is called with its id, and a returned offer replaces the stored one and
    /// is shown, while null leaves just the button. An expired stored offer is deleted and a fresh
    /// one is sought; with none stored, a fresh one is sought directly.
    /// </summary>
    bool SpecialOffers(bool anyPopupShowed) {
		bool showSpecialOffer = false;
		
		bool specialOffers = PlayerPrefs.HasKey("CurrentSpecialOffer");
		
		if (specialOffers) {
			// Rebuilt from the PlayerPrefs string and published as
			// SpecialOffer.currentSpecialOffer before any branch runs.
			SpecialOffer currentSpecialOffer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
			SpecialOffer.currentSpecialOffer = currentSpecialOffer;
			
			if (currentSpecialOffer.ContinueBeingValid()) {
				if (anyPopupShowed) {
					menuController.ShowSpecialOfferButton(true, currentSpecialOffer);
				} else if (currentSpecialOffer.initTime.HasValue){
					menuController.ShowSpecialOfferButton(true, currentSpecialOffer);
				}else {
					SpecialOffer selectSpecialOffer = SpecialOffer.SelectSpecialOffer(new [] { currentSpecialOffer.id });
					if(selectSpecialOffer != null){
						SpecialOffer.DeleteCurrentSpecialOffer(currentSpecialOffer.id);
						SpecialOffer.SaveCurrentSpecialOffer(selectSpecialOffer);
						showSpecialOffer = ShowSpecialOffer(anyPopupShowed, selectSpecialOffer);
					}else{
						menuController.ShowSpecialOfferButton(true, currentSpecialOffer);
					}
				}
			} else {
				SpecialOffer.DeleteCurrentSpecialOffer(currentSpecialOffer.id);
				showSpecialOffer = ShowSpecialOffer(anyPopupShowed);
			}
		} else {
			showSpecialOffer = ShowSpecialOffer(anyPopupShowed);
		}

        return showSpecialOffer;
    }

    /// <summary>
    /// With a priorityOffer the popover is always scheduled; the caller has already saved that
    /// offer. Without one, an offer is picked only when no popup or tutorial is pending and the
    /// server date has reached the stored TimeWithoutSpecialOffers date, or none is stored; a
    /// picked offer is saved as current. Scheduling sets dailyPopup and goes through DailyPopup.
    /// </summary>
    bool ShowSpecialOffer(bool anyPopupShowed, SpecialOffer priorityOffer = null) {
		bool showSpecialOffer = false;
		if(priorityOffer != null) {
			showSpecialOffer = true;
		} else {
			DateTime nowDateFromServer = Singleton<AppConfig>.Instance.NowDateFromServer;
			bool exceedsDaysWithoutDisplaying = true;
			if (PlayerPrefs.HasKey ("TimeWithoutSpecialOffers")) {
				// CompareTo returns 0 or more when the server date equals or follows the stored
				// one; e.g. equal dates give 0, so offers may show again.
				exceedsDaysWithoutDisplaying = nowDateFromServer.CompareTo (DateTime.Parse (PlayerPrefs.GetString ("TimeWithoutSpecialOffers"))) >= 0;
			}

			if (!anyPopupShowed && !CastleTutorialsManager.Instance.WillShowTutorial() && exceedsDaysWithoutDisplaying) {
				SpecialOffer specialOffer = SpecialOffer.SelectSpecialOffer(null);
			
				if (specialOffer != null) {
					SpecialOffer.SaveCurrentSpecialOffer(specialOffer);
					showSpecialOffer = true;
				}
			}
		}
        
        if (showSpecialOffer) {
            dailyPopup = DailyPopupEnum.specialOffers;

            // Without the menu on screen, the popup is deferred until the CoverCameraAnimEnded
            // message arrives.
            if (MenuController.menuShowed) {
                DailyPopup();
            } else {
                comesFromMapCover = true;
                Messenger.AddListener("CoverCameraAnimEnded", DailyPopup);
            }

        }
        
        return showSpecialOffer;
    }

    /// <summary>
    /// Does nothing without a stored offer. The init time is saved only when none exists for that
    /// offer id, so reopening the popover keeps the first start time.
    /// </summary>
    public void ShowSpecialOfferPopup() {
		if (!PlayerPrefs.HasKey("CurrentSpecialOffer")) {
			return;
		}
		// An offer without a fixed start counts its duration from the first time it is shown.
		SpecialOffer offer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
		if (!PlayerPrefs.HasKey(offer.id + "InitTime")) {
			offer.SaveInitTimeFromServer();
		}
		UIController.PopoverAction(true, specialOffersPopover.Show, UISound.CLICK);
    }
    
    void DailySendLives(bool anyPopupShowed) {
    }

    /// <summary>
    /// Unregisters from the cover message so a later cover animation does not schedule the popup
    /// again. Invoke finds ShowDailyPopup by its name, so renaming that method breaks the call
    /// silently.
    /// </summary>
    void DailyPopup() {
        if (comesFromMapCover) {
            Messenger.RemoveListener("CoverCameraAnimEnded", DailyPopup);
        }
        
        // 0.5 s after the cover animation, 1.2 s when the menu was already shown.
        float timer = comesFromMapCover ? 0.5f : 1.2f;
        Invoke("ShowDailyPopup", timer);
    }

    void ShowDailyPopup(){
    
        // Checked when the delayed call fires, since a tutorial may have started during the delay.
        if (CastleTutorialsManager.anyMapTutorialActive){
            return;
        }

        switch(dailyPopup){
			case DailyPopupEnum.specialOffers:
				ShowSpecialOfferPopup();
                break;
        }
    }
    
    protected override void OnDestroy() {
        base.OnDestroy();
        
        Messenger.RemoveListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);
        
        // Clears the static UIController.Instance, which OakenKioskButton casts to
        // MapUIController.
        UIController.Instance = null;
    }
    #endregion

    #region OVERRIDE_METHODS
    protected override void OnOverlayHidden() {
        base.OnOverlayHidden();
        // Makes the menu visible again once the overlay is gone.
        menuParent.SetActive(true);
    }
    #endregion

    #region PUBLIC_METHODS
    private void OnLevelSelected(Level.LevelIndex levelIndex) {
        // Ignored while an overlay or the level popover is up, so repeated selections do not stack
        // popovers.
        if (Overlay.Instance.IsShowed || levelPopover.gameObject.activeSelf) {
            return;
        }
        
        LevelData levelData = Level.Instance.GetLevel(levelIndex.Number, levelIndex.Branch);

        // An unknown number and branch pair yields null and nothing opens; otherwise the level
        // becomes SelectedLevel before the popover shows it.
        if (levelData != null) {
            UIController.PopoverAction(true, delegate {
                Level.Instance.SelectedLevel = levelData;
                (levelPopover as LevelPopoverMap).Show(levelData);
            }, UISound.CLICK);
        }
    }

    public void DelayedPlay() {

        //avoid device autolock
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        string scene = "GameLandscape";

        SoundManager.Instance.PlayMusicClip(SoundManager.Instance.loadingMusicTheme, false);
        // Loads the game scene through the overlay, passing this controller's parent object;
        // SelectedLevel is read afterwards only to log the loading event.
        Overlay.Instance.LoadLevel(scene, transform.parent.gameObject, false, true);


        LevelData levelSelected = Level.Instance.SelectedLevel;
        Singleton<FTUELogsManager>.Instance.LogFTUE("_loading_displayed", levelSelected);
    }
    #endregion


    #region BUTTON_ACTIONS
	
	public void SettingsButtonClicked() {
        // Blocked only when a tutorial is about to show and the camera is either moving or away
        // from the cover.
        if ((CoverCameraAnimation.transitioning || !CoverCameraAnimation.inCover) && CastleTutorialsManager.Instance.WillShowTutorial()) {
            return;
        }
    
		UIController.PopoverAction(true, delegate {
			settingsPopover.Show(false);
		}, UISound.CLICK);
	}
    
    public void XPromoClicked() {
    }
    
    public void CyteraButtonClicked() {
    }
    
    public void ShowXPromoButtonClicked() {
		SoundManager.Instance.PlayClickSound();
    }
    
    public void ShowMessagesButtonClicked() {
		SoundManager.Instance.PlayClickSound();
        
        if (!inboxRegistered) {
            // Because the flag flips below, analytics fire on the first click and every second
            // click after it.
            Singleton<AnalyticsManager>.Instance.GameAction("map", "view", "inbox", string.Empty, Level.lastPlayedLevelCodifiedIndex, string.Empty);
            inboxRegistered = true;
        } else {
            inboxRegistered = false;
        }
    }
    
    public void LivesButtonClicked() {
		// Sets the InAppsManager context for the store opened here; CoinsButtonClicked uses the
		// same value.
		InAppsManager.context = "main_map_store";
		UIController.PopoverAction(true, delegate {
			livesPopover.ShowLivesPopUp(false, null, null);
		}, UISound.CLICK);
    }

    public void CoinsButtonClicked() {
		InAppsManager.context = "main_map_store";
		UIController.PopoverAction(true, delegate {
			coinsPopover.ShowCoinsPopUp(true, null);
		}, UISound.CLICK);
    }

	/// <summary>
	/// flowersSenders may be null; it is passed unchanged to the roadblock popover.
	/// </summary>
	public void RoadblockButtonClicked(string[] flowersSenders = null) {
        UIController.PopoverAction(true, delegate {
            roadblockPopover.ShowWithFlowersSenders(flowersSenders);
        }, UISound.CLICK);
    }
    
    #endregion
    
	public void ComingSoonClicked() {
		UIController.Instance.aboutTheGamePopover.Show(false);
	}

	public void ShowMenuButtons(bool animate){
		// Looks up the child MenuController on each call instead of using the menuController
		// field, and only logs a warning if none is found.
		MenuController menuController = GetComponentInChildren<MenuController>();
		if(menuController != null){
			menuController.SnowMenuButtons(animate);
		}else{
			Debug.LogWarning("menuController is null");
		}
	}

	public void HideMenu(){
		StartCoroutine( hideMenu() );
	}

	public void ShowOakenPopover(){
		UIController.PopoverAction(true, oakenPopover.Show, UISound.CLICK);
	}

	public void CloseOakenPopover(){
		UIController.PopoverAction(true, oakenPopover.Hide, UISound.CLICK);
	}

	/// <summary>
	/// Needs a MenuController and a CanvasGroup on menuParent. After telling the wheel button,
	/// alpha falls from 1 over 0.2 s, starting a frame later; e.g. at 0.05 s it is 0.75.
	/// </summary>
	IEnumerator hideMenu(){
		float time = 0;
		menuParent.GetComponent<MenuController> ().WheelBtn.GetComponent<WheelButton> ().OnHideMenu ();
		while (time < 0.2f) {
			yield return null;	
			
			time += Time.deltaTime;
			menuParent.GetComponent<CanvasGroup> ().alpha = 1 - (time / 0.2f);
		}
	}

	public void ShowMenu(){
		StartCoroutine( showMenu() );
	}
	
	/// <summary>
	/// Mirror of hideMenu: alpha rises from 0 toward 1 over 0.2 s, e.g. 0.5 at 0.1 s.
	/// </summary>
	IEnumerator showMenu(){
		float time = 0;
		menuParent.GetComponent<MenuController> ().WheelBtn.GetComponent<WheelButton> ().OnShowMenu ();
		while (time < 0.2f) {
			yield return null;	
			
			time += Time.deltaTime;
			menuParent.GetComponent<CanvasGroup> ().alpha = time / 0.2f;
		}
	}
}
