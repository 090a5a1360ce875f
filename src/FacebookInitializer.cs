/*
 * Drives the startup loading screen. Start hooks level-load progress, begins loading config and
 * launches two coroutines. One copies the shared currentProgress value onto the slider; the other
 * waits until both scenes can be streamed and config and user info are loaded. Progress climbs
 * from 0 to 0.3 during config setup, jumps to 0.5 once loading is done, and level-load progress
 * fills the second half. WaitForDownload then chooses the first scene and raises
 * FacebookDataLoadedEvent.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using ElmeNex.Core.UI;
using ElmeNex.Core;
using ElmeNex.Core.Audio;
using System.Collections;
using FrozenPeggle;
using ElmeNex.App.Utils;
using ElmeNex.App.Data;
using UnityEngine.SceneManagement;

public class FacebookInitializer : MonoBehaviour {
    public const int MAP_SCENE_LOAD_ORDER = 1;
    public const int GAME_SCENE_LOAD_ORDER = 2;

    [System.Serializable]
    public class FacebookDataLoaded : UnityEvent { }

    public List<GameObject> InitAfterConfig;

    public Slider slider;

    float currentProgress = 0;

    public float maxLoadTime = 5;
    
    public FacebookDataLoaded FacebookDataLoadedEvent = new FacebookDataLoaded();

    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Start() {
        var waitForNextLevel = GetComponentInChildren<WaitForNextLevel>();

        waitForNextLevel.OnLoadProgressEvent.AddListener(OnLevelLoadProgressUpdated);

        StartCoroutine(UpdateProgressBar());

		OnLoadProgressUpdated(0f);

        Messenger.Broadcast("InitializingGame");

        FrozenPeggleFacebookManager.Init();

        AppConfig.Instance.LoadConfig(delegate
        {
            OnLoadProgressUpdated(0.05f);
            SaveManager.Instance.Init();
            OnLoadProgressUpdated(0.15f);
            // These objects are enabled only inside the config callback, after save data has been
            // initialized.
            InitAfterConfig.ForEach(o => o.SetActive(true));

			AppConfig.Instance.CheckTestAB();

			OnLoadProgressUpdated(0.3f);
        });

        StartCoroutine(WaitForDownload());
    }

    public void OnLevelLoadProgressUpdated(float progress)
    {
        // Maps level progress onto the second half of the bar; for example, 0.4 becomes 0.5 + 0.2
        // = 0.7.
        OnLoadProgressUpdated(0.5f + 0.5f * progress);
    }
    
    void OnLoadProgressUpdated(float progress)
    {
        currentProgress = progress;
    }

    IEnumerator UpdateProgressBar()
    {
        // The loop stops once progress reaches 1, so this coroutine never sets the slider to
        // exactly 1.
        while (currentProgress < 1)
        {
            slider.normalizedValue = currentProgress;
            yield return null;
        }
    }

    IEnumerator WaitForDownload()
    {
        // Polls every 0.1 s until all four conditions hold; if any one of them never becomes true,
        // the bar stays at 0.3.
        while (!Application.CanStreamedLevelBeLoaded(MAP_SCENE_LOAD_ORDER) || !Application.CanStreamedLevelBeLoaded(GAME_SCENE_LOAD_ORDER) || !AppConfig.Instance.ConfigLoaded
        || !SaveManager.Instance.UserInfoLoaded)
        {
			yield return new WaitForSeconds(0.1f);
        }
		OnLoadProgressUpdated (0.5f);

		// A missing key reads as 0, so a fresh install counts as not having completed level zero.
		bool levelZeroCompleted = PlayerPrefs.GetInt("LevelZeroCompleted") != 0;

        if (!levelZeroCompleted && SaveManager.Instance.User.MaxLevel == 0)
        {                                      
            // First level we need to fetch the game scene
            Overlay.Instance.loadedLevel = "GameLandscape";
            // When the map scene is active, the wait index is one past the game scene's index (3
            // instead of 2).
            if (SceneManager.GetActiveScene().buildIndex == MAP_SCENE_LOAD_ORDER)
            {
                FindObjectOfType<WaitForNextLevelIdx>().WaitForLevelIdx = GAME_SCENE_LOAD_ORDER + 1;
            }
            else
            {
                FindObjectOfType<WaitForNextLevelIdx>().WaitForLevelIdx = GAME_SCENE_LOAD_ORDER;
            }
            
            CoverCameraAnimation.firstRun = false;
            MapController.comingFromLevelZero = true;
            Level.Instance.SelectedLevel = Level.Instance.GetLevel(1, -2);
        }
		else
		{
			// Returning players start in this scene instead.
			Overlay.Instance.loadedLevel = "Castle_Zone_Water";
		}
		// Listeners run only after the scene choice and the related static flags have been set.
		FacebookDataLoadedEvent.Invoke ();
    }
}
