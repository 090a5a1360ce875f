/*
 * Runs the level map scene. On Start it indexes every LevelNode child by (number, branch), finds
 * the next locked roadblock, places the current user's indicator on a node and starts config and
 * save loading. Static state (blockMapButtons, the instance, and the last indicator position and
 * last level won, both cached from PlayerPrefs) is shared with other map code. Messenger events
 * drive later refreshes. After a win, TryGetButtons, TryGetPlayerIndicator and
 * PlayerAnimationCoroutine run in that order: they find both map buttons and the player indicator,
 * slide the indicator across, may show the Oaken popover or a power-up particle, and then open the
 * next level summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElmeNex.Core;
using UnityEngine;

public class MapController : MonoBehaviour, ITargetFrameRateDefiner
{
    /// <summary>
    /// Set while the player indicator moves between buttons. It is cleared at the end of the
    /// animation chain, when a power-up particle arrives, or by the delayed DisableBlockPedestals
    /// calls, which act as a fallback.
    /// </summary>
    public static bool blockMapButtons;
    /// <summary>
    /// Read and reset in Start; when it is set, MapIntro plays once.
    /// </summary>
    public static bool comingFromLevelZero;
    private const int WHEN_SHOW_OAKEN = 7;
    private const float BOUNDING_BOX_EXTRA_DEPTH = 1f;
    /// <summary>
    /// Filled once in Start. If two nodes share a (number, branch) pair, the last one found wins.
    /// GetNode checks the key first, but most other lookups index this dictionary directly.
    /// </summary>
    private Dictionary<Level.LevelIndex, LevelNode> nodesByIndex = new Dictionary<Level.LevelIndex, LevelNode>();
    public Camera mapCamera;
    public GameObject cameraScrollCanvas;
    public int cameraMovementStartLevel = 10;
    public GameObject friendIndicatorPrefab;
    /// <summary>
    /// Local-space offset from a button pivot that sets where the indicator starts and ends, with
    /// small vertical nudges (+0.17 at the start, -0.15 at the end).
    /// </summary>
    public Vector3 friendPosOffset;
    public float firstIndicatorScale;
    public float secondIndicatorScale;
    public float thirdIndicatorScale;
    public AnimationCurve branchScaleCurve;
    public GameObject congratulationsParticlePrefab;
    public Transform congratulationsParticleDestination;
    /// <summary>
    /// When true, the next level summary is not opened automatically after the animation, after the
    /// power-up continue button, or in ShowNextLevelSummary.
    /// </summary>
    public static bool levelSummaryClosedWithCloseBtn;
    /// <summary>
    /// Set by the CoverAnimationEnded event. It selects 30 fps over 60 fps, and
    /// PlayerAnimationCoroutine waits for it before the indicator leaves its start button.
    /// </summary>
    private bool coverEnded;
    public GameObject OakenLowPoly;
    public float branchAppearSpeed = 1f;
    /// <summary>
    /// Camera z position where MapIntro starts; introDuration is the length of that intro in
    /// seconds.
    /// </summary>
    public float introAnimPosition = -120f;
    public float introDuration = 3.9f;

    /// <summary>
    /// Caches for the two PlayerPrefs-backed properties below; null means the next read goes back
    /// to PlayerPrefs.
    /// </summary>
    private static Nullable<Level.LevelIndex> indicatorPosition;
    private static Nullable<Level.LevelIndex> levelWon;
    public static MapController instance;
    private int nodesInMainBranch;
    public MenuController menuController;
    /// <summary>
    /// The unlocked-pending roadblock with the lowest level above MaxLevel, or null; recomputed by
    /// RefreshRoadblockInfo.
    /// </summary>
    public static Roadblock NextRoadblock { get; private set; }
    public static bool IsUserInRoadblock
    {
        get
        {
            // True only when that roadblock sits on the very next level, for example MaxLevel 19
            // with a roadblock at level 20.
            return NextRoadblock != null && NextRoadblock.level == Singleton<SaveManager>.Instance.User.MaxLevel + 1;
        }
    }

    public System.Action movementCallback;
    private ResizableMapButton lastToButton;
    private bool congratulationsShowed;
    private bool oakenShowed;
    /// <summary>
    /// Read lazily from PlayerPrefs. A stored value of 0 or less, including a missing key (GetInt
    /// returns 0), gives the sentinel with Number -1. The setter stores CodifiedIndex and clears
    /// the cache, so the next read rebuilds it from the stored value.
    /// </summary>
    public static Level.LevelIndex LastIndicatorPosition
    {
        get
        {
            int lastLevel;
            if (MapController.indicatorPosition == null)
            {
                lastLevel = PlayerPrefs.GetInt("LastIndicatorPosition");
                if (lastLevel > 0)
                {
                    MapController.indicatorPosition = new Level.LevelIndex(lastLevel, true);
                }
                else
                {
                    MapController.indicatorPosition = new Level.LevelIndex(-1, false);
                }
            }
            return MapController.indicatorPosition.Value;
        }
        set
        {
            PlayerPrefs.SetInt("LastIndicatorPosition", value.CodifiedIndex);
            MapController.indicatorPosition = null;
        }
    }
    public static Level.LevelIndex LevelWon
    {
        get
        {
            int lastLevel;
            if (MapController.levelWon == null)
            {
                lastLevel = PlayerPrefs.GetInt("LastLevelWon");
                // The win is consumed as soon as it is read: the pref is zeroed, so after the
                // cache is cleared (Awake, user info loaded, logout) the next read yields the -1
                // sentinel unless a new win was written.
                PlayerPrefs.SetInt("LastLevelWon", 0);
                if (lastLevel > 0)
                {
                    MapController.levelWon = new Level.LevelIndex(lastLevel, true);
                }
                else
                {
                    MapController.levelWon = new Level.LevelIndex(-1, false);
                }
            }

            return MapController.levelWon.Value;
        }
    }
    public LevelNode GetNode(Level.LevelIndex index)
    {
        // Returns null for an index that has no node.
        return this.nodesByIndex.ContainsKey(index) ? this.nodesByIndex[index] : null;
    }

    /// <summary>
    /// Statics outlive scene loads, so the map flags and both caches are reset here. The loading
    /// timing is logged only once per app run, guarded by AnalyticsManager.mainLoading.
    /// </summary>
    private void Awake()
    {
        MapController.instance = this;
        MapController.blockMapButtons = false;
        MapController.levelWon = null;
        MapController.indicatorPosition = null;
        if (!AnalyticsManager.mainLoading)
        {
            AnalyticsManager.mainLoading = true;
            Singleton<AnalyticsManager>.Instance.Timing(Singleton<SaveManager>.Instance.User.MaxLevel.ToString(), "main_loading", Time.time.ToString(), string.Empty, string.Empty);
        }
    }

    private IEnumerator Start()
    {
        Messenger.AddListener("CoverAnimationEnded", new Callback(this.OnCoverEnded));
        Messenger.AddListener("OverlayHidden", new Callback(this.SetTargetFrameRate));
        Messenger.AddListener("UserInfoLoaded", new Callback(this.OnUserInfoLoaded));
        Messenger.AddListener("LeaderboardLoaded", new Callback(this.OnLeaderboardLoaded));
        Messenger.AddListener("RoadblockUnlocked", new Callback(this.OnRoadblockUnlocked));
        Messenger.AddListener<string>("TravelParticleArrived", new Callback<string>(this.OnTravelParticleArrived));
        // Listeners are registered before LevelLoaded is broadcast, so any event raised in
        // response is not missed.
        Messenger.Broadcast<Camera>("LevelLoaded", this.mapCamera);

        // The true argument includes inactive nodes; all later lookups rely on this index, so it
        // must be built before the indicator is placed.
        LevelNode[] nodes = base.GetComponentsInChildren<LevelNode>(true);
        foreach (LevelNode node in nodes)
        {
            Level.LevelIndex index = new Level.LevelIndex(node.number, node.branch);
            this.nodesByIndex[index] = node;
            if (node.branch == 0)
            {
                this.nodesInMainBranch++;
            }
        }

        RefreshRoadblockInfo();

        this.OakenLowPoly.SetActive(Singleton<WheelManager>.Instance.Active);

        // Discards a stored indicator position that is stale. That is the case for a main-branch
        // position that is neither MaxLevel nor MaxLevel - 1, or for a Branch value above
        // MaxLevel. With MaxLevel 12, a stored position of (11, 0) is kept and (9, 0) is reset.
        if ((MapController.LastIndicatorPosition.Branch == 0 && MapController.LastIndicatorPosition.Number != Singleton<SaveManager>.Instance.User.MaxLevel && (MapController.LastIndicatorPosition.Branch == 0 && MapController.LastIndicatorPosition.Number != Singleton<SaveManager>.Instance.User.MaxLevel - 1)) || MapController.LastIndicatorPosition.Branch > Singleton<SaveManager>.Instance.User.MaxLevel)
        {
            MapController.LastIndicatorPosition = new Level.LevelIndex(-1, false);
        }

        // MaxLevel + 1 is the level the user can play next.
        this.TryInstantiateUserIndicator(Singleton<SaveManager>.Instance.User, Singleton<SaveManager>.Instance.User.MaxLevel + 1);
        // Runs the same indicator cleanup as the LeaderboardLoaded event.
        OnLeaderboardLoaded();

        // SaveManager.Init waits for the config load only when no load has finished or started;
        // otherwise it runs at once.
        if (!Singleton<AppConfig>.Instance.ConfigLoaded && !Singleton<AppConfig>.Instance.ConfigPending)
        {
            Singleton<AppConfig>.Instance.LoadConfig(() =>
            {
                Singleton<SaveManager>.Instance.Init();
            });
        }
        else
        {
            Singleton<SaveManager>.Instance.Init();
        }

        CurveMeshBounds(GameObject.Find("ModelsParent"));
        Singleton<QualityBenchmark>.Instance.StartBenchmark("Map");

        if (MapController.comingFromLevelZero)
        {
            MapController.comingFromLevelZero = false;
            StartCoroutine(MapController.instance.MapIntro());
        }
        Singleton<AppConfig>.Instance.ConfigureTimeSettingsInMap();

        // -1 is SleepTimeout.NeverSleep, so the screen stays on while the map is open.
        Screen.sleepTimeout = -1;

        yield return null;
    }
    void OnDestroy()
    {
        // Mirrors the listeners added in Start, one removal for each.
        Messenger.RemoveListener("CoverAnimationEnded", new Callback(this.OnCoverEnded));
        Messenger.RemoveListener("OverlayHidden", new Callback(this.SetTargetFrameRate));
        Messenger.RemoveListener("UserInfoLoaded", new Callback(this.OnUserInfoLoaded));
        Messenger.RemoveListener("LeaderboardLoaded", new Callback(this.OnLeaderboardLoaded));
        Messenger.RemoveListener("RoadblockUnlocked", new Callback(this.OnRoadblockUnlocked));
        Messenger.RemoveListener<string>("TravelParticleArrived", new Callback<string>(this.OnTravelParticleArrived));
        MapController.instance = null;
    }

    /// <summary>
    /// Other code assigns movementCallback to run per-frame movement; it runs only while it is
    /// non-null.
    /// </summary>
    private void Update()
    {
        if (this.movementCallback != null)
        {
            this.movementCallback();
        }
    }

    /// <summary>
    /// Does nothing while the overlay is shown. Otherwise it uses 30 fps once the cover animation
    /// has ended and 60 fps before, and writes the value only when it changes.
    /// </summary>
    public void SetTargetFrameRate()
    {
        if (PersistentSingleton<Overlay>.Instance.IsShowed)
            return;

        if (coverEnded)
        {
            if (Application.targetFrameRate != 30)
            {
                Application.targetFrameRate = 30;
            }
        }
        else
        {
            if (Application.targetFrameRate != 60)
            {
                Application.targetFrameRate = 60;
            }
        }
    }

    /// <summary>
    /// Hides the scroll canvas while the camera eases from introAnimPosition to the drag's lower
    /// limit, then re-enables the canvas and opens level 1.
    /// </summary>
    private IEnumerator MapIntro()
    {
        this.cameraScrollCanvas.GetComponent<Canvas>().enabled = false;

        AnimationCurve posCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        Transform cameraTransform = MapDragLinear.Instance.transform;

        // Lower limit shifted inward by the elastic margin. With minPos 0, maxPos 100 and
        // elasticPortion 0.1 the target is 10.
        float minPos = (MapDragLinear.Instance.minPos + (MapDragLinear.Instance.maxPos - MapDragLinear.Instance.minPos) * MapDragLinear.Instance.elasticPortion);

        Application.targetFrameRate = 60;
        float _t = 0;
        while (_t < 1f)
        {
            // Evaluate(1 - t) runs from 1 to 0, so z starts at introAnimPosition (-120 by default)
            // and eases to the limit (10 in the example above).
            cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, minPos + posCurve.Evaluate(1 - _t) * (this.introAnimPosition - minPos));
            // Lets drag listeners react as if the user had scrolled.
            Messenger.Broadcast("CameraDrag");
            yield return null;
            _t += Time.deltaTime / this.introDuration;
        }
        this.cameraScrollCanvas.GetComponent<Canvas>().enabled = true;
        Application.targetFrameRate = 30;
        this.nodesByIndex[new Level.LevelIndex(1, false)].GetComponentInChildren<ResizableMapButton>().OnClick(true);
    }

    /// <summary>
    /// Picks the lowest roadblock above MaxLevel whose roadblock_unlocked_ pref is 0. With MaxLevel
    /// 25 and roadblocks at 20, 30 and 40, it picks 30, or 40 if 30 is already unlocked. Because
    /// the comparison is strict, the first roadblock seen wins a tie.
    /// </summary>
    public static void RefreshRoadblockInfo()
    {
        NextRoadblock = null;

        foreach (KeyValuePair<string, Roadblock> info in Singleton<AppConfig>.Instance.Roadblocks)
        {
            if (Singleton<SaveManager>.Instance.User.MaxLevel < info.Value.level && Singleton<SaveManager>.Instance.User.GetIntProgressPref("roadblock_unlocked_" + info.Key, 0) == 0)
            {
                if (NextRoadblock == null || NextRoadblock.level > info.Value.level)
                {
                    NextRoadblock = info.Value;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the node after the last win, else the node after the last indicator position, else
    /// main-branch node MaxLevel + 1, and steps back one if that node is missing. It returns the
    /// node's z, shifted by -offset and cameraExtraOffset, as a 0..1 fraction. With min 0, max 200,
    /// z 60, offset 10 and extra 0, the result is 0.25. Reading LevelWon here may consume the
    /// stored win.
    /// </summary>
    public float GetInitialCameraPosition(float minPos, float maxPos, float offset)
    {
        Level.LevelIndex index;
        if (MapController.LevelWon.Number != -1)
        {
            index = new Level.LevelIndex(MapController.LevelWon.Number + 1, MapController.LevelWon.Branch);
        }
        else if (MapController.LastIndicatorPosition.Number != -1)
        {
            index = new Level.LevelIndex(MapController.LastIndicatorPosition.Number + 1, MapController.LastIndicatorPosition.Branch);
        }
        else
        {
            index = new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel + 1, 0);
        }

        if (!this.nodesByIndex.ContainsKey(index))
        {
            index = new Level.LevelIndex(index.Number - 1, index.Branch);
        }

        return Mathf.Clamp01(Mathf.InverseLerp(minPos, maxPos, this.nodesByIndex[index].transform.position.z - offset + this.nodesByIndex[index].cameraExtraOffset));
    }

    /// <summary>
    /// Above LOW quality, grows each mesh's bounds downward only. The centre drops by 0.5 and the
    /// height grows by 1, so the bottom moves down 1 unit while the top stays put. Accessing
    /// MeshFilter.mesh gives each filter its own mesh instance.
    /// </summary>
    public void CurveMeshBounds(GameObject parent)
    {
        if (Singleton<AppConfig>.Instance.Quality > QualityLevel.LOW)
        {
            MeshFilter[] filters = parent.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter filter in filters)
            {
                filter.mesh.bounds = new Bounds(filter.mesh.bounds.center - (Vector3.up * MapController.BOUNDING_BOX_EXTRA_DEPTH / 2f), filter.mesh.bounds.size + (Vector3.up * MapController.BOUNDING_BOX_EXTRA_DEPTH));
            }
        }
    }

    private void OnRoadblockUnlocked()
    {
        // Swaps the pedestal on the roadblock's main-branch node.
        RoadblockPedestal rp = this.nodesByIndex[new Level.LevelIndex(MapController.NextRoadblock.level, false)].GetComponentInChildren<RoadblockPedestal>();
        if (rp != null)
        {
            rp.SubstituteAndDestroy(this.nodesByIndex[new Level.LevelIndex(MapController.NextRoadblock.level, false)]);
        }
        // Cleared so IsUserInRoadblock reads false until the next RefreshRoadblockInfo.
        MapController.NextRoadblock = null;
    }

    /// <summary>
    /// Rebuilds user state after user info arrives. It recomputes the roadblock, forgets the stored
    /// indicator position and the cached win, removes the old indicators and places the user again.
    /// </summary>
    private void OnUserInfoLoaded()
    {
        RefreshRoadblockInfo();
        MapController.LastIndicatorPosition = new Level.LevelIndex(-1, false);
        MapController.levelWon = null;
        MapController.indicatorPosition = null;
        PedestalsManager.instance.DeleteUserIndicators(true, false);
        this.TryInstantiateUserIndicator(Singleton<SaveManager>.Instance.User, Singleton<SaveManager>.Instance.User.MaxLevel + 1);

    }

    private void OnLeaderboardLoaded()
    {
        PedestalsManager.instance.DeleteUserIndicators(false, true);
    }

    private void OnUserLoggedIn(bool loggedIn)
    {
        // Closes the loading screen with no follow-up action.
        Messenger.Broadcast<Action>("CloseLoading", null);
    }

    private void OnUserProgresUpdated()
    {
        Messenger.Broadcast<Action>("CloseLoading", null);
        SpecialOffer.ResetSpecialOffer();
    }

    /// <summary>
    /// Runs the same reset as OnUserInfoLoaded, minus the roadblock refresh, but passes true for
    /// both DeleteUserIndicators flags; it acts only when loggedOut is true.
    /// </summary>
    private void OnLogout(bool loggedOut)
    {
        if (loggedOut)
        {
            MapController.LastIndicatorPosition = new Level.LevelIndex(-1, false);
            MapController.levelWon = null;
            MapController.indicatorPosition = null;
            PedestalsManager.instance.DeleteUserIndicators(true, true);
            this.TryInstantiateUserIndicator(Singleton<SaveManager>.Instance.User, Singleton<SaveManager>.Instance.User.MaxLevel + 1);
        }
    }

    public void TryInstantiateUserIndicator(FacebookUser userData, int maxLevel)
    {
        // No indicator is placed for level 0 or level 106; StartPlayerIndicatorSequence skips the
        // same two numbers.
        if (maxLevel == 0 || maxLevel == 106)
        {
            return;
        }

        // When maxLevel has no node but maxLevel - 1 does, step back once; with no node at the
        // result, no indicator is placed.
        if (!this.nodesByIndex.ContainsKey(new Level.LevelIndex(maxLevel, false)) && this.nodesByIndex.ContainsKey(new Level.LevelIndex(maxLevel - 1, false)))
        {
            maxLevel--;
        }

        if (this.nodesByIndex.ContainsKey(new Level.LevelIndex(maxLevel, false)))
        {
            LevelNode unlockedNode = this.nodesByIndex[new Level.LevelIndex(maxLevel, false)];
            if (userData == Singleton<SaveManager>.Instance.User)
            {
                // Without a recorded win, and while WheelChestTutorial is 0, a previous level that
                // carries the SUPER_AIM tutorial writes a cached win at maxLevel - 2. This sends
                // the code below down the win path: with maxLevel 8 the cached win is 6, the
                // target is node 6 + 2 = 8, and the animation starts from 7.
                if (MapController.LevelWon.Number == -1 && Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelChestTutorial", 0) == 0)
                {
                    Level.LevelIndex prevLevelIndex = new Level.LevelIndex(maxLevel - 1, false);
                    if (Level.Instance.tutorialsByLevel.ContainsKey(prevLevelIndex.CodifiedIndex) && Level.Instance.tutorialsByLevel[prevLevelIndex.CodifiedIndex] == Tutorials.SUPER_AIM)
                    {
                        MapController.levelWon = new Level.LevelIndex(maxLevel - 2, false);
                    }
                }

                // The code pairs side branch b with main-branch node b (see TryGetButtons). When
                // branch maxLevel - 1 exists, and either a main-branch win is recorded or no win
                // is recorded and the score for LevelIndex(0, maxLevel - 1) is below 0, the
                // indicator stays on main-branch node maxLevel - 1 without animating.
                if (maxLevel > 1 && this.nodesByIndex.ContainsKey(new Level.LevelIndex(1, maxLevel - 1)) && (MapController.LevelWon.Number != -1 && MapController.LevelWon.Branch == 0 || MapController.LevelWon.Number == -1 && Singleton<SaveManager>.Instance.User.GetScore(new Level.LevelIndex(0, maxLevel - 1).CodifiedIndex) < 0))
                {
                    unlockedNode = this.nodesByIndex[new Level.LevelIndex(maxLevel - 1, false)];
                }
                else if (MapController.LevelWon.Number != -1)
                {
                    // Targets the node two numbers past the win on the win's branch, falling back
                    // to main-branch node maxLevel.
                    if (this.nodesByIndex.ContainsKey(new Level.LevelIndex(MapController.LevelWon.Number + 1 + 1, MapController.LevelWon.Branch)))
                    {
                        unlockedNode = this.nodesByIndex[new Level.LevelIndex(MapController.LevelWon.Number + 1 + 1, MapController.LevelWon.Branch)];
                    }
                    else
                    {
                        unlockedNode = this.nodesByIndex[new Level.LevelIndex(maxLevel, 0)];
                    }

                    // Stores the node before the target so the next map load and the animation
                    // agree on the start point.
                    MapController.LastIndicatorPosition = new Level.LevelIndex(unlockedNode.number - 1, unlockedNode.branch);
                    this.StartPlayerIndicatorSequence(unlockedNode);
                }
                else if (MapController.LastIndicatorPosition.Number != -1)
                {
                    // With no win, the indicator returns to the node after its last stored
                    // position.
                    unlockedNode = this.nodesByIndex[new Level.LevelIndex(MapController.LastIndicatorPosition.Number + 1, MapController.LastIndicatorPosition.Branch)];
                    if (ShowLivesNotifications()) {
                        // Invoke calls by method name, so the string must match the method name
                        // exactly.
                        Invoke("ShowNotificationsPopoverLivesMode", 0.5f);
                    }
                }
            }

            // Other users (not the current one) go straight to main-branch node maxLevel without
            // any win handling.
            unlockedNode.users.Add(userData);
            PedestalsManager.instance.InstantiateUserIndicator(userData, unlockedNode);
        }
    }

    public void StartPlayerIndicatorSequence(LevelNode unlockedNode)
    {
        if (unlockedNode.number == 0 || unlockedNode.number == 106)
        {
            return;
        }

        // The work runs as a coroutine because the map buttons may not exist yet.
        this.StartCoroutine(TryGetButtons(unlockedNode));
    }

    private IEnumerator TryGetButtons(LevelNode unlockedNode)
    {
        // The two delayed clears at 3 s and 6 s unblock the buttons even if the chain below stops
        // early.
        MapController.blockMapButtons = true;
        Invoke("DisableBlockPedestals", 3f);
        Invoke("DisableBlockPedestals", 6f);

        ResizableMapButton currentLevel = null;
        ResizableMapButton nextLevel = null;

        float timeOut = 0;
        do
        {
            Level.LevelIndex index;
            // The first node of a side branch is preceded by the node built from its branch value.
            // For example, node (1, 12) looks up LevelIndex(12, false); any other node uses number
            // - 1 on the same branch.
            if (unlockedNode.number == 1 && unlockedNode.branch != 0)
            {
                index = new Level.LevelIndex(unlockedNode.branch, false);
            }
            else
            {
                index = new Level.LevelIndex(unlockedNode.number - 1, unlockedNode.branch);
            }

            if (this.nodesByIndex.ContainsKey(index))
            {
                currentLevel = this.nodesByIndex[index].GetComponentInChildren<ResizableMapButton>();
            }

            nextLevel = unlockedNode.GetComponentInChildren<ResizableMapButton>();

            timeOut += Time.deltaTime;
            yield return null;
        }
        while ((currentLevel == null || nextLevel == null) && timeOut < 0.5f);

        // The animation continues only when a target exists and differs from the start button;
        // otherwise the buttons are unblocked.
        if (nextLevel != null && nextLevel != currentLevel)
        {
            this.StartCoroutine(TryGetPlayerIndicator(currentLevel, nextLevel));
        }
        else
        {
            MapController.blockMapButtons = false;
        }
    }

    private void DisableBlockPedestals()
    {
        MapController.blockMapButtons = false;
    }

    private IEnumerator TryGetPlayerIndicator(ResizableMapButton currentLevel, ResizableMapButton nextLevel)
    {
        GameObject playerIndicator = null;
        float timeOut = 0;
        do
        {
            // Takes the last tagged indicator whose name starts with "Player -".
            foreach (GameObject indicator in GameObject.FindGameObjectsWithTag("UserIndicator"))
            {
                if (indicator.name.StartsWith("Player -"))
                {
                    playerIndicator = indicator;
                }
            }

            timeOut += Time.deltaTime;
            yield return null;
        }
        while (playerIndicator == null && timeOut < 0.5f);

        bool allLevelsCompleted = false;
        // A start button numbered 0 or 106 hides the indicator and skips the animation.
        if (currentLevel is LevelButton)
        {
            LevelButton lb = currentLevel as LevelButton;
            if (lb.number == 106 || lb.number == 0)
            {
                allLevelsCompleted = true;
                playerIndicator.SetActive(false);
            }
        }

        if (playerIndicator != null && !allLevelsCompleted)
        {
            this.StartCoroutine(PlayerAnimationCoroutine(playerIndicator, currentLevel, nextLevel, 0.28f, 0.78f));
        }
        else
        {
            MapController.blockMapButtons = false;
        }
    }

    private IEnumerator PlayerAnimationCoroutine(GameObject playerIndicator, ResizableMapButton from, ResizableMapButton to, float delay, float duration)
    {
        // This early exit leaves blockMapButtons to the delayed DisableBlockPedestals calls.
        if (playerIndicator == null || to == null)
        {
            yield break;
        }

        if (to is LevelButton && (to as LevelButton).branch == 0)
        {
            // A main-branch target after a side-branch win does not animate.
            if (MapController.LevelWon.Branch > 0)
            {
                MapController.blockMapButtons = false;
                yield break;
            }
        }

        this.cameraScrollCanvas.SetActive(false);

        Transform toPivot = to.pivot.GetChild(0);
        Vector3 fromPos, toPos;
        // Normal path: the indicator is parked on the start pivot, then waits for the delay and
        // for the cover to end. The pending unblocks are cancelled and rescheduled so the 3 s and
        // 6 s fallbacks count from when movement begins.
        if (from != null)
        {
            Transform fromPivot = from.pivot.GetChild(0);

            yield return new WaitForSeconds(0.1f);

            fromPos = fromPivot.position + fromPivot.TransformVector(this.friendPosOffset + Vector3.up*0.17f);
            toPos = toPivot.position + toPivot.TransformVector(this.friendPosOffset - Vector3.up*0.15f);

            playerIndicator.transform.SetParent(fromPivot, true);
            playerIndicator.transform.position = fromPos;
            playerIndicator.transform.rotation = toPivot.rotation;

            yield return new WaitForSeconds(delay);
            // Remembered so the Oaken resume, the power-up continue button and
            // ShowNextLevelSummary can reach this target.
            this.lastToButton = to;

            CancelInvoke("DisableBlockPedestals");
            while (!this.coverEnded)
            {
                yield return null;
            }
            Invoke("DisableBlockPedestals", 3f);
            Invoke("DisableBlockPedestals", 6f);

            // unparent pointer
            playerIndicator.transform.SetParent(null, true);
            playerIndicator.transform.position = fromPos;
            playerIndicator.transform.rotation = toPivot.rotation;
        }
        else
        {
            // Resume path (from is null, used after the Oaken popover): the indicator continues
            // from where it stopped, taking half the duration.
            fromPos = playerIndicator.transform.position;
            toPos = toPivot.position + toPivot.TransformVector(this.friendPosOffset - Vector3.up*0.15f);
            duration /= 2;
        }

        bool showLevelSummary = true;
        // The summary is not opened for node 1 of branch 5.
        if (to is LevelButton && (to as LevelButton).branch == 5 && (to as LevelButton).number == 1)
        {
            showLevelSummary = false;
        }

        // The Oaken sequence and the power-up unlock exclude each other; only the power-up case is
        // logged here.
        bool showOaken = ShowOaken();
        PowerUpType powerUpToUnlock = PowerUpType.NONE;
        if (!showOaken) {
             powerUpToUnlock = GetPowerUpToUnlock(to);
            if (powerUpToUnlock != PowerUpType.NONE) {
                Singleton<FTUELogsManager>.Instance.LogFTUE("_congratulations_displayed", Level.Instance.SelectedLevel);
            }
        }
        

        
        bool particleTraveling = false;
        float time = 0f;
        while (time < duration)
        {
            yield return null;

            time += Time.deltaTime;
            // Moves the indicator linearly from start to end, reaching toPos when time equals
            // duration.
            playerIndicator.transform.position = Vector3.Lerp(fromPos, toPos, time / duration);
            playerIndicator.transform.rotation = toPivot.rotation;

            if (showOaken) {
                // Runs once per controller, at the halfway point, and only when the wheel is
                // active. At medium or high quality it spawns a particle (destroyed after 3 s) and
                // waits 1.8 s. It then ends the animation mid-path and resumes through
                // OnOakenPopoverHidden once the overlay hides; on that rerun oakenShowed is
                // already true, so the loop finishes normally.
                if (!oakenShowed && time >= duration * 0.5f && Singleton<WheelManager>.Instance.Active)
                {
                    oakenShowed = true;

                    // instantiate particle
                    if ((Singleton<AppConfig>.Instance.Quality == QualityLevel.MEDIUM  || Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH  )){
                        GameObject particlePrefab = Resources.Load<GameObject>("OnDemand/Particles/Particle_OakenCart");
                        GameObject particle = Instantiate(particlePrefab);
                        Destroy(particle, 3f);
                        yield return new WaitForSeconds(1.8f);
                    }

                    this.cameraScrollCanvas.SetActive(true);
                    Messenger.Broadcast("PlayerAnimationEnded");
                        
                    Messenger.AddListener("OverlayHidden", new Callback(OnOakenPopoverHidden));
                    UIController.PopoverAction(true, () => {
                        (UIController.Instance as MapUIController).oakenPopover.Show();
                    }, UISound.NONE);
                    yield break;
                }
            } else {
                // At the halfway point, once per controller, the power-up reward replaces the
                // summary. A TravelParticle carries "UnlockPowerUp_" plus the enum's int value to
                // OnTravelParticleArrived, which shows the popover; without that component the
                // popover opens immediately.
                if (!congratulationsShowed &&  powerUpToUnlock != PowerUpType.NONE && time >= duration * 0.5f)
                {
                    congratulationsShowed = true;
                    showLevelSummary = false;
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.powerUpUnlocked);
                    GameObject congratulationsParticle = Instantiate(this.congratulationsParticlePrefab, playerIndicator.transform.position, Quaternion.identity);

                    TravelParticle travelParticle = congratulationsParticle.GetComponent<TravelParticle>();
                    if (travelParticle != null)
                    {
                        travelParticle.particleInfo = "UnlockPowerUp_" + (int)powerUpToUnlock;
                        travelParticle.paused = false;
                        travelParticle.destination = this.congratulationsParticleDestination;
                        particleTraveling = true;
                    }
                    else
                    {
                        (UIController.Instance as MapUIController).powerUpUnlockedPopover.Show(powerUpToUnlock);
                    }
                }
            }
        }

        // Snaps the indicator to the end point and parents it to the target pivot with local
        // rotation reset, so it follows the button afterward.
        playerIndicator.transform.position = toPos;
        playerIndicator.transform.SetParent(toPivot, true);
        playerIndicator.transform.localRotation = Quaternion.identity;

        // While a particle is still travelling, the buttons stay blocked for up to 2 s more; its
        // arrival may clear the block sooner.
        if (!particleTraveling)
        {
            MapController.blockMapButtons = false;
        }
        else
        {
            Invoke("DisableBlockPedestals", 2f);
        }

        // The summary opens only after the cover has ended, when it was not closed with the close
        // button, and when neither the branch-5 rule nor a power-up suppressed it.
        if (to != null && this.coverEnded && !MapController.levelSummaryClosedWithCloseBtn && showLevelSummary)
        {
            to.OnClick(true);
        }

        this.cameraScrollCanvas.SetActive(true);
        Messenger.Broadcast("PlayerAnimationEnded");
    }

    public bool ShowOaken()
    {
        bool show = false;

        // True only while MaxLevel equals WHEN_SHOW_OAKEN (7).
        show = Singleton<SaveManager>.Instance.User.MaxLevel == WHEN_SHOW_OAKEN;

        return show;
    }

    public bool ShowLivesNotifications() {
        bool show = false;

        // All five conditions must hold: the menu was shown, there are no lives left, MaxLevel is
        // 14 or more, notifications are unchecked, and this popover has not been shown.
        show = MenuController.menuShowed && Singleton<LivesSystem>.Instance.Lives == 0 && Singleton<SaveManager>.Instance.User.MaxLevel >= 14 && PlayerPrefs.GetInt("LocalNotificationsChecked", 0) == 0 && PlayerPrefs.GetInt("LocalNotificationsLivesShown", 0) != 1;
        return show;
    }
    

    /// <summary>
    /// Maps the tutorial stored for main-branch MaxLevel to a power-up, only for a main-branch
    /// LevelButton target. NextLevelUnlockPowerUp is checked first, so the dictionary key below is
    /// known to exist.
    /// </summary>
    private PowerUpType GetPowerUpToUnlock(ResizableMapButton to)
    {
        PowerUpType powerToUnlock = PowerUpType.NONE;
        if (to is LevelButton && (to as LevelButton).branch == 0 && this.NextLevelUnlockPowerUp())
        {
            Level.LevelIndex index = new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel, 0);

            Tutorials tutorial = Level.Instance.tutorialsByLevel[index.CodifiedIndex];
            if (tutorial == Tutorials.SUPER_AIM)
            {
                powerToUnlock = PowerUpType.SUPER_AIM;
            }
            else if (tutorial == Tutorials.SUN_BLAST)
            {
                powerToUnlock = PowerUpType.SUN_BLAST;
            }
            else if (tutorial == Tutorials.BOOSTERS_PACK)
            {
                powerToUnlock = PowerUpType.BOOSTERS_PACK;
            }
            else if (tutorial == Tutorials.SNOWGIES)
            {
                powerToUnlock = PowerUpType.SNOWGIES;
            } else if (tutorial == Tutorials.FIRE_BALL_POWERUP) {
                powerToUnlock = PowerUpType.FIREBALL;
            }
        }

        return powerToUnlock;
    }

    /// <summary>
    /// True when MaxLevel's main-branch tutorial is one of the five tutorials that
    /// GetPowerUpToUnlock maps; the two lists must stay in step.
    /// </summary>
    public bool NextLevelUnlockPowerUp()
    {
        bool nextlevelUnlock = false;

        Level.LevelIndex index = new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel, 0);
        if (Level.Instance.tutorialsByLevel.ContainsKey(index.CodifiedIndex))
        {
            Tutorials tutorial = Level.Instance.tutorialsByLevel[index.CodifiedIndex];
            if (tutorial == Tutorials.SUPER_AIM || tutorial == Tutorials.SUN_BLAST || tutorial == Tutorials.BOOSTERS_PACK || tutorial == Tutorials.SNOWGIES || tutorial == Tutorials.FIRE_BALL_POWERUP)
            {
                nextlevelUnlock = true;
            }
        }

        return nextlevelUnlock;
    }

    private void OnOakenPopoverHidden()
    {
        // Removes itself so that only the overlay hide right after the Oaken popover resumes the
        // animation.
        Messenger.RemoveListener("OverlayHidden", new Callback(OnOakenPopoverHidden));
        ResumePlayerAnimation();
    }

    private void ResumePlayerAnimation()
    {
        if (this.lastToButton != null)
        {
            // Passing a null start selects the resume path in PlayerAnimationCoroutine.
            this.StartCoroutine(TryGetPlayerIndicator(null, this.lastToButton));
        }
    }

    private void OnCoverEnded()
    {
        this.coverEnded = true;

        // When MaxLevel + 1 equals 106, the about popover is shown once; the didFinishAllLevels
        // key keeps it from showing again.
        if ((Singleton<SaveManager>.Instance.User.MaxLevel + 1) == 106 && !PlayerPrefs.HasKey("didFinishAllLevels"))
        {
            PlayerPrefs.SetInt("didFinishAllLevels", 1);
            UIController.Instance.aboutTheGamePopover.Show(false);
            UIController.Instance.aboutTheGamePopover.openedFromMap = true;
        }
    }

    public void UnlockedPowerUpButtonClicked()
    {
        LevelData levelData = Level.Instance.SelectedLevel;
        if (levelData.number == 0)
        {
            Singleton<FTUELogsManager>.Instance.LogFTUE("_congratulations_continue_pressed", levelData);
        }
        else
        {
            Singleton<FTUELogsManager>.Instance.LogFTUE("_congratulations_continue_pressed", levelData);
        }
        // Opens the stored target's summary half a second later, under the same close-button and
        // cover checks as the animation.
        if (this.lastToButton != null && !MapController.levelSummaryClosedWithCloseBtn && this.coverEnded)
        {
            Invoke("ShowLevelSummary", 0.5f);
        }
    }

    private void ShowLevelSummary()
    {
        // Called by name through Invoke, so a rename must also update those strings.
        this.lastToButton.OnClick(false);
    }

    private void OnTravelParticleArrived(string particleInfo)
    {
        if (particleInfo.Contains("UnlockPowerUp_"))
        {
            // Reads the integer after the prefix as the enum value, for example "UnlockPowerUp_3"
            // gives (PowerUpType)3; it also clears the block held since the particle started.
            PowerUpType powerType = (PowerUpType) int.Parse(particleInfo.Replace("UnlockPowerUp_", string.Empty));
            (UIController.Instance as MapUIController).powerUpUnlockedPopover.Show(powerType);
            MapController.blockMapButtons = false;
        }
    }

    public void ShowNextLevelSummary()
    {
        if (!MapController.levelSummaryClosedWithCloseBtn && this.coverEnded)
        {
            if (this.lastToButton == null)
            {
                // Without a stored target, the main-branch node MaxLevel + 1 supplies the button,
                // if one has been instantiated.
                LevelNode node = this.nodesByIndex[new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel + 1, false)];
                this.lastToButton = node.instantiatedButton != null ? node.instantiatedButton.GetComponent<ResizableMapButton>() : null;
            }

            if (this.lastToButton != null)
            {
                Invoke("ShowLevelSummary", 0.7f);
            }
            else
            {
                // With no button available, selection is broadcast with the same index instead of
                // opening a summary.
                Messenger.Broadcast<Level.LevelIndex>("LevelSelected", new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel + 1, false));
            }
        }
    }
}
