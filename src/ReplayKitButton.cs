/*
 * Drives the record/stop button for ReplayKit capture. StartRecording starts capture, marks the
 * game not ready to record, sets the button to its recording look, shows the recording indicator
 * and logs analytics. StopRecording hands the clip to StopAndShare, remembers whether music and
 * effects were on, then mutes both. Once the preview is dismissed, OnPreviewDismissedEvent turns
 * the remembered sounds back on and marks the game ready to record again.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Platform.iOS.ReplayKit;

public class ReplayKitButton : MonoBehaviour {
	public Text buttonText;
	private Animator m_animator;
	bool musicActive;
	bool fxsActive;

	void Start () {
		m_animator = GetComponent<Animator>();
		// The dismissal listener is added only when a controller exists and ReplayKit reports
		// itself available.
		if (GameController.instance.replayKitController != null  && ReplayKitController.IsAvailable())
		{
			GameController.instance.replayKitController.OnPreviewDismissedEvent.AddListener(OnPreviewDismissedEvent);
		}
		// When a recording is already running as the button starts, it switches straight to the
		// recording look and "stop" label.
		if (GameController.instance.recording == true)
		{
			SetRecordingStatus(true);
		}
	}

	public void SetRecordingStatus(bool recording = true)
	{
		// Each call fires the Toggle trigger once, whatever the flag is; only the label text
		// depends on the recording argument.
		m_animator.SetTrigger("Toggle");
		buttonText.text = recording ? Singleton<Localization>.Instance.Get("stop") : Singleton<Localization>.Instance.Get( "record");
	}

	public void StartRecording(bool useMicrophone = false)
	{
		GameController.instance.replayKitController.StartRecording(useMicrophone);
		GameController.instance.readyForRecording = false;
		SetRecordingStatus(true);
		(UIController.Instance as GameUIController).ShowRecordingIndicator(true);
		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "start_recording", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
	}

	public void StopRecording()
	{
		GameController.instance.replayKitController.StopAndShare();
		m_animator.SetTrigger("Toggle");
		// The sound settings are read before muting; reading them afterwards would record both as
		// off, and nothing would be restored.
		musicActive = !SoundManager.Instance.musicOff;
		fxsActive = !SoundManager.Instance.soundFxOff;
		SoundManager.Instance.TurnMusic(false);
		SoundManager.Instance.TurnSoundFx(false);
		SetRecordingStatus(false);
		(UIController.Instance as GameUIController).ShowRecordingIndicator(false);
		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "stop_recording", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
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
	}
}
