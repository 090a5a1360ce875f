using ElmeNex.Audio;
using ElmeNex.Core;
using ElmeNex.Core.Data;
using ElmeNex.Platform.Ads;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopover : Popover
{

    public GameObject quitButton;
    public GameObject retryButton;
    public Text levelName;
    public Text objetiveText;
    public GameObject ornament1;
    public GameObject ornament2;
    public Transform panelTransform;
    private float? panelOriginX;
    public GameObject replayKitPanel;
    public GameObject replayKitPopup;
    public ReplayKitButton replayKitButton;

    #region Actions
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            this.CloseSettingsPopover();
        }
    }

    public void Show(bool inGame)
    {
        if (DebugElement.showDebugButton)
        {
            GetComponentInChildren<DebugElementsSwitcher>(true).gameObject.SetActive(true);
        }

        this.quitButton.SetActive(inGame && Level.Instance.SelectedLevel.branch != -2);

        if (retryButton != null)
        {
            retryButton.SetActive(inGame && Level.Instance.SelectedLevel.branch != -2);
        }

        if (inGame)
        {
            if (Level.Instance.SelectedLevel.branch == -2)
            {
                this.levelName.text = string.Empty;
                this.ornament1.SetActive(false);
                this.ornament2.SetActive(false);
            }
            else
            {
                this.levelName.text = (Level.Instance.SelectedLevel.branch > 0 ? Localization.Instance.Get("bonus") : Localization.Instance.Get("level")) + " " + Level.Instance.GetSelectedLevelNumber();
            }
        }
        if (inGame)
        {
            this.objetiveText.text = Localization.Instance.Get(Level.Instance.GetGoalDescription(Level.Instance.SelectedLevel.type));
#if UNITY_IOS && !UNITY_EDITOR
            if (ElmeNex.Platform.iOS.ReplayKit.ReplayKitController.IsAvailable())
            {
                if (panelOriginX == null) panelOriginX = panelTransform.localPosition.x;
                panelTransform.localPosition = new Vector3(panelOriginX.Value - 181f, panelTransform.localPosition.y, panelTransform.localPosition.z);
                replayKitPanel.SetActive(true);
            }
#endif
        }

        base.Show();
    }

    public void CloseSettingsPopover()
    {
        UIController.PopoverAction(false, this.Hide, UISound.CANCEL);
        Messenger.Broadcast("SettingsPopoverClosed");
    }

    public void GiveUp()
    {
        if (!LivesSystem.HasInfiteLivesForever && !GameController.instance.firstBall)
        {
            Messenger.Broadcast<string, Action, Action>("ShowConfirmationMessage", Localization.Instance.Get("exit_level"), () =>
            {
                (UIController.Instance as GameUIController).GiveUpButtonClicked();
            }, null);
        }
        else
        {
            (UIController.Instance as GameUIController).GiveUpButtonClicked();
        }
    }

    public void Retry()
    {
        (UIController.Instance as GameUIController).RetryInGame();
    }

    bool simultaneousClicLock;
    public void ShowHowToPlayPopover()
    {
        if (simultaneousClicLock)
        {
            return;
        }

        simultaneousClicLock = true;
        Invoke("ReleaseSilmuateousClicLock", 1.0f);

        SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick);
        UIController.Instance.howToPlayPopover.Show(quitButton.activeSelf || Level.Instance.SelectedLevel.branch == -2);
    }

    public void ShowAboutTheGamePopover()
    {
        if (simultaneousClicLock)
        {
            return;
        }

        simultaneousClicLock = true;
        Invoke("ReleaseSilmuateousClicLock", 1.0f);

        SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick);
        UIController.Instance.aboutTheGamePopover.Show(quitButton.activeSelf || Level.Instance.SelectedLevel.branch == -2);
    }

    void ReleaseSilmuateousClicLock()
    {
        simultaneousClicLock = false;
    }

    public void ToggleRecording()
    {
        if (GameController.instance.recording)
        {
            replayKitButton.StopRecording();
            GameController.instance.recording = false;
        }
#if UNITY_IOS && !UNITY_EDITOR
        else if (GameController.instance.readyForRecording)
        {
            replayKitPopup.SetActive(true);
        }
#endif
    }

    public void StartRecording(bool useMicrophone)
    {
        GameController.instance.recording = true;
        replayKitPopup.SetActive(false);
        replayKitButton.StartRecording(useMicrophone);
        CloseSettingsPopover();
    }

    public void CloseReplayKitPopup()
    {
        replayKitPopup.SetActive(false);
    }
    #endregion
}
