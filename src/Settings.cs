using UnityEngine;

public class Settings : MonoBehaviour
{
	public IntroTutorial introTutorial;

	void Start ()
	{
        // On the Slow quality level the intro tutorial is never told that the settings have
        // loaded.
        if (AppConfig.QualityLevel.Slow != Singleton<AppConfig>.Instance.Quality)
        {
            if (IntroTutorial.IsCharacterIntro())
            {
                introTutorial.SettingsLoaded();
            }
        }
    }
}
