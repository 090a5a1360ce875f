using UnityEngine;

public class SoundSettings : MonoBehaviour 
{
	public enum SoundType { music, fx }
    public SoundType soundType;
    /// <summary>
    /// The image is active while the chosen sound type is off.
    /// </summary>
    public GameObject _image;

    private void Start()
    {
        if (soundType == SoundType.music)
        {
            _image.SetActive(SoundManager.Instance.musicOff);
        }
        else
        {
            _image.SetActive(SoundManager.Instance.soundFxOff);
        }
        // Listens so every toggle stays in sync when another one changes the settings; removed in
        // OnDestroy.
        Messenger.AddListener("SoundSettingsChanged", UpdateImages);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("SoundSettingsChanged", UpdateImages);
    }

    private void UpdateImages()
    {
        if (soundType == SoundType.music)
        {
            _image.SetActive(SoundManager.Instance.musicOff);
        }
        else
        {
            _image.SetActive(SoundManager.Instance.soundFxOff);
        }
    }

    public void TurnOnOffMusic()
    {
        // Held at false, so the early return below never happens.
        bool tutorialIntro = false;

        //If the tutorial is active, and we're trying to set music off, ignore the click
        if (SoundManager.Instance.musicOff && tutorialIntro)
        {
            return;
        }

        // The toggle returns the new off state, which the image then shows.
        _image.SetActive(SoundManager.Instance.TurnOnOffMusic(true));
    }

    public void TurnOnOffSoundFX()
    {
        bool tutorialIntro = false;

        //If the tutorial is active, and we're trying to set music off, ignore the click
        if (SoundManager.Instance.musicOff && tutorialIntro)
        {
            return;
        }

        _image.SetActive(SoundManager.Instance.TurnOnOffSoundFx(true));
    }
}
