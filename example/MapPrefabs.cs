// The prefabs the boot and the map load by path: overlay panels and the map's popovers.
using UnityEngine;
using UnityEngine.UI;

public static class MapPrefabs
{
    public static void Register()
    {
        Resources.RegisterPrefab("Overlay/TooltipPanel", () => Panel("TooltipPanel"));
        Resources.RegisterPrefab("Overlay/TooltipPanelBonus", () => Panel("TooltipPanelBonus"));
        Resources.RegisterPrefab("AlertsLoadingPopover", AlertsLoading);
        Resources.RegisterPrefab("LevelPopoverMap", LevelPopoverMap);
    }

    static GameObject Panel(string name)
    {
        GameObject go = Host.Make(name);
        go.AddComponent<Animator>();
        Host.Add<Canvas>("Canvas", go.transform);
        return go;
    }

    static T Popover<T>(string name) where T : Popover
    {
        GameObject go = Host.Make(name);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<T>();
    }

    static GameObject AlertsLoading()
    {
        AlertsLoadingPopover p = Popover<AlertsLoadingPopover>("AlertsLoadingPopover");
        Transform t = p.transform;
        p.genericLoading = Host.Make("GenericLoading", t);
        p.messagePanel = Host.Make("MessagePanel", t);
        p.conflictPanel = Host.Make("ConflictPanel", t);
        p.waitingImage = Host.Make("WaitingImage", t);
        p.acceptButton = Host.Make("AcceptButton", t);
        p.closeButton = Host.Make("CloseButton", t);
        p.okButton = Host.Make("OkButton", t);
        p.infoText = Host.Add<Text>("InfoText", t);
        return p.gameObject;
    }

    static GameObject LevelPopoverMap()
    {
        LevelPopoverMap p = Popover<LevelPopoverMap>("LevelPopoverMap");
        Transform t = p.transform;
        p.panelParent = Host.Make("Panel", t);
        Host.Make("Side", p.panelParent.transform).AddComponent<RectTransform>();
        Host.Make("Main", p.panelParent.transform).AddComponent<RectTransform>();
        p.ribbonImage = Host.Add<Image>("Ribbon", t);
        p.ribbon = p.ribbonImage.gameObject;
        p.levelName = Host.Add<Text>("LevelName", t);
        p.objetiveMessage = Host.Add<Text>("Objective", t);
        p.goalImage = Host.Add<Image>("Goal", t);
        p.goalSprites = p.summerGoalSprites = new[] { "drop", "freeze", "holes", "torch", "trolls", "colored", "colored_torch", "paint", "snowgies" };
        p.snowHeap = Host.Add<Image>("SnowHeap", t);
        p.star1 = Host.Make("Star1", t);
        p.star2 = Host.Make("Star2", t);
        p.star3 = Host.Make("Star3", t);
        p.closeButton = Host.Make("CloseButton", t);
        p.closeNoHighscoresButton = Host.Make("CloseNoHighscoresButton", t);
        p.inviteButton = Host.Make("InviteButton", t);
        p.playButton = Host.Add<Button>("PlayButton", t);
        p.playButtonAnimator = p.playButton.gameObject.AddComponent<Animator>();
        p.playButtonParticles = Host.Make("PlayButtonParticles", t);
        p.playParticles = Host.Make("PlayParticles", t);
        p.closeParticles = Host.Make("CloseParticles", t);
        GameObject board = Host.Make("Leaderboard", Host.Make("LeaderboardContainer", t).transform);
        p.leaderboard = board.AddComponent<LeaderboardUI>();
        p.leaderboard.content = board.transform;
        p.leaderboardGO = board;
        p.preLevelPowerUps = Host.Add<PreLevelPowerUps>("PreLevelPowerUps", t);
        return p.gameObject;
    }
}
