// "Castle_Zone_Water": the map with its cover, camera rig, level pedestals, menu and popover canvases.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MapScene
{
    public static void Build()
    {
        // The controller first: its Start indexes the nodes that the camera rig's Start reads.
        MapController map = GameScene.Add<MapController>("MapController");
        GameObject rig = GameScene.Go("CameraRig", null, 0f, 10f);
        Camera camera = GameScene.Go("Main Camera", rig.transform, 0f, 0f, "MainCamera").AddComponent<Camera>();
        GameScene.Go("ModelsParent");
        ScrollRect scroll = GameScene.Add<ScrollRect>("CameraScrollCanvas");
        scroll.gameObject.AddComponent<Canvas>();
        GameScene.Wire(scroll, "content");
        MapDragLinear drag = rig.AddComponent<MapDragLinear>();
        drag.minPos = -20f;
        drag.maxPos = 180f;
        drag.scrollRect = scroll;

        GameScene.Wire(map, "OakenLowPoly");
        map.mapCamera = camera;
        map.cameraScrollCanvas = scroll.gameObject;
        map.friendIndicatorPrefab = Engine.Prefab(Indicator);
        map.firstIndicatorScale = map.secondIndicatorScale = map.thirdIndicatorScale = 1f;
        // The sparkle that flies from the marker to the menu when the next level unlocks a power-up.
        map.congratulationsParticlePrefab = Engine.Prefab(() => GameScene.Add<TravelParticle>("CongratulationsParticle").gameObject);
        map.congratulationsParticleDestination = GameScene.Go("CongratulationsDestination", rig.transform, 0f, 5f).transform;
        GameObject button = Engine.Prefab(LevelButtonPrefab);
        for (int n = 1; n <= 24; n++)
        {
            // Branch 0 holds levels 1 to 23 (23 is "coming soon"); the last node is branch 5's first level.
            LevelNode node = GameScene.Add<LevelNode>("Node" + n, map.transform);
            node.transform.position = new Vector3(n < 24 ? 0f : 8f, 0f, 50f + LevelNode.SEPARATION * (n < 24 ? n : 5));
            node.buttonPrefab = button;
            node.number = n < 24 ? n : 1;
            node.branch = n < 24 ? 0 : 5;
        }
        GameScene.Add<PedestalsManager>("PedestalsManager").roadblockPedestalPrefab = Engine.Prefab(RoadblockPedestalPrefab);

        Transform ui = GameScene.Go("MapUI").transform;
        GameScene.Add<EventSystem>("EventSystem", ui);
        GameScene.Add<Canvas>("Popovers", ui);
        GameScene.Add<Canvas>("RoadblockPopoverCanvas", ui);
        MapUIController mapUI = GameScene.Add<MapUIController>("MapUIController", ui);
        mapUI.mainCamera = camera;
        MenuController menu = GameScene.Add<MenuController>("Menu", mapUI.transform);
        menu.gameObject.AddComponent<CanvasGroup>();
        GameScene.Wire(menu, "LivesBtn CoinsBtn OfferIcon WheelBtn Others villagersParent sizeCurveX sizeCurveY");
        menu.WheelBtn.SetActive(false);
        menu.CoinsBtn.AddComponent<Button>().onClick.AddListener(mapUI.CoinsButtonClicked);
        // The lives count with its infinite sign, refill timer and plus button; the wheel's countdown and signs.
        menu.LivesBtn.AddComponent<TMPro.TextMeshProUGUI>();
        GameScene.Wire(menu.LivesBtn.AddComponent<LivesLabel>(), "nextLiveInText infiniteSymbol plusBtn");
        GameScene.Wire(menu.WheelBtn.AddComponent<WheelButton>(), "numSpinsText SignFree SignLocked");
        menu.timeAnimation = 0.3f;
        mapUI.menuParent = menu.gameObject;
        mapUI.menuController = map.menuController = menu;

        CoverCameraAnimation cover = GameScene.Add<CoverCameraAnimation>("Cover", ui);
        GameScene.Wire(cover, "FacebookButton animationCurve");
        GameScene.Wire(cover.FacebookButton.AddComponent<FacebookButton>(), "buttonText");
        cover.mainCamera = camera;
        cover.cameraScrollCanvas = scroll.gameObject;
        cover.endAngle = 20f;
        Button play = GameScene.Add<Button>("PlayButton", cover.transform);
        play.onClick.AddListener(cover.PlayButtonClicked);
        cover.PlayButton = play.gameObject;

        TreasureChest chest = GameScene.Add<TreasureChest>("TreasureChest", GameScene.Go("TreasureChestContainer").transform);
        chest.transform.position = new Vector3(4f, 0f, 50f + LevelNode.SEPARATION * 6);
        chest.id = "chest_1";
        chest.animator = chest.gameObject.AddComponent<Animator>();
        GameScene.Wire(chest, "idleParticles readyParticles clickParticles openParticles OpenedElements");
        chest.boxChestRenderer = chest.gameObject.AddComponent<MeshRenderer>();
        GameScene.Add<Chest>("Chest", chest.transform);
        // The chest's reward panel: the message, the slots for one to three rewards and each reward's prefab.
        TreasureChestController rewards = GameScene.Add<TreasureChestController>("TreasureChestController", ui);
        GameScene.Wire(rewards, "Treasure Shine ElementsAnimator Message Anim1Center Anim2Left Anim2Right Anim3Left Anim3Center Anim3Right ElemParticlesIdle ElemParticlesOff");
        rewards.Treasure.SetActive(false);
        rewards.Shine.AddComponent<RawImage>();
        foreach (string e in "Coins Snowgies SuperAim Undo AirDrop SunBlast Fireball GrowingBall DoubleBall InfiniteLives".Split(' '))
        {
            typeof(TreasureChestController).GetField(e + "Element").SetValue(rewards, Engine.Prefab(() => GameScene.Add<Text>(e + "Element").gameObject));
        }
        CastleTutorialsManager tutorials = GameScene.Add<CastleTutorialsManager>("CastleTutorialsManager", ui);
        tutorials.mapUIController = mapUI;
        tutorials.scrollRectCamera = scroll;
        tutorials.cofre = chest;
        // The map tutorials' popover (its background image, and the mask over the focused pedestal), texts and icons.
        Transform tutorialCanvas = GameScene.Add<Canvas>("TutorialCanvas", ui).gameObject.AddComponent<RectTransform>();
        GameScene.Wire(tutorials, "tutorialPopover info chestIcon pedestalTap playButton selectSnowgiesIcon snowgiesSelectedIcon zoomAnimation", tutorialCanvas);
        tutorials.tutorialPopover.gameObject.AddComponent<Image>();
        GameScene.Wire(tutorials.tutorialPopover, "maskedBackground");
        tutorials.tutorialPopover.maskedBackground.gameObject.AddComponent<MeshRenderer>();
        tutorials.tutorialPopover.maskedBackground.gameObject.SetActive(false);
        // The snowgies hint sits over the level popover's snowgies power-up, found by its tag.
        tutorials.selectSnowgiesIcon.AddComponent<RectTransform>();
        tutorials.selectSnowgiesIcon.AddComponent<SetPosAndScaleUIByTagRect>().tagName = MapPrefabs.SnowgiesTag;
        tutorials.selectSnowgiesIcon.SetActive(false);
        tutorials.selectSnowgiesIcon.AddComponent<Button>().onClick.AddListener(tutorials.SnowgiesSelected);
        tutorials.pedestalTap.AddComponent<Button>().onClick.AddListener(tutorials.BranchesTutorialLevelClicked);
        tutorials.playButton.AddComponent<Button>().onClick.AddListener(tutorials.PlayBranchLevel);
        // The chest hint, tapped while the chest tutorial covers the map, opens the chest.
        TutorialChest chestHint = tutorials.chestIcon.AddComponent<TutorialChest>();
        chestHint.cofre = chest;
        chestHint.tutorialPopover = tutorials.tutorialPopover;
        tutorials.chestIcon.AddComponent<Button>().onClick.AddListener(chestHint.ChestClic);
        tutorials.chestIcon.SetActive(false);
    }

    // The roadblock that stands on its level's node until it is unlocked.
    static GameObject RoadblockPedestalPrefab()
    {
        RoadblockPedestal r = GameScene.Add<RoadblockPedestal>("RoadblockPedestal");
        GameScene.Wire(r, "pivot destroyParticle particleSpawnPoint");
        GameScene.Go("Markers", r.pivot);
        return r.gameObject;
    }

    // A level pedestal: the button with its pivot (child 0 holds the markers), states and stars.
    static GameObject LevelButtonPrefab()
    {
        LevelButton b = GameScene.Add<LevelButton>("LevelButton");
        GameScene.Wire(b, "pivot activeObject inactiveObject star1 star2 star3 hollowStar1 hollowStar2 hollowStar3 digitXOO digitOXO digitOOX digitXO digitOX questionMark");
        b.numbers = new Sprite[10];
        for (int i = 0; i < 10; i++)
        {
            b.numbers[i] = new Sprite { name = "Digit" + i };
        }
        GameScene.Go("Markers", b.pivot);
        return b.gameObject;
    }

    // The player's and friends' marker: five children toggled by PedestalsManager.
    static GameObject Indicator()
    {
        GameObject go = GameScene.Go("Indicator", null, 0f, 0f, "UserIndicator");
        for (int i = 0; i < 5; i++)
        {
            GameScene.Go("Part" + i, go.transform);
        }
        return go;
    }
}
