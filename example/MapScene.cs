// "Castle_Zone_Water": the map with its cover, camera rig, level pedestals, menu and popover canvases.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MapScene
{
    public static void Build()
    {
        // The controller first: its Start indexes the nodes that the camera rig's Start reads.
        MapController map = Host.Add<MapController>("MapController");
        GameObject rig = Host.Make("CameraRig");
        rig.transform.position = new Vector3(0f, 10f, 0f);
        Camera camera = Host.Make("Main Camera", rig.transform, "MainCamera").AddComponent<Camera>();
        Host.Make("ModelsParent");

        GameObject scroll = Host.Make("CameraScrollCanvas");
        scroll.AddComponent<Canvas>();
        ScrollRect scrollRect = scroll.AddComponent<ScrollRect>();
        scrollRect.content = Host.Make("Content", scroll.transform).AddComponent<RectTransform>();
        MapDragLinear drag = rig.AddComponent<MapDragLinear>();
        drag.minPos = -20f;
        drag.maxPos = 100f;
        drag.scrollRect = scrollRect;

        map.mapCamera = camera;
        map.cameraScrollCanvas = scroll;
        map.OakenLowPoly = Host.Make("OakenLowPoly", map.transform);
        map.friendIndicatorPrefab = Engine.Prefab(Indicator);
        map.firstIndicatorScale = map.secondIndicatorScale = map.thirdIndicatorScale = 1f;
        GameObject button = Engine.Prefab(LevelButtonPrefab);
        for (int n = 1; n <= 13; n++)
        {
            Node(map.transform, button, n, 0, new Vector3(0f, 0f, 50f + LevelNode.SEPARATION * n));
        }
        Node(map.transform, button, 1, 5, new Vector3(8f, 0f, 50f + LevelNode.SEPARATION * 5));
        PedestalsManager pedestals = Host.Add<PedestalsManager>("PedestalsManager");
        pedestals.roadblockPedestalPrefab = Engine.Prefab(() => new GameObject("RoadblockPedestal"));

        GameObject ui = Host.Make("MapUI");
        Host.Add<EventSystem>("EventSystem", ui.transform);
        Host.Add<Canvas>("Popovers", ui.transform);
        Host.Add<Canvas>("RoadblockPopoverCanvas", ui.transform);
        MapUIController mapUI = Host.Add<MapUIController>("MapUIController", ui.transform);
        mapUI.mainCamera = camera;
        MenuController menu = Host.Add<MenuController>("Menu", mapUI.transform);
        menu.gameObject.AddComponent<CanvasGroup>();
        menu.LivesBtn = Host.Make("LivesBtn", menu.transform);
        menu.CoinsBtn = Host.Make("CoinsBtn", menu.transform);
        menu.OfferIcon = Host.Make("OfferIcon", menu.transform);
        menu.WheelBtn = Host.Make("WheelBtn", menu.transform);
        menu.WheelBtn.SetActive(false);
        menu.Others = Host.Make("Others", menu.transform);
        menu.villagersParent = Host.Make("Villagers", menu.transform);
        menu.sizeCurveX = menu.sizeCurveY = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        menu.timeAnimation = 0.3f;
        mapUI.menuParent = menu.gameObject;
        mapUI.menuController = map.menuController = menu;

        CoverCameraAnimation cover = Host.Add<CoverCameraAnimation>("Cover", ui.transform);
        cover.mainCamera = camera;
        cover.cameraScrollCanvas = scroll;
        cover.animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        cover.endAngle = 20f;
        cover.FacebookButton = Host.Make("FacebookButton", cover.transform);
        Button play = Host.Add<Button>("PlayButton", cover.transform);
        play.onClick.AddListener(cover.PlayButtonClicked);
        cover.PlayButton = play.gameObject;

        TreasureChest chest = Host.Add<TreasureChest>("TreasureChest", Host.Make("TreasureChestContainer").transform);
        chest.transform.position = new Vector3(4f, 0f, 50f + LevelNode.SEPARATION * 6);
        chest.id = "chest_1";
        chest.animator = chest.gameObject.AddComponent<Animator>();
        chest.idleParticles = Host.Make("IdleParticles", chest.transform);
        chest.readyParticles = Host.Make("ReadyParticles", chest.transform);
        chest.clickParticles = Host.Make("ClickParticles", chest.transform);
        chest.openParticles = Host.Make("OpenParticles", chest.transform);
        chest.OpenedElements = Host.Make("OpenedElements", chest.transform);
        CastleTutorialsManager tutorials = Host.Add<CastleTutorialsManager>("CastleTutorialsManager", ui.transform);
        tutorials.mapUIController = mapUI;
        tutorials.scrollRectCamera = scrollRect;
        tutorials.cofre = chest;
    }

    static void Node(Transform parent, GameObject button, int number, int branch, Vector3 position)
    {
        LevelNode node = Host.Add<LevelNode>("Node_" + branch + "_" + number, parent);
        node.transform.position = position;
        node.buttonPrefab = button;
        node.number = number;
        node.branch = branch;
    }

    // A level pedestal: the button with its pivot (child 0 holds the markers), states and stars.
    static GameObject LevelButtonPrefab()
    {
        LevelButton b = Host.Add<LevelButton>("LevelButton");
        b.pivot = Host.Make("Pivot", b.transform).transform;
        Host.Make("Markers", b.pivot);
        b.activeObject = Host.Make("Active", b.transform);
        b.inactiveObject = Host.Make("Inactive", b.transform);
        b.star1 = Host.Make("Star1", b.transform);
        b.star2 = Host.Make("Star2", b.transform);
        b.star3 = Host.Make("Star3", b.transform);
        b.hollowStar1 = Host.Make("HollowStar1", b.transform);
        b.hollowStar2 = Host.Make("HollowStar2", b.transform);
        b.hollowStar3 = Host.Make("HollowStar3", b.transform);
        return b.gameObject;
    }

    // The player's and friends' marker: five children toggled by PedestalsManager.
    static GameObject Indicator()
    {
        GameObject go = Host.Make("Indicator", null, "UserIndicator");
        for (int i = 0; i < 5; i++)
        {
            Host.Make("Part" + i, go.transform);
        }
        return go;
    }
}
