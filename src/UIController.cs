/*
 * Acts as the scene's UI hub. A static Instance exposes lazily created popovers and the static
 * PopoverAction routine, which shows or hides the shared Overlay, runs a callback and plays a UI
 * sound. Some requests are put in a queue instead of being run: one that would open over an
 * overlay already showing, or any non-null overlay request while showingDailySendLives is set.
 * Each "OverlayHidden" message replays one queued request. Awake publishes the instance and Start
 * creates the queue, so PopoverAction can only queue after Start has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ElmeNex.Core;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Holds the arguments of a deferred PopoverAction call, including its fade colour, so
    /// OnOverlayHidden can replay it.
    /// </summary>
    class PopupQueued
    {
        public bool? overlay;
        public System.Action callback;
        public UISound sound;
        public Color color;

        public PopupQueued( bool? overlayP, System.Action callbackP, UISound soundP, Color colorP)
        {
            overlay = overlayP;
            callback = callbackP;
            sound = soundP;
            color = colorP;
        }
    }

    /// <summary>
    /// Assigned in Awake by whichever controller wakes last; the static PopoverAction overloads
    /// reach the queue and the flag through it.
    /// </summary>
    public static UIController Instance;

    protected Popover _levelPopover;
    protected Popover _livesPopover;
    protected Popover _coinsPopover;
    protected Popover _alertsLoadingPopover;
    protected Popover _settingsPopover;
    protected Popover _aboutTheGamePopover;
    protected Popover _howToPlayPopover;

    /// <summary>
    /// Public but kept out of Unity serialization, so it starts false on each load; while it is
    /// true, every non-null overlay request is queued.
    /// </summary>
    [System.NonSerialized]
    public bool showingDailySendLives = false;

    Queue popupsQueue;

    /// <summary>
    /// Created on first access: the Map controller loads "LevelPopoverMap" at the origin under
    /// "Popovers", and any other controller loads the landscape variant under "LevelPopoverCanvas";
    /// the as cast gives null for a non-LevelPopover.
    /// </summary>
    public LevelPopover levelPopover
    {
        get
        {
            if (_levelPopover == null) 
            {
                if (this is MapUIController)
                    _levelPopover = Popover.InstantiatePopover("LevelPopoverMap", "Popovers", new Vector3());
                else
                    _levelPopover = Popover.InstantiatePopover("LevelPopoverLandscape", "LevelPopoverCanvas");
            }
            return _levelPopover as LevelPopover;
        }
    }

    public LivesPopover livesPopover
    {
        get
        {
            // The only popover here given a non-zero position, z = -10.
            if (_livesPopover == null) _livesPopover = Popover.InstantiatePopover("LivesPopover", "Popovers", new Vector3(0, 0, -10));
            return _livesPopover as LivesPopover;
        }
    }

    public CoinsPopover coinsPopover
    {
        get
        {
            if (_coinsPopover == null) _coinsPopover = Popover.InstantiatePopover("CoinsShop", "Popovers");
            return _coinsPopover as CoinsPopover;
        }
    }

    public AlertsLoadingPopover alertsLoadingPopover
    {
        get
        {
            if (_alertsLoadingPopover == null) _alertsLoadingPopover = Popover.InstantiatePopover("AlertsLoadingPopover", "Popovers");
            return _alertsLoadingPopover as AlertsLoadingPopover;
        }
    }

    public SettingsPopover settingsPopover
    {
        get
        {
            if (_settingsPopover == null) {

                if (this is MapUIController)
                    _settingsPopover = Popover.InstantiatePopover("SettingsPopoverMap", "Popovers", new Vector3());
                else
                    _settingsPopover = Popover.InstantiatePopover("SettingsPopoverLandscape", "Popovers");
            }

            return _settingsPopover as SettingsPopover;
        }
    }

    public AboutTheGamePopover aboutTheGamePopover
    {
        get
        {
            if (_aboutTheGamePopover == null) _aboutTheGamePopover = Popover.InstantiatePopover("AboutTheGamePopover", "Popovers");
            return _aboutTheGamePopover as AboutTheGamePopover;
        }
    }

    public HowToPlayPopover howToPlayPopover
    {
        get
        {
            if (_howToPlayPopover == null) _howToPlayPopover = Popover.InstantiatePopover("HowToPlayPopover", "Popovers");
            return _howToPlayPopover as HowToPlayPopover;
        }
    }


    void Awake()
    {
        Instance = this;
    }

    protected virtual void Start()
    {
        popupsQueue = new Queue();

        // Paired with the removal in OnDestroy; the alerts popover is always initialised, the
        // level popover only for Map and Game controllers.
        Messenger.AddListener("OverlayHidden", OnOverlayHidden);
        alertsLoadingPopover.Init();

        if (this is MapUIController || this is GameUIController)
            levelPopover.Init();
    }
   
    protected virtual void OnDestroy() {

        try
        {
            // A ListenerException from removal is swallowed so destruction still completes.
            Messenger.RemoveListener("OverlayHidden", OnOverlayHidden);
        }
        catch (Messenger.ListenerException)
        {

        }
    }

    protected virtual void OnOverlayHidden()
    {
        // Replays at most one entry per hide; if that entry shows the overlay, its own later hide
        // releases the next one, so queued popups appear one after another.
        if (popupsQueue.Count > 0)
        {
            PopupQueued q = (PopupQueued)popupsQueue.Dequeue();
            PopoverAction(q.overlay, q.callback, q.sound, q.color);
        }
    }

    public static void PopoverAction( bool? overlay, System.Action callback, UISound sound = UISound.NONE)
    {
        // Because && binds tighter than ||, this queues when (overlay is true and already showing)
        // or (overlay is non-null and showingDailySendLives is set); a null overlay is never
        // queued.
        if (overlay != null && overlay == true && Overlay.Instance.IsShowed || overlay != null && Instance.showingDailySendLives)
            Instance.popupsQueue.Enqueue(new PopupQueued(overlay, callback, sound, new Color(6.0f / 255.0f, 21.0f / 255.0f, 56.0f / 255.0f, 153.0f / 255.0f)));
        else
        {
            if (overlay == true)
            {
                Overlay.Instance.Show();
                callback();

                // With overlay true, only CLICK and CANCEL make a sound.
                switch (sound) {
                    case UISound.CLICK:
                        SoundManager.Instance.PlayClickSound();
                        break;
                    case UISound.CANCEL:
                        SoundManager.Instance.PlayCancelSound();
                        break;
                }
            }
            else
            {
                // A null overlay leaves the Overlay untouched and only runs the callback and
                // sound.
                if (overlay == false) Overlay.Instance.Hide();
                if (callback != null) callback();

                switch (sound) {
                    case UISound.CLICK:
                        SoundManager.Instance.PlayClickSound();
                        break;
                    case UISound.CANCEL:
                        SoundManager.Instance.PlayCancelSound();
                        break;
                    case UISound.PLAY_CLICK:
                        SoundManager.Instance.PlayClickSound();
                        SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);
                        break;
                }
            }
        }	
    }

    public static void PopoverAction( bool? overlay, System.Action callback, UISound sound, Color fadeColor)
    {
        // Only the overlay state is checked here; the showingDailySendLives test happens in the
        // three-argument overload, after the fade colour is already set.
        if (overlay != null && overlay == true && Overlay.Instance.IsShowed)
            Instance.popupsQueue.Enqueue(new PopupQueued(overlay, callback, sound, fadeColor));
        else
        {
            Overlay.Instance.SetFadeColor(fadeColor);
            PopoverAction(overlay, callback, sound);
        }    
    }

    public void AskLivesButtonClicked() {}

    public void SendLivesButtonClicked() {}

    public void InviteFriendsButtonClicked() {}

    public void CloseFacebookRequestsButtonClicked() {}

}
