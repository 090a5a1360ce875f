// Scene 0: the boot screen that loads the config and the user's save, then the first scene to play.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class BootScene
{
    public static void Build()
    {
        Host.Make("Main Camera", null, "MainCamera").AddComponent<Camera>();
        BuildOverlay();
        FacebookInitializer init = Host.Add<FacebookInitializer>("FacebookInitializer");
        WaitForNextLevelIdx wait = Host.Add<WaitForNextLevelIdx>("WaitForNextLevel", init.transform);
        init.FacebookDataLoadedEvent.AddListener(wait.LoadNextLevel);
        init.slider = Host.Add<Slider>("Slider", init.transform);
        GameObject label = Host.Make("LoadingLabel", init.transform);
        label.AddComponent<Text>();
        label.AddComponent<Localize>().key = "loading";
        label.SetActive(false);
        init.InitAfterConfig = new List<GameObject> { label };
    }

    // The overlay lives for the whole run: child 0 the fade image, child 1 the ray blocker.
    static void BuildOverlay()
    {
        GameObject go = Host.Make("Overlay");
        go.AddComponent<Canvas>();
        Overlay overlay = go.AddComponent<Overlay>();
        overlay.transitionTime = 0.5f;
        overlay.tooltipPanelPrefabPath = "Overlay/TooltipPanel";
        overlay.tooltipPanelBonusPrefabPath = "Overlay/TooltipPanelBonus";
        overlay.assetBundleSliderPrefabPath = "Overlay/AssetBundleSlider";
        overlay.connectionErrorPrefabPath = "Overlay/ConnectionError";
        Host.Add<Image>("Fade", go.transform).enabled = false;
        Host.Add<CanvasGroup>("LevelRayBlocker", go.transform).gameObject.SetActive(false);
    }
}
