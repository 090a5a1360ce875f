// The prefabs the boot and the map load by path: overlay panels and the map's popovers.
using UnityEngine;
using UnityEngine.UI;

public static class MapPrefabs
{
    /// <summary>
    /// The snowgies pre-level element gets this tag in LevelPopoverMap, and MapScene's snowgies
    /// hint searches for the same constant, so the two stay in step.
    /// </summary>
    public const string SnowgiesTag = "SnowgiesPreLevelPowerUp";

    /// <summary>
    /// Each load path is paired with a function that builds the object. The strings passed to
    /// Popover are space-separated names of the popover script's fields that Wire fills.
    /// </summary>
    public static void Register()
    {
        Resources.RegisterPrefab("Overlay/TooltipPanel", () => Panel("TooltipPanel"));
        Resources.RegisterPrefab("Overlay/TooltipPanelBonus", () => Panel("TooltipPanelBonus"));
        Resources.RegisterPrefab("AlertsLoadingPopover", () => Popover<AlertsLoadingPopover>("genericLoading messagePanel conflictPanel waitingImage acceptButton closeButton okButton infoText").gameObject);
        Resources.RegisterPrefab("LevelPopoverMap", LevelPopoverMap);
        Resources.RegisterPrefab("SettingsPopoverMap", Settings);
        Resources.RegisterPrefab("AboutTheGamePopover", () => Popover<AboutTheGamePopover>("userIdText buildText").gameObject);
        Resources.RegisterPrefab("HowToPlayPopover", HowToPlay);
        Resources.RegisterPrefab("QuitPopover", () => GameScene.Add<QuitPopover>("QuitPopover").gameObject);
        Resources.RegisterPrefab("SpecialOfferPopover", SpecialOffer);
        Resources.RegisterPrefab("LivesPopover", LivesPopover);
        Resources.RegisterPrefab("CoinsShop", CoinsShop);
        Resources.RegisterPrefab("OakenPopover", () => Popover<OakenPopover>("keysText nextSpinText rewardText buySpinPriceText chestCostText spinButton openChestButton buySpinButton watchVideoButton").gameObject);
        Resources.RegisterPrefab("PowerupUnlockedPopUp", PowerUpUnlocked);
        Resources.RegisterPrefab("RoadblockPopover", () => Popover<RoadblockPopover>("timeText flowersSendersText waitingPanel unlockButton").gameObject);
    }

    // The level transition's panel: the end of its out animation tells the game to reveal the board.
    static GameObject Panel(string name)
    {
        GameObject go = GameScene.Go(name);
        go.AddComponent<Animator>();
        go.AddComponent<TransitionOutEffect>();
        GameScene.Add<Canvas>("Canvas", go.transform);
        return go;
    }

    // A popover prefab: its animator, canvas group and the named fields wired to children.
    static T Popover<T>(string fields) where T : Popover
    {
        GameObject go = GameScene.Go(typeof(T).Name);
        // GameScene.Go gives a plain object, so the popover's RectTransform is added here before
        // the script goes on.
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        go.AddComponent<CanvasGroup>();
        T popover = go.AddComponent<T>();
        GameScene.Wire(popover, fields);
        return popover;
    }

    // The congratulations for a power-up unlocked: one panel for each power-up.
    static GameObject PowerUpUnlocked()
    {
        PowerUpUnlockedPopover p = GameScene.Add<PowerUpUnlockedPopover>("PowerUpUnlockedPopover");
        p.gameObject.AddComponent<Animator>();
        // Holds one slot for each PowerUpType value below NONE. Panel i is named after
        // (PowerUpType)i, which relies on the power-up values running from 0 up to NONE without
        // gaps.
        p.powerUpPanels = new GameObject[(int)PowerUpType.NONE];
        for (int i = 0; i < p.powerUpPanels.Length; i++)
        {
            p.powerUpPanels[i] = GameScene.Go(((PowerUpType)i).ToString(), p.transform);
        }
        // The continue button closes through the popover's own handler, so clicking it by name
        // reaches ContinueButtonClicked.
        GameScene.Add<Button>("ContinueButton", p.transform).onClick.AddListener(p.ContinueButtonClicked);
        return p.gameObject;
    }

