/*
 * Keeps this object active only while its sound category is switched on. The check runs again on
 * every SoundSettingsChanged message, and also once in Awake so the starting state is right before
 * any message arrives.
 */
using UnityEngine;

public class DeactivateIfSoundPreference : MonoBehaviour
{
	public SoundSettings.SoundType soundType;

	void Awake ()
	{
		Messenger.AddListener ("SoundSettingsChanged", OnSoundSettingsChanged);
		OnSoundSettingsChanged ();
	}

	void OnDestroy ()
	{
		Messenger.RemoveListener ("SoundSettingsChanged", OnSoundSettingsChanged);
	}

	public  void OnSoundSettingsChanged ()
	{
		bool actionIsPossible = true;

		// Sound types other than fx and music match no case and leave the object active.
		switch (soundType) {
		case SoundSettings.SoundType.fx:
			actionIsPossible = actionIsPossible && !SoundManager.Instance.soundFxOff;
			break;
		case SoundSettings.SoundType.music:
			actionIsPossible = actionIsPossible && !SoundManager.Instance.musicOff;
			break;
		}
		gameObject.SetActive (actionIsPossible);
	}


}
