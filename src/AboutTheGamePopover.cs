/*
 * Shows an about screen with a localized build version, swapping places with the settings popover:
 * it hides settings when shown and, on close, reopens settings unless opened from the map.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AboutTheGamePopover : Popover
{
	public Text userIdText;

	public Text buildText;

	private bool _inGame;

	public bool openedFromMap;

	protected override void Start()
	{
		userIdText.gameObject.SetActive(false);
		buildText.text = Singleton<Localization>.Instance.Get("build_version") + " " + BuildVersion.Version;
		base.Start();
	}

	public void Show(bool inGame)
	{
		_inGame = inGame;
		// Reruns Start so the build text is rebuilt on every show.
		Start();
		UIController.Instance.settingsPopover.Hide();
		Show();
	}

	public override void Hide()
	{
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiCancel);
		base.Hide();
		if (!openedFromMap)
		{
			UIController.Instance.settingsPopover.Show(_inGame);
		}
		else
		{
			// Clears the flag so the next close returns to settings again.
			openedFromMap = false;
		}
	}
}