    static GameObject LevelPopoverMap()
    {
        LevelPopoverMap p = Popover<LevelPopoverMap>("panelParent ribbonImage levelName objetiveMessage goalImage snowHeap star1 star2 star3 closeButton closeNoHighscoresButton inviteButton playButton playButtonParticles playParticles closeParticles preLevelPowerUps");
        // panelParent is filled by the Wire inside Popover, so these two children can only be
        // added after that call.
        GameScene.Go("Side", p.panelParent.transform).AddComponent<RectTransform>();
        GameScene.Go("Main", p.panelParent.transform).AddComponent<RectTransform>();
        p.ribbon = p.ribbonImage.gameObject;
        p.playButtonAnimator = p.playButton.gameObject.AddComponent<Animator>();
        // Both fields share one array, so summer levels get the same goal sprite names as the
        // others.
        p.goalSprites = p.summerGoalSprites = new[] { "drop", "freeze", "holes", "torch", "trolls", "colored", "colored_torch", "paint", "snowgies" };
        p.leaderboard = GameScene.Add<LeaderboardUI>("Leaderboard", GameScene.Go("LeaderboardContainer", p.transform).transform);
        // Rows are placed under the leaderboard itself, because its content is its own transform.
        p.leaderboard.content = p.leaderboard.transform;
        p.leaderboardGO = p.leaderboard.gameObject;
        LeaderboardElementUI row = GameScene.Add<LeaderboardElementUI>("LeaderboardRow");
        GameScene.Wire(row, "firstName position score playerBackground");
        p.leaderboard.leaderboardElement = row.gameObject;
        // One element for each power-up a level can start with; the map's snowgies tutorial finds its one by tag.
        foreach (PowerUpType type in new[] { PowerUpType.SNOWGIES, PowerUpType.GROWING_BALL_PRE_LEVEL, PowerUpType.FIREBALL_PRE_LEVEL, PowerUpType.DOUBLE_BALL_PRE_LEVEL })
        {
            // Each element is a Button named after its power-up type, under preLevelPowerUps. The
            // element script goes on the same object, so a tap reaches that element.
            PreLevelPowerUpElement e = GameScene.Add<Button>(type.ToString(), p.preLevelPowerUps.transform).gameObject.AddComponent<PreLevelPowerUpElement>();
            e.gameObject.AddComponent<RectTransform>();
            e.powerUpType = type;
            GameScene.Wire(e, "selectedMark lockedMark amountText");
            if (type == PowerUpType.SNOWGIES)
            {
                e.gameObject.tag = SnowgiesTag;
            }
        }
        return p.gameObject;
    }

    static GameObject SpecialOffer()
    {
        SpecialOffersPopover p = Popover<SpecialOffersPopover>("itemsParent price title discount limitedTime");
        p.specialOfferItem = GameScene.Add<SpecialOfferItem>("SpecialOfferItem");
        GameScene.Wire(p.specialOfferItem, "coinsIcon livesIcon infiniteLivesIcon superAimIcon boostersPackIcon snowgiesIcon fireballIcon infiniteLivesDesc quantityBg livesBg quantityText livesTime");
        return p.gameObject;
    }

    static GameObject LivesPopover()
    {
        LivesPopover p = Popover<LivesPopover>("refillButton timer textTransform closeButton particleShine");
        // Child 0 is the panel whose aspect follows the lives.
        GameScene.Go("Panel", p.transform).AddComponent<AspectRatioFitter>().transform.SetAsFirstSibling();
        // There is one price label, under the refill button the Wire above created.
        p.priceTexts = new[] { GameScene.Add<Text>("Price", p.refillButton.transform) };
        return p.gameObject;
    }

    // The shop and its row prefab, one row per coins pack.
    static GameObject CoinsShop()
    {
        CoinsPopover p = Popover<CoinsPopover>("paymentsWarnings scrollContent");
        p.coinsShopElementPrefab = Engine.Prefab(() =>
        {
            CoinsShopElement e = GameScene.Add<CoinsShopElement>("CoinsShopElement");
            GameScene.Wire(e, "backgroundOptions icons offer1 offer2_5 offer3 offer4 offer6 rim bestValueFlag bestValueParticles mostPopularFlag offerFlag coinsText highlight freeCoins freeCoinsText unlimitedLives unlimitedLivesText coinsAndLives coinsAndLivesCoinsText coinsAndLivesText icon priceText");
            return e.gameObject;
        });
        return p.gameObject;
    }

    // The settings: the music and sound switches, each showing its "off" image; the recording panel stays hidden.
    static GameObject Settings()
    {
        SettingsPopover p = Popover<SettingsPopover>("quitButton retryButton levelName objetiveText ornament1 ornament2 panelTransform replayKitPanel replayKitPopup");
        p.replayKitPanel.SetActive(false);
        p.replayKitPopup.SetActive(false);
        // Each sound type gets its own switch, named from the enum, for example "musicSwitch" and
        // "fxSwitch".
        foreach (SoundSettings.SoundType type in new[] { SoundSettings.SoundType.music, SoundSettings.SoundType.fx })
        {
            SoundSettings s = GameScene.Add<SoundSettings>(type + "Switch", p.transform);
            s.soundType = type;
            // The switch's "Off" image is a child created here rather than wired by name.
            s._image = GameScene.Go("Off", s.transform);
        }
        return p.gameObject;
    }

    // How to play: the boosters' labels, whose translations hold the quantity to fill in.
    static GameObject HowToPlay()
    {
        HowToPlayPopover p = Popover<HowToPlayPopover>("multiplier1 growing1 double1");
        // The three labels are looked up by translation key. The keys must match the translation
        // table's entries exactly.
        p.multiplier1.gameObject.AddComponent<Localize>().key = "score_tuto_step3";
        p.growing1.gameObject.AddComponent<Localize>().key = "growing_tuto_step3";
        p.double1.gameObject.AddComponent<Localize>().key = "doubleball_tuto_step3";
        return p.gameObject;
    }
}
