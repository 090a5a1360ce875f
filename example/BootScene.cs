// Scene 0: the boot screen that loads the config and the user's save, then the first scene to play.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class BootScene
{
    // The analytics service's stand-in of this run, which records the events the game sends it.
    public static AnalyticsWrapper Analytics;

    public static void Build()
    {
        GameScene.Go("Main Camera", null, 0f, 0f, "MainCamera").AddComponent<Camera>();
        // The overlay lives for the whole run: child 0 the fade image, child 1 the ray blocker.
        Overlay overlay = GameScene.Add<Overlay>("Overlay");
        overlay.gameObject.AddComponent<Canvas>();
        // Its fade ends before the map's half-second waits that open a level once a popover has closed.
        overlay.transitionTime = 0.3f;
        overlay.tooltipPanelPrefabPath = "Overlay/TooltipPanel";
        overlay.tooltipPanelBonusPrefabPath = "Overlay/TooltipPanelBonus";
        GameScene.Add<Image>("Fade", overlay.transform).enabled = false;
        GameScene.Add<CanvasGroup>("LevelRayBlocker", overlay.transform).gameObject.SetActive(false);

        // The config, the save manager and the wheel are kept for the whole run, so what is loaded here stays
        // the one the map and the game hold.
        AppConfig config = GameScene.Add<AppConfig>("AppConfig");
        // Its quality benchmark too: the map's measure is read when the buffer scene loads.
        config.gameObject.AddComponent<QualityBenchmark>();
        Object.DontDestroyOnLoad(config.gameObject);
        Object.DontDestroyOnLoad(GameScene.Add<SaveManager>("SaveManager").gameObject);
        Object.DontDestroyOnLoad(GameScene.Add<WheelManager>("WheelManager").gameObject);

        // Analytics, started with the service's stand-in.
        Analytics = new AnalyticsWrapper();
        GameScene.Add<AnalyticsManager>("AnalyticsManager").Initialize(Analytics);

        // The sound bank kept for the whole run; the clip lists that the code indexes hold blank clips.
        GameScene.Wire(GameScene.Add<SoundManager>("SoundManager"), "fireworksExplosions buttonAppears starCollectedPopover");

        FacebookInitializer init = GameScene.Add<FacebookInitializer>("FacebookInitializer");
        GameScene.Wire(init, "slider");
        init.FacebookDataLoadedEvent.AddListener(GameScene.Add<WaitForNextLevelIdx>("WaitForNextLevel", init.transform).LoadNextLevel);
        // Shown once the config is read: the loading label, translated.
        GameObject label = GameScene.Add<Text>("LoadingLabel", init.transform).gameObject;
        label.AddComponent<Localize>().key = "loading";
        label.SetActive(false);
        init.InitAfterConfig = new List<GameObject> { label };
    }
}
