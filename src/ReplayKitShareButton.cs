/*
 * Shares the recorded ReplayKit clip. It remembers whether music and effects were on, mutes both
 * and opens the share flow, then broadcasts ShareVideo, which hides every share button listening
 * for it. It then hides the enclosing popover unless that popover is a LevelPopoverLandscape. When
 * the preview is dismissed, the remembered sounds come back on and recording is allowed again.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Platform.iOS;

public class ReplayKitShareButton : MonoBehaviour {
	bool musicActive;
	bool fxsActive;

	void Start () {
		Messenger.AddListener("ShareVideo", HideButton);
		GameController.instance.replayKitController.OnPreviewDismissedEvent.AddListener(OnPreviewDismissedEvent);
	}
	
	void OnDestroy() {
		Messenger.RemoveListener("ShareVideo", HideButton);
	}

	public void ShareVideo()
	{
		musicActive = !SoundManager.Instance.musicOff;
		fxsActive = !SoundManager.Instance.soundFxOff;
		SoundManager.Instance.TurnMusic(false);
		SoundManager.Instance.TurnSoundFx(false);
		GameController.instance.replayKitController.ShareVideo();
		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "share_video", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
		Messenger.Broadcast("ShareVideo");
		Popover thisPopover = GetComponentInParent<Popover>();
		if (thisPopover != null && !(thisPopover is LevelPopoverLandscape))
		{
			thisPopover.Hide();
		}
	}

	void HideButton()
	{
		this.gameObject.SetActive(false);
	}

	void OnPreviewDismissedEvent()
	{
		if (musicActive == true)
		{
			SoundManager.Instance.TurnMusic(true);
		}
		if (fxsActive == true)
		{
			SoundManager.Instance.TurnSoundFx(true);
		}
		GameController.instance.readyForRecording = true;
		// The handler removes itself, so each subscription made in Start restores sound only once.
		GameController.instance.replayKitController.OnPreviewDismissedEvent.RemoveListener(OnPreviewDismissedEvent);
	}
}
