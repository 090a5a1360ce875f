using UnityEngine;

public class Settings : MonoBehaviour
{
	public IntroTutorial introTutorial;

	void Start ()
	{
        // On the LOWEST quality level the intro tutorial is never told that the settings have
        // loaded.
        if (QualityLevel.LOWEST != Singleton<AppConfig>.Instance.Quality)
        {
            if (IntroTutorial.IsCharacterIntro())
            {
                introTutorial.SettingsLoaded();
            }
        }
    }
}
