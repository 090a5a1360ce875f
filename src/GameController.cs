/*
 * Runs one level of a ball-shooting puzzle game: it loads the level scene additively, picks a
 * game-mode component and a companion from the level data, and reveals the board with a sweep
 * animation before control is enabled. Shots, ball deaths, holes, boxes and power-ups reach it as
 * Messenger events registered in Start and removed in OnDestroy. The shared counters numBallsAlive
 * and ballsAlive, together with the cannon's remaining balls, decide when a turn ends, when a win
 * sequence finishes and when the no-more-balls flow starts. Undo works by saving a memento at the
 * start of each turn and restoring score, balls, multiplier and goals from it. Prefab pools handed
 * out by GetPooledObject are trimmed on a repeating timer.
 */
using com.snowgies.flow;
using Com.TheFallenGames.OSA.CustomParams;
using ElmeNex.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : Originator, ITargetFrameRateDefiner {
    /// <summary>
    /// Upper limit checked in OnShoot against numBallsAlive, so a fourth shot is refused while
    /// three balls are still in play.
    /// </summary>
    public const int MAX_BALLS_IN_SCENE = 3;
    /// <summary>
    /// Seconds between CullPools calls, used both as the first delay and as the repeat interval of
    /// InvokeRepeating in Start.
    /// </summary>
    private const float POOL_CULL_RATE = 0.5f;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so other code can reach the live controller only
    /// while its scene exists.
    /// </summary>
    public static GameController instance;
    /// <summary>
    /// Static so it outlives the scene. Start sets it to 1 when a different level is entered and
    /// adds 1 on a replay of the same level, and a win resets it to 0. For example, losing level 12
    /// twice and then winning reports 3 attempts.
    /// </summary>
    private static int attemptsNeeded;
    public Camera mainCamera;

    public GameUIController uIController;
    public Cannon cannon;
    public ScoreManager scoreManager;
    public GoalContainer goalContainer;
    public GameWinSequence gameWinSequence;
    public UndoEffects undoEffects;
    public FinalBounceEffect finalBounceEffect;
    public IntroTutorial introTutorial;

    public LayerMask ballsLayerMask;
    public LayerMask ballsNoPhysicsObjectsLayerMask;
    public LayerMask predictionLayerMask;

    public Transform charactersParent;
    public GameObject sculptureFloor;
    public GameObject ParticlesReady;
    public CompanionDummy[] companions;
    public ElsaAnimationController elsaController;

    public GameObject respawnPrefab;
    public GameObject meltingPrefab;
    public GameObject goalGlowPrefab;
    public GameObject gemGlowPrefab;

    public GameObjectPool[] gameObjectPools;

	public ElmeNex.Platform.iOS.ReplayKit.ReplayKitController replayKitController;
	
	public bool recording;
    public bool readyForRecording = true;

    [NonSerialized]
    public GameMode gameMode;
    [HideInInspector]
    public Character companion;
    [HideInInspector]
    public CompanionAnimationController companionController;

    [HideInInspector]
    public int numBallsAlive = 0;
    [HideInInspector]
    public List<Ball> ballsAlive = new List<Ball>();
    [HideInInspector]
    public List<Vector3> ballsToUndo = new List<Vector3>();
    [HideInInspector]
    public bool undoInProgress = false;
    [HideInInspector]
    public bool extraBallsShown = false;
    [HideInInspector]
    public int undoSurfacedCount = 0;
    /// <summary>
    /// Static, so a value set in Start by the SNOWGIES starting power-up outlives this controller.
    /// It also selects the "snowgies" or "no_snowgies" label on every analytics call.
    /// </summary>
    public static bool playWithSnowgies = false;
    public static bool consumeSnowgies = false;
    [HideInInspector]
    public bool firstBall = true;
    [HideInInspector]
    public List<GameObject> goals = new List<GameObject>();
    [HideInInspector]
    public List<GoalGlow> goalGlows = new List<GoalGlow>();
    [HideInInspector]
    public List<PinPivot> pinPivots = new List<PinPivot>();
    [HideInInspector]
    public float originalFixedDeltaTime;
    [HideInInspector]
    public bool physicsPaused = false;
    [HideInInspector]
    public int rebounds = 0;
    [HideInInspector]
    public int usedBoosters = 0;
    [HideInInspector]
    public int earnedBoosters = 0;
    [HideInInspector]
    public int slides = 0;
    [NonSerialized]
    public int scoreMultiplier = 1;
    [NonSerialized]
    public int powerupsUsed = 0;
    [NonSerialized]
    public SpecialShots specialShotsManager;

    public Action movementCallback;
    public Dictionary<string, int> ProgressPrefsToSave = new Dictionary<string, int>();
    /// <summary>
    /// When true, LoadLevel shows the board at once instead of waiting for the "GenerateLevel"
    /// message. OnGenerateLevel resets it after use.
    /// </summary>
    public static bool generateLevelWithoutWaiting = false;

    public bool IsWaitingForAssetBundle { get; private set; }
    public bool GameWon {get; private set;}
    /// <summary>
    /// Persists the number of started attempts per level in PlayerPrefs under "Tries_" followed by
    /// the level's codifiedIndex, defaulting to 0. Win deletes the key, so the count restarts after
    /// a success.
    /// </summary>
    public int Tries
    {
        get
        { 
            return PlayerPrefs.GetInt("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString(), 0);
        }
        set 
        {
            PlayerPrefs.SetInt("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString(), value);
        }
    }
    private Bounds _gameBounds;
    public Bounds GameBounds { get { return _gameBounds; } }
    private GameObject _level;
    /// <summary>
    /// Start leaves this true only when the level's stored maxScore is 0, which Start treats as the
    /// level never having been won.
    /// </summary>
    private bool firstWin = true;
    /// <summary>
    /// Number of OnAllSnowFlakeLighted calls, reported to analytics when the level-finished screen
    /// is shown.
    /// </summary>
    private int snowflakesLighted = 0;
    private bool _allFlakesLighted = false;
    /// <summary>
    /// Created in Start and holds the per-turn mementos used by Undo and IsThereSomethingToUndo.
    /// </summary>
    private Caretaker _caretaker;
    /// <summary>
    /// Gate for movementCallback in Update. It becomes true only once LoadLevel has activated the
    /// level.
    /// </summary>
    private bool doMovement = false;
    private int ballInTheBoxCounter = 0;
    private float timingGetPastALevel;
    private string levelToLoad = string.Empty;
    /// <summary>
    /// Ensures SaveProgress grants its extra life only once per controller, even though win paths
    /// call SaveProgress more than once (first with false, later with true).
    /// </summary>
    private bool saved = false;
    /// <summary>
    /// Set by ForceGoalGlow and checked when OnShoot stops goal glows at the start of a turn.
    /// </summary>
    private bool glowForced = false;

    /// <summary>
    /// Maps each pool's prefab to its pool for GetPooledObject. Built with Dictionary.Add, so two
    /// pools sharing one prefab would throw in Start.
    /// </summary>
    private Dictionary<GameObject, GameObjectPool> poolsDictionary;

    /// <summary>
    /// Static list of pre-level power-ups chosen before the scene loads. Start turns them into
    /// snowgies or booster balls, and the first shot consumes them.
    /// </summary>
    public static List<PowerUpType> startingPowerUps = new List<PowerUpType>();
    /// <summary>
    /// Codified index of the previously played level, kept across scene reloads to tell a replay
    /// apart from a new level.
    /// </summary>
    private static int lastLevelCodifiedNumber = -1;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    protected override void Start () {
		
        // Wires event listeners, pools, bounds and the level load, then picks the mode and
        // companion. LoadLevel's coroutine runs only until its first yield on the async scene
        // load, so the rest of Start, including the assignment of gameMode, completes before
        // LoadLevel resumes and calls gameMode.Init.
        base.Start();

        Application.targetFrameRate = 60;

        Messenger.AddListener("Shoot", OnShoot);
        Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
        Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        Messenger.AddListener("FragileObjectBroken", OnFragileObjectBroken);
        Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
        Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.AddListener<Ball>("BallInTheBox", OnBallInTheBox);
        Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
        Messenger.AddListener("GameWinSequenceFinished", OnGameWinSequenceFinished);
        Messenger.AddListener<bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
        Messenger.AddListener("FinalPartyEnded", OnFinalPartyEnded);
        Messenger.AddListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
        Messenger.AddListener("GenerateLevel", OnGenerateLevel);

        _caretaker = gameObject.AddComponent<Caretaker>();

        specialShotsManager = GetComponentInChildren<SpecialShots>();

        LevelData levelData = Level.Instance.SelectedLevel;
        // A non-zero stored maxScore marks the level as already won before. Otherwise the map
        // indicator is placed on this level.
        if (levelData.maxScore != 0)
            firstWin = false;
        else
            MapController.LastIndicatorPosition = new Level.LevelIndex(Level.Instance.SelectedLevel.codifiedIndex, true);

        poolsDictionary = new Dictionary<GameObject, GameObjectPool>();
        // Each pool is filled with its start objects before being registered under its prefab.
        for (int i = 0; i < gameObjectPools.Length; i++)
        {
            gameObjectPools[i].Init();
            poolsDictionary.Add(gameObjectPools[i].prefab, gameObjectPools[i]);
        }
        // Balls pool culling rate
        InvokeRepeating("CullPools", POOL_CULL_RATE, POOL_CULL_RATE);

        SetupGameBounds();

        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

        StartCoroutine(LoadLevel());

        List<Booster> startingBoosterBalls = new List<Booster>();
        if (startingPowerUps != null && startingPowerUps.Count > 0)
        {
            foreach (PowerUpType powerUp in startingPowerUps)
            {
                if (powerUp == PowerUpType.SNOWGIES)
                {
                    playWithSnowgies = true;
                }
                else if (powerUp == PowerUpType.GROWING_BALL_PRE_LEVEL)
                {
                    startingBoosterBalls.Add(Booster.growingBall);
                }
                else if (powerUp == PowerUpType.DOUBLE_BALL_PRE_LEVEL)
                {
                    startingBoosterBalls.Add(Booster.doubleBall);
                }
                else if (powerUp == PowerUpType.FIREBALL_PRE_LEVEL)
                {
                    startingBoosterBalls.Add(Booster.fireBall);
                }
            }
        }
        // Booster balls are handed to the cannon directly only when snowgies are in play. Without
        // snowgies, the same list is animated onto the board later by
        // ActivateStartingBoosterBalls.
        List<Booster> startingBoosters = playWithSnowgies && startingBoosterBalls.Count > 0 ? startingBoosterBalls : null;
        // The intro tutorial takes over cannon setup when a character intro plays at any quality
        // above LOWEST. Otherwise the cannon is initialised here with the level's ball count.
        if (AppConfig.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro())
        {
            introTutorial.InitializeCannon(levelData.balls, startingBoosters);
        }
        else
        {
            cannon.Initialize(levelData.balls, startingBoosters);
        }

        // Game Setup
        if (Level.Instance.SelectedLevel.type == LevelType.DROP_HEART)
        {
            gameMode = gameObject.AddComponent<GameModeDrop>();
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.BUILD_A_SCULPTURE)
        {
            gameMode = gameObject.AddComponent<GameModeBuild>();

            sculptureFloor.SetActive(true);
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING)
        {
            gameMode = gameObject.AddComponent<GameModeFightTheFreezing>();
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.HOLES)
        {
            gameMode = gameObject.AddComponent<GameModeHoles>();
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.SNOWGIE)
        {
            gameMode = gameObject.AddComponent<GameModeSnowgies>();
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.PAINT)
        {
            gameMode = gameObject.AddComponent<GameModePaint>();
        }
        else if (Level.Instance.SelectedLevel.type == LevelType.SCORE)
        {
            gameMode = gameObject.AddComponent<GameModeScore>();
            goalContainer.gameObject.SetActive(false);
        }
        else
        {
            gameMode = gameObject.AddComponent<GameModeCollisions>();
        }
        gameMode.gameController = this;

        if (playWithSnowgies)
        {
            StartCoroutine(ActivateSnowgies());
        }
        else if (startingBoosterBalls != null && startingBoosterBalls.Count > 0)
        {
            StartCoroutine(ActivateStartingBoosterBalls(startingBoosterBalls));
        }

        bool olafOnBottom = false;
        // Companion Setup
        if (levelData.type == LevelType.COLORED_AND_TORCH || levelData.type == LevelType.COLORED || levelData.type == LevelType.TORCH || levelData.type == LevelType.SCORE)
            if (levelData.branch <= 0)
                companion = Character.ANNA;
            else
                companion = Character.OLAF;
        else if (levelData.type == LevelType.DROP_HEART)
        {
            if (levelData.branch <= 0)
                companion = Character.KRISTOFF;
            else
                companion = Character.OLAF;
        }
        else if (levelData.type == LevelType.PAINT)
        {
            if (levelData.branch <= 0)
                companion = Character.SVEN;
            else
                companion = Character.OLAF;
        }
        else if (levelData.type == LevelType.FIGHT_THE_FREEZING || levelData.type == LevelType.HOLES || levelData.branch > 0)
        {
            companion = Character.OLAF;
            if (levelData.type == LevelType.FIGHT_THE_FREEZING)
                olafOnBottom = true;
        }
        else
        {
            companion = Character.ANNA;
        }

        // Instantiates the chosen companion's dummy unless quality is LOWEST, in which case
        // companionController stays null. The MARSHMALLOW dummy is added for FIGHT_THE_FREEZING,
        // and a KRISTOFF dummy is shifted 100 units right for the PAINT tutorial.
        foreach (CompanionDummy dummy in companions)
        {
            if (AppConfig.Instance.Quality != QualityLevel.LOWEST && dummy.character == companion)
            {
                companionController = dummy.Instantiate().GetComponent<CompanionAnimationController>();
            }
            if (olafOnBottom && dummy.character == Character.MARSHMALLOW)
            {
                dummy.Instantiate();
            }
            if (levelTutorial == Tutorials.PAINT && dummy.character == Character.KRISTOFF) {
                var kristoff = dummy.Instantiate();
                kristoff.transform.Translate(Vector3.right * 100f, Space.World);
            }
        }

        // If the config is neither loaded nor pending, SaveManager.Init waits for the load
        // callback. Otherwise, including while a load is still pending, it runs immediately.
        if (!AppConfig.Instance.ConfigLoaded && !AppConfig.Instance.ConfigPending)
        {
            AppConfig.Instance.LoadConfig(() =>
            {
                SaveManager.Instance.Init();
            });
        }
        else
        {
            SaveManager.Instance.Init();
        }

        if (lastLevelCodifiedNumber != Level.Instance.SelectedLevel.codifiedIndex)
        {
            lastLevelCodifiedNumber = Level.Instance.SelectedLevel.codifiedIndex;
            attemptsNeeded = 1;
        }
        else
        {
            attemptsNeeded++;
        }

        // Start time of the attempt. Analytics later subtracts it from Time.time to report the
        // time spent on the level.
        timingGetPastALevel = Time.time;

        AnalyticsManager.Instance.PageView("level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "", "");

        Messenger.Broadcast("GameControllerStart");

		// Screen sleep time out config
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Screen sleep stays disabled for the whole level.
		replayKitController = GetComponent<ElmeNex.Platform.iOS.ReplayKit.ReplayKitController>();
	}

    /// <summary>
    /// Removes every listener added in Start, so callbacks on this destroyed controller are not
    /// invoked after the scene unloads.
    /// </summary>
    protected override void OnDestroy()
    {

        base.OnDestroy();

        Messenger.RemoveListener("Shoot", OnShoot);
        Messenger.RemoveListener<GameObject>("BallInScene", OnBallInScene);
        Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        Messenger.RemoveListener("FragileObjectBroken", OnFragileObjectBroken);
        Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.RemoveListener<Ball>("BallInTheBox", OnBallInTheBox);
        Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
        Messenger.RemoveListener("GameWinSequenceFinished", OnGameWinSequenceFinished);
        Messenger.RemoveListener<bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
        Messenger.RemoveListener("FinalPartyEnded", OnFinalPartyEnded);
        Messenger.RemoveListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
        Messenger.RemoveListener("GenerateLevel", OnGenerateLevel);
        instance = null;
    }

    void Update()
    {
        // Movement runs only after the level is active and while physics is not paused by the
        // "PausePhysics" message.
        if (!physicsPaused && movementCallback != null && doMovement)
            movementCallback();

        SetTargetFrameRate();
    }

    /// <summary>
    /// Drops to 30 fps when idle, meaning no tracked balls, a stopped cannon rotator and, in drop
    /// mode, nothing droppable moving. Otherwise it runs at 60 fps. After a win it changes nothing,
    /// because Win has already set 60. The inequality checks avoid reassigning the rate every
    /// frame.
    /// </summary>
    public void SetTargetFrameRate()
    {
        // Only in the final sequence
        if (GameWon)
        {
            return;
        }

        // In game idle
        if (ballsAlive.Count == 0 && cannon.RotatorAngularSpeed == 0 &&
            (!(gameMode is GameModeDrop) || (gameMode is GameModeDrop && !(gameMode as GameModeDrop).IsDroppableMoving())))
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
    /// Builds the play-area bounds from four scene objects that must exist by these names. The x
    /// range runs between the inner edges of LeftWall and RightWall, the y values come from the
    /// upper edge of Hole3 and the lower edge of Ceiling, and z spans -1 to 1.
    /// </summary>
    private void SetupGameBounds()
    {
        // Left
        Collider2D col = GameObject.Find("LeftWall").GetComponent<Collider2D>();
        float left = col.transform.position.x + col.bounds.size.x / 2;

        // Right
        col = GameObject.Find("RightWall").GetComponent<Collider2D>();
        float right = col.transform.position.x - col.bounds.size.x / 2;

        // Top
        col = GameObject.Find("Hole3").GetComponent<Collider2D>();
        float top = col.transform.position.y + col.bounds.size.y / 2;

        // Bottom
        col = GameObject.Find("Ceiling").GetComponent<Collider2D>();
        float bottom = col.transform.position.y - col.bounds.size.y / 2;

        _gameBounds = new Bounds();
        _gameBounds.SetMinMax(new Vector3(left, top, -1f), new Vector3(right, bottom, 1f));
    }

    /// <summary>
    /// Loads the level scene additively and prepares it while inactive. If no object tagged "Level"
    /// appears after loading, it shows the not-downloaded error and stops before gameMode.Init, so
    /// movement never starts.
    /// </summary>
    private IEnumerator LoadLevel()
    {
        recording = false;
        readyForRecording = true;
        // Removes any level left over from a previous load so that FindWithTag afterwards returns
        // the new one.
        GameObject existingLevel = GameObject.FindWithTag("Level");
        if (existingLevel != null)
        {
            Destroy(existingLevel);
        }

        levelToLoad = Level.Instance.SelectedLevel.name;

        Messenger.Broadcast("LevelToLoad", Level.Instance.SelectedLevel, levelToLoad);

        AsyncOperation async = SceneManager.LoadSceneAsync(levelToLoad, LoadSceneMode.Additive);
        yield return async;

        IsWaitingForAssetBundle = false;
        GameObject level = GameObject.FindWithTag("Level");
        if (level == null)
        {
            PersistentSingleton<Overlay>.Instance.ShowLevelNotDownloadedError();
            yield break;
        }

        level.transform.parent = transform;

        // The level stays inactive while tiles, renderers and pin children are configured. Pin
        // children take the pin's layer so they collide like the pin.
        level.SetActive(false);
        level.GetComponent<TilesToBend>().Init();

        CollisionableObject[] colObjects = level.GetComponentsInChildren<CollisionableObject>(true);
        foreach (CollisionableObject colObject in colObjects)
        {
            colObject.InitializeRenderers();
        }

        List<PinPivot> pinPivots = new List<PinPivot>(level.GetComponentsInChildren<PinPivot>());
        foreach (PinPivot pin in pinPivots)
        {
            pin.Configure();
            foreach (CollisionableObject collisionable in pin.GetComponentsInChildren<CollisionableObject>())
            {
                if (collisionable.gameObject == pin)
                    continue;

                collisionable.SetRenderers();
                collisionable.gameObject.layer = pin.gameObject.layer;
            }
        }
        // A short wait before activation gives one more frame for the additive scene and its
        // initialisation to settle.
        yield return new WaitForSeconds(0.01f);

        level.SetActive(true);
        Messenger.Broadcast("LevelLoaded", mainCamera);

        doMovement = true;
        gameMode.Init();

        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

        CollisionableObject[] tiles = level.GetComponentsInChildren<CollisionableObject>();
        DroppableObject[] droppables = level.GetComponentsInChildren<DroppableObject>();
        // All tiles and droppables start hidden, and EnterAnimationCoroutine reveals them with its
        // sweep.
        foreach (CollisionableObject tile in tiles)
        {
            tile.HideRenderers();
        }
        foreach (DroppableObject droppable in droppables)
        {
            droppable.HideRenderers();
        }

        // Character Intro
        if (AppConfig.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro())
        {
            introTutorial.EnterAnimation(level);
        }
        else
        {
            _level = level;
        }

        if (generateLevelWithoutWaiting || (levelTutorial == Tutorials.NONE && AppConfig.Instance.Quality == QualityLevel.LOWEST))
        {
            OnGenerateLevel();
        }

        AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "game_start", Level.Instance.SelectedLevel.type.ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
    }

    private void WaitingForAssetBundle(string assetBundleName, float progress)
    {
        if (progress > 0f)
        {
            IsWaitingForAssetBundle = true;
            PersistentSingleton<Overlay>.Instance.SetProgressAssetBundleLoading(progress);
        }
    }

    /// <summary>
    /// Starts every pin glow with the same delay. A null or empty pinPivots list does nothing.
    /// </summary>
    public void StartPinPivotGlowUniform(float delay = 0f)
    {
        if (pinPivots != null && pinPivots.Count > 0)
        {
            for (int i = 0; i < pinPivots.Count; i++)
            {
                pinPivots[i].StartGlow(delay);
            }
        }
    }

    /// <summary>
    /// Staggers pin glows by index. For example, increment 0.1 and delay 6 give delays of 6.0, 6.1
    /// and 6.2 seconds for three pins.
    /// </summary>
    public void StartPinPivotGlowIncremental(float increment, float delay = 0f)
    {
        if (pinPivots != null && pinPivots.Count > 0)
        {
            for (int i = 0; i < pinPivots.Count; i++)
            {
                pinPivots[i].StartGlow(delay + increment * i);
            }
        }
    }

    public void StopPinPivotGlow()
    {
        if (pinPivots != null && pinPivots.Count > 0)
        {
            for (int i = 0; i < pinPivots.Count; i++)
            {
                pinPivots[i].StopGlow();
            }
        }
    }

    /// <summary>
    /// The reveal coroutine always starts. The skip check only decides whether power-up buttons are
    /// re-enabled: during the snowgies tutorial with snowgies in play and the tutorial progress
    /// pref still 0, they stay deactivated.
    /// </summary>
    public void EnterAnimation(GameObject level)
    {
        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        bool skipEnterAnim = false;
        if (levelTutorial == Tutorials.SNOWGIES &&
        SaveManager.Instance.User.GetIntProgressPref("SnowgiesTutorial", 0) == 0 &&
        GameController.playWithSnowgies)
        {
            skipEnterAnim = true;
        }
        if (!skipEnterAnim)
            PowerUpButton.buttonsDeactivated = false;
        StartCoroutine(EnterAnimationCoroutine(level));
    }

    /// <summary>
    /// Reveals the board with a horizontal line sweeping downward. Once a tile or droppable lies
    /// above the line, it is shown once and its array slot is set to null so it is not handled
    /// again. Afterwards the coroutine enables control, sets goal glows and time settings, and
    /// records originalFixedDeltaTime.
    /// </summary>
    private IEnumerator EnterAnimationCoroutine(GameObject level)
    {
        CollisionableObject[] tiles = level.GetComponentsInChildren<CollisionableObject>();
        DroppableObject[] droppables = level.GetComponentsInChildren<DroppableObject>();

        pinPivots = new List<PinPivot>(FindObjectsOfType<PinPivot>());

        ParticlesReady.SetActive(true);

        // Animation board tiles.
        float time = 1.35f;
        // The line starts 1.26 above ParticlesReady and falls 13.26 units in 1.35 seconds, about
        // 9.82 units per second. At 0.675 seconds it sits 6.63 below its start.
        float totalPath = 13.26f;
        float startPoint = ParticlesReady.transform.position.y;
        startPoint += 1.26f;//We start from the end of the board, this offset is hardcoded to achieve that
        if (SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.boardGenerates);
        float currentTime = 0;
        while (currentTime < time)
        {
            float currentPoint = startPoint - currentTime * totalPath / time;
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i] != null)
                {
                    if (tiles[i].gameObject.transform.position.y > currentPoint)
                    {
                        tiles[i].ShowRenderers();
                        tiles[i].Respawn(0.15f, 0.45f);
                        tiles[i] = null;
                    }
                }
            }

            for (int i = 0; i < droppables.Length; i++)
            {
                
                if (droppables[i] != null)
                {
                    if (droppables[i].gameObject.transform.position.y > currentPoint)
                    {
                        droppables[i].ShowRenderers();
                        droppables[i] = null;
                    }
                }
            }

            yield return null;
            currentTime += Time.deltaTime;
            // Progress is currentTime / time and can slightly exceed 1 on the last frame, because
            // the time is advanced before the broadcast.
            Messenger.Broadcast("StartAnimationInProgress", currentTime / time);
        }

        // Enable control
        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        // These four tutorials keep control disabled at this point. Every other level gets
        // "EnableControl" as soon as the sweep ends.
        if (levelTutorial != Tutorials.SUPER_AIM && levelTutorial != Tutorials.BOOSTERS_PACK && levelTutorial != Tutorials.SUN_BLAST && levelTutorial != Tutorials.FIRE_BALL_POWERUP)
        {
            Messenger.Broadcast("EnableControl", true);
        }

        // Activate goal glow if corresponds
        if (Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 5)
            ActivateGoalGlow();

        Messenger.Broadcast("StartAnimationEnded");

        ParticlesReady.SetActive(false);

        // Set timing configs
        AppConfig.Instance.ConfigureTimeSettingsInGame();

        // Dividing by the current time scale stores the timestep as it would be at scale 1. For
        // example, 0.01 at scale 0.5 becomes 0.02, which ChangeTimeScale multiplies back by the
        // new scale.
        originalFixedDeltaTime = Time.fixedDeltaTime / Time.timeScale;
        Messenger.Broadcast("TimeScaleUpdated");
    }

    private void OnPausePhysics(bool pause) {
        physicsPaused = pause;
    }

    /// <summary>
    /// Responds to the "GenerateLevel" message. It only acts when LoadLevel stored a level in
    /// _level, so with a character intro it does nothing.
    /// </summary>
    private void OnGenerateLevel() {
        if (_level != null) {
            EnterAnimation(_level);
            generateLevelWithoutWaiting = false;
        }
    }

    private void OnShoot()
    {
        // cannon.Shoot() is evaluated last, so it is attempted only when the game is not won, no
        // undo is running and fewer than three balls are in play. Counters change only if the
        // cannon actually fired.
        if (GameWon == false && undoInProgress == false && numBallsAlive < MAX_BALLS_IN_SCENE && cannon.Shoot())
        {
            if (firstBall)
            {
                // First shot of the attempt: it counts a try, spends a life, consumes a flagged
                // snowgies power-up and every pre-level ball power-up, then saves the user.
                Tries++;

                firstBall = false;
                LivesSystem.Instance.LoseLive();
                if (playWithSnowgies && consumeSnowgies)
                {
                    PowerUpsManager.Instance.AddPowerUp(PowerUpType.SNOWGIES, -1);
                    consumeSnowgies = false;
                }
                foreach (PowerUpType powerUp in startingPowerUps)
                {
                    if (powerUp == PowerUpType.GROWING_BALL_PRE_LEVEL || powerUp == PowerUpType.DOUBLE_BALL_PRE_LEVEL ||
                        powerUp == PowerUpType.FIREBALL_PRE_LEVEL || powerUp == default(PowerUpType))
                    {
                        PowerUpsManager.Instance.AddPowerUp(powerUp, -1);
                    }
                }
                SaveManager.Instance.SaveUser();
            }

            // With no balls in play, this shot starts a new turn. A memento is saved before the
            // undo list is replaced, so that turn's undo target is the state at this moment.
            if (numBallsAlive == 0)
            {
                _caretaker.SaveMementos();
                // OnSaveToMemento stores this list by reference, so assigning a new list here
                // leaves the saved one intact.
                ballsToUndo = new List<Vector3>();
                SoundManager.Instance.ResetBouncePitch();

                if (goalGlows != null && goalGlows.Count > 0)
                {
                    if (numBallsAlive <= 0 || glowForced)
                    {
                        for (int i = 0; i < goalGlows.Count; i++)
                        {
                            goalGlows[i].StopGlow();
                        }
                    }
                }

                StopPinPivotGlow();
            }

            numBallsAlive++;
        }
    }

    private void OnBallInScene(GameObject ball)
    {
        // Balls that are not returned to the pool are not tracked as alive
        if (ball.GetComponent<Ball>().mustReturnToPool)
        {
            ballsAlive.Add(ball.GetComponent<Ball>());
        }
    }

    /// <summary>
    /// A duplicated ball counts as one more ball in play, so the turn ends only after both balls
    /// have died.
    /// </summary>
    private void OnBallDuplicated(Ball original, Ball duplicate)
    {
        numBallsAlive++;
    }

    /// <summary>
    /// Each hit is forwarded as a "Scored" event and counted as a rebound for analytics.
    /// </summary>
    private void OnObjectHit(CollisionableObject objectHit, Ball ball)
    {
        Messenger.Broadcast<MonoBehaviour, Ball>("Scored", objectHit, ball);

        rebounds++;
    }

    private void OnFragileObjectBroken()
    {
        Lose(LoseType.FRAGILE_OBJECT_BROKEN);
    }

    /// <summary>
    /// Updates counters first and then tells the game mode about the death. Normally dying pooled
    /// balls record their final position for undo. When the last ball dies, goal glows start and
    /// pins glow from 6 seconds in steps of 0.1.
    /// </summary>
    private void OnBallDied(Ball ball, bool normalDeath)
    {
        ballsAlive.Remove(ball);
        numBallsAlive--;

        gameMode.BallDied(ball);

        if (ball.mustReturnToPool && normalDeath)
        {
            ballsToUndo.Add(ball.transform.position);
        }

        // Check goal glows and pins glow
        if (numBallsAlive <= 0)
        {
            // Check goal glow
            if (goalGlows != null && goalGlows.Count > 0)
            {
                for (int i = 0; i < goalGlows.Count; i++)
                {
                    goalGlows[i].StartGlow();
                }
            }

            // Pins glow
            StartPinPivotGlowIncremental(0.1f, 6f);
        }

        // Check win or continue conditions
        if (cannon.RemainingBalls() <= 0 && numBallsAlive <= 0 && undoInProgress == false)
        {
            if (GameWon)
            {
                Invoke("ShowLevelFinishedDelayed", 2f);
                gameWinSequence.Waiting = false;
                if (gameWinSequence.AnimatingFinalParty == false)
                {
                    gameWinSequence.BurstSnowflakes();
                }
            }
            else
            {
                StartCoroutine(DelayedNoMoreBalls(() =>
                {
                    gameMode.NoMoreBalls();
                }));
            }
        }
    }

    /// <summary>
    /// Responds to the more-balls popup: continuing adds the granted balls, and declining ends the
    /// level as NO_MORE_BALLS.
    /// </summary>
    private void OnCloseMoreBallsPopUp(bool continuePlaying, int balls, string moreBallsInApp)
    {
        if (continuePlaying)
        {
            StartCoroutine(ContinuePlaying(balls, moreBallsInApp));
        }
        else
        {
            Lose(LoseType.NO_MORE_BALLS);
        }
    }

    /// <summary>
    /// Adds the granted balls and refocuses the cannon, then sets the aim drawer to the first
    /// pooled ball's type. If the purchase key maps to a boosters list, it waits until the balls
    /// have spawned and replaces the leading pooled balls with those boosters. For example, 3 balls
    /// with a timeBetweenSpawns of 0.2 give a 0.6-second wait.
    /// </summary>
    private IEnumerator ContinuePlaying(int balls, string moreBallsInApp)
    {
        cannon.pool.AddBalls(balls);
        Messenger.Broadcast("CannonLoseFocus", false);
        List<GameObject> ballsPoll = cannon.pool.GetBalls();
        if (ballsPoll.Count > 0)
        {
            cannon.drawer.ChangeConfig(ballsPoll[0].GetComponent<Ball>().type);
        }

        if (!string.IsNullOrEmpty(moreBallsInApp) && AppConfig.Instance.ContinuesBoosters[moreBallsInApp].Count > 0)
        {
            TileToBooster tileToBooster = GetComponentInChildren<TileToBooster>();
            if (tileToBooster != null)
            {
                yield return new WaitForSeconds(cannon.pool.timeBetweenSpawns * balls);
                Ball ball = null;
                List<GameObject> poolBalls = instance.cannon.pool.GetBalls();
                for (int i = 0, max = Mathf.Min(ballsPoll.Count, AppConfig.Instance.ContinuesBoosters[moreBallsInApp].Count); i < max; i++)
                {
                    ball = poolBalls[i].GetComponent<Ball>();
                    if (ball != null)
                    {
                        tileToBooster.ReplaceBall(ball, AppConfig.Instance.ContinuesBoosters[moreBallsInApp][i], true);
                    }
                }
            }
        }
    }

    private void OnBallConverted(Ball oldBall, Ball newBall)
    {
        ballsAlive.Remove(oldBall);

        if (newBall.mustReturnToPool)
        {
            ballsAlive.Add(newBall);
        }
    }

    /// <summary>
    /// Every fifth call sets _allFlakesLighted. For example, calls 5 and 10 set it and calls 1 to 4
    /// do not. ShowLevelFinishedDelayed consumes and clears the flag.
    /// </summary>
    public void OnAllSnowFlakeLighted()
    {
        snowflakesLighted++;
        if (snowflakesLighted % 5 == 0)
            _allFlakesLighted = true;
    }

    /// <summary>
    /// Ends a win that reached the final party. It adds the "bonus" score from the "misc" category,
    /// saves, and shows the finished screen with its bonus flag set.
    /// </summary>
    private void OnFinalPartyEnded()
    {
        scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory("misc")["bonus"], true);
        SaveLevelScore();
        SaveProgress(true);
        uIController.ShowLevelFinished(true, NumStars(), LoseType.NO_MORE_BALLS, true);

        AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "trigger_bonus_snowflake", 5.ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
    }

    private void OnPowerUpSelected(PowerUpType powerUp)
    {
        // Captures the positions of balls still in play so they are part of the undo, then runs
        // Undo after 0.8 seconds. Every selection, including the automatic snowgies one, counts
        // toward powerupsUsed.
        if (powerUp == PowerUpType.UNDO)
        {
            for (int i = 0; i < ballsAlive.Count; i++)
            {
                ballsToUndo.Add(ballsAlive[i].transform.position);
            }
            Invoke("Undo", 0.8f);
        }
        powerupsUsed++;
    }

    /// <summary>
    /// Before a win, a ball that lands in the box flies to the remaining-balls counter. On arrival
    /// it adds one ball to the cannon, is flagged as not returning to the pool so its death is not
    /// recorded for undo, and dies. The counter rises immediately, not on arrival.
    /// </summary>
    private void OnBallInTheBox(Ball ball)
    {
        if (GameWon == false)
        {
            RectTransform trans = cannon.pool.remainingBallsText.rectTransform;
            Vector3 dest = trans.TransformPoint(trans.rect.center);
            ball.TravelToCannon(dest, () =>
            {
                cannon.AddBall();
                ball.mustReturnToPool = false;
                uIController.ShowExtraBallSign();
                if (SoundManager.Instance.GameSounds != null)
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
                ball.Die(null);
            });
            ballInTheBoxCounter++;
        }
    }

    private void OnBallInTheHole(Hole hole, Ball ball)
    {
        // Hole scores are looked up by hole.id in the "holes" score category and are added without
        // the multiplier flag.
        scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory("holes")[hole.id], false);
    }

    private void OnGameWinSequenceFinished()
    {
        // Counts every remaining cannon ball as in play before firing them all, so the
        // end-of-balls check in OnBallDied fires only after the last of them dies.
        if (cannon.RemainingBalls() > 0)
        {
            numBallsAlive += cannon.RemainingBalls();
            cannon.ShootAll();
        }
    }

    /// <summary>
    /// After the intro wait, this selects the snowgies power-up through the normal event path and
    /// spawns the snowgies from Resources one second later under charactersParent.
    /// </summary>
    private IEnumerator ActivateSnowgies()
    {
        yield return WaitForIntro();

        Messenger.Broadcast("PowerUpSelected", PowerUpType.SNOWGIES);
        yield return new WaitForSeconds(1.0f);
        GameObject snowgies = Instantiate(Resources.Load("OnDemand/Game/Snowgies") as GameObject);
        snowgies.transform.SetParent(charactersParent);
    }

    private IEnumerator ActivateStartingBoosterBalls(List<Booster> startingBoosterBalls)
    {
        yield return WaitForIntro();

        BoostersPackPowerUpButton boostersPackButton = GetComponentInChildren<BoostersPackPowerUpButton>();
        boostersPackButton.AnimateTiles(startingBoosterBalls, boostersPackButton.board.transform.position);
    }

    /// <summary>
    /// Waits 2 seconds plus any character-intro delay, accumulated per frame on scaled time. For
    /// example, the HEART tutorial waits 2 plus kristoffIntroDelay, and the branch 5, number 0
    /// level also adds olafSummerIntroDelay. A skip ends the loop early but adds a fixed 2-second
    /// wait.
    /// </summary>
    private IEnumerator WaitForIntro()
    {
        float _wait = 2f;
        float accum = 0f;
        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        if (IntroTutorial.IsCharacterIntro())
        {
            if (Level.Instance.SelectedLevel.number == 0 && Level.Instance.SelectedLevel.branch == 5)
                _wait += instance.introTutorial.olafSummerIntroDelay;
            switch (levelTutorial)
            {
                case Tutorials.HEART:
                    _wait += instance.introTutorial.kristoffIntroDelay;
                    break;
                case Tutorials.HOLES:
                    _wait += instance.introTutorial.olafIntroDelay;
                    break;
            }
        }
        while (accum < _wait && !introTutorial.skipButtonClicked)
        {
            accum += Time.deltaTime;
            yield return null;
        }
        if (introTutorial.skipButtonClicked)
        {
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Rebuilds goalGlows with one glow per goal, parented at the goal's origin. Drop mode uses the
    /// gem prefab, and no goals leaves the existing list unchanged.
    /// </summary>
    public void ActivateGoalGlow()
    {
        if (goals == null || goals.Count == 0)
        {
            return;
        }
        goalGlows = new List<GoalGlow>();
        for (int i = 0; i < goals.Count; i++)
        {
            GameObject goalGlow = Instantiate(gameMode is GameModeDrop ? gemGlowPrefab : goalGlowPrefab);
            goalGlow.transform.SetParent(goals[i].transform);
            goalGlow.transform.localPosition = Vector3.zero;
            goalGlow.SetActive(true);
            goalGlows.Add(goalGlow.GetComponent<GoalGlow>());
        }
    }

    /// <summary>
    /// Starts all goal glows and marks them as forced. Nothing happens when no glows exist.
    /// </summary>
    public void ForceGoalGlow()
    {
        if (goalGlows != null && goalGlows.Count > 0)
        {
            for (int i = 0; i < goalGlows.Count; i++)
            {
                goalGlows[i].StartGlow();
            }
            glowForced = true;
        }
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so inactive pooled balls are not killed here.
    /// </summary>
    public void DestroyAllBalls()
    {
        Ball[] balls = FindObjectsOfType<Ball>();
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i].Die();
        }
    }

    /// <summary>
    /// The multiplier grows additively from its base of 1. Analytics converts it back into a step
    /// count.
    /// </summary>
    public void IncreaseMultiplier(int multiplier)
    {
        scoreMultiplier += multiplier;
    }

    /// <summary>
    /// Invoked 2 seconds after the end of balls following a win. With no fifth-flake bonus, it
    /// saves and shows the finished screen. With the bonus, it clears the flag and only logs the
    /// bonus value, leaving the screen to OnFinalPartyEnded.
    /// </summary>
    private void ShowLevelFinishedDelayed()
    {
        if (_allFlakesLighted == false)
        {
            SaveLevelScore();
            SaveProgress(true);
            uIController.ShowLevelFinished(true, NumStars(), LoseType.NO_MORE_BALLS, false);

            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "trigger_bonus_snowflake", snowflakesLighted.ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
        }
        else
        {
            _allFlakesLighted = false;
            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "earn_bonus_score", ScoreManager.GetDictionaryFromCategory("misc")["bonus"].ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
        }
    }

    /// <summary>
    /// One star is the floor even below scores[0]. For example, with scores of 100, 200 and 300, a
    /// score of 250 gives 2 stars and 300 gives 3.
    /// </summary>
    private int NumStars()
    {
        int stars = 1;
        if (scoreManager.Score >= Level.Instance.SelectedLevel.scores[2])
        {
            stars = 3;
        }
        else if (scoreManager.Score >= Level.Instance.SelectedLevel.scores[1])
        {
            stars = 2;
        }
        return stars;
    }

    /// <summary>
    /// Marks the level as won and records first-win data. When balls remain in the cannon or in
    /// play, it saves locally and plays the win sequence; a tap accelerates it and a 17-second
    /// timer is the fallback. Otherwise it saves and shows the finished screen at once. The aim
    /// drawer is hidden in both cases.
    /// </summary>
    public void Win(GameObject collisionableObject, Ball ball)
    {
        PlayerPrefs.DeleteKey("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString());

        GameWon = true;
        Application.targetFrameRate = 60;

        Analytics(true);

        Messenger.Broadcast("GameWon");

        SoundManager.Instance.PlayMusicClip(SoundManager.Instance.winMusicTheme, false);

        GameController.instance.cannon.drawer.superAimParticles.SetActive(false);
        
        if (Level.Instance.SelectedLevel.branch == -2)
            PlayerPrefs.SetInt("LevelZeroCompleted", 1);

        if (firstWin)
        {
            PlayerPrefs.SetInt("LastLevelWon", Level.Instance.SelectedLevel.codifiedIndex);

            // On a first win of the level two numbers before the next roadblock, the current
            // config time is stored as the roadblock wait start.
            if (MapController.NextRoadblock != null && Level.Instance.SelectedLevel.number == MapController.NextRoadblock.level - 2)
                SaveManager.Instance.User.SetIntProgressPref("RoadblockWaitTime", AppConfig.Instance.TotalSecondsFromBaseDate, false);
        }

        if (cannon.RemainingBalls() > 0 || numBallsAlive > 0)
        {
            // Save progress
            SaveProgress(false);

            Messenger.AddListener<Vector3>("Tap", AccelerateWinSequence);

            gameWinSequence.Play(collisionableObject, ball);

            StartCoroutine(WaitForBallsDie());
        }
        else
        {
            SaveLevelScore();
            SaveProgress(true);
            uIController.ShowLevelFinished(true, NumStars(), LoseType.NO_MORE_BALLS, false);

            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
        }

        cannon.drawer.HideNoAnim();
        cannon.drawer.draw = false;
    }

    /// <summary>
    /// Removes itself on the first tap, so only one acceleration happens per win sequence.
    /// </summary>
    private void AccelerateWinSequence(Vector3 tapWorldPoint)
    {
        Messenger.RemoveListener<Vector3>("Tap", AccelerateWinSequence);
        cannon.AccelerateShootAll();
    }

    private void SaveLevelScore()
    {
    }

    /// <summary>
    /// When the mode reports that one move could still win, except in snowgies mode, the undo offer
    /// is tried before the more-balls popup.
    /// </summary>
    public void ShowMoreBallsPopover()
    {
        if (!(gameMode is GameModeSnowgies) && GameController.instance.gameMode.CanWinInOneMove())
        {
            TryShowUndo();
        }
        else
        {
            Messenger.Broadcast("ShowMoreBallsPopUp");
            Messenger.Broadcast("CannonLoseFocus", true);
        }
    }

    /// <summary>
    /// Reports the loss, including out-of-lives analytics that reset the game-start counter when no
    /// lives remain, switches to the lose theme and shows the failure screen with no stars.
    /// </summary>
    public void Lose(LoseType loseType)
    {
        Analytics(false);
        AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");

        Messenger.Broadcast("GameLost", scoreManager.Score, gameMode.GetRemainingGoalsPercentage());

        if (LivesSystem.Instance.Lives == 0)
        {
            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "out_of_lives", AnalyticsManager.gameStartCounter.ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
            AnalyticsManager.gameStartCounter = 0;
        }
        SoundManager.Instance.audioMusic.Stop();
        SoundManager.Instance.PlayMusicClip(SoundManager.Instance.loseMusicTheme, false);
        uIController.ShowLevelFinished(false, 0, loseType, false);
    }

    /// <summary>
    /// For collision, freezing, snowgies and drop modes, the callback is held back while
    /// CheckPossibleWin is true, polling every 0.5 seconds, so burning or exploding objects can
    /// still finish the level. A win ends the wait early. Other modes call back immediately.
    /// </summary>
    private IEnumerator DelayedNoMoreBalls(Action callback)
    {
        if (gameMode is GameModeCollisions || gameMode is GameModeFightTheFreezing || gameMode is GameModeSnowgies || gameMode is GameModeDrop)
        {
            WaitForSeconds wait = new WaitForSeconds(0.5f);
            while (GameController.instance.GameWon == false)
            {
                if (CheckPossibleWin() == true)
                {
                    yield return wait;
                }
                else
                {
                    break;
                }
            }
        }
        callback();
    }

    /// <summary>
    /// True while any FlameDrop exists, any Meltable is burning, any Bomb is exploding, or the game
    /// is already won.
    /// </summary>
    public bool CheckPossibleWin()
    {
        FlameDrop[] flames = FindObjectsOfType<FlameDrop>();
        if (flames.Length > 0 || IsThereSomethingBurning())
        {
            return true;
        }

        Bomb[] bombs = FindObjectsOfType<Bomb>();
        if (bombs.Length > 0)
        {
            bool someoneExploding = false;
            for (int i = 0; i < bombs.Length; i++)
            {
                if (bombs[i].IsExploding)
                {
                    someoneExploding = true;
                    break;
                }
            }
            if (someoneExploding)
            {
                return true;
            }
        }
        if (GameController.instance.GameWon)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the outcome and per-attempt statistics. A win also resets attemptsNeeded. The
    /// multiplier is reported as steps: for example, with scoreMultiplier 5 and multiplierIncrease
    /// 2, (5 - 1) / 2 gives 2.
    /// </summary>
    private void Analytics(bool win)
    {
        string snowgiesState = playWithSnowgies ? "snowgies" : "no_snowgies";
        int levelCodifiedIndex = Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();
        if (win)
        {
            AnalyticsManager.Instance.GameAction(snowgiesState, "success", cannon.RemainingBalls().ToString(), attemptsNeeded.ToString(), levelCodifiedIndex, "");
            attemptsNeeded = 0;
        }
        else
        {
            AnalyticsManager.Instance.GameAction(snowgiesState, "fail", gameMode.GetRemainingGoalsPercentage().ToString(), powerupsUsed.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
        }

        int multiplier = (scoreMultiplier - 1) / (int)ScoreManager.GetDictionaryFromCategory("misc")["multiplierIncrease"];
        AnalyticsManager.Instance.GameAction(snowgiesState, "earn_bonus_multiplier", multiplier.ToString(), "", levelCodifiedIndex, "");

        if (playWithSnowgies)
        {
            AnalyticsManager.Instance.GameAction("snowgies", "snowgie_ball_caught", ballInTheBoxCounter.ToString(), "", levelCodifiedIndex, "");
        }

        // Turns the stored start time into elapsed seconds for the timing event.
        timingGetPastALevel = Time.time - timingGetPastALevel;
        AnalyticsManager.Instance.Timing(snowgiesState, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex().ToString(), timingGetPastALevel.ToString(), "", win ? "success" : "fail");

        AnalyticsManager.Instance.Rebounds(Level.Instance.SelectedLevel, rebounds.ToString());

        if (specialShotsManager != null)
        {
            AnalyticsManager.Instance.SpecialShots(Level.Instance.SelectedLevel, specialShotsManager.specialShots.ToString());
        }

        AnalyticsManager.Instance.Slides(Level.Instance.SelectedLevel, slides.ToString());

        AnalyticsManager.Instance.UsedBoosters(Level.Instance.SelectedLevel, usedBoosters.ToString());

        AnalyticsManager.Instance.EarnedBoosters(Level.Instance.SelectedLevel, earnedBoosters.ToString());
    }

    /// <summary>
    /// Saves tutorial flags, the best score, level stars and one extra life per controller. When
    /// remote is true, it also reports the star rating and saves the user.
    /// </summary>
    public void SaveProgress(bool remote = true)
    {
        // Set Branches tutorial done
        if (Level.Instance.GetSelectedLevelBranch() == 5)
        {
            if (Level.Instance.GetSelectedLevelNumber() == 1)
                SaveManager.Instance.User.SetIntProgressPref("BranchesTutorial", 1, true);
            else if (Level.Instance.GetSelectedLevelNumber() == 2)
                SaveManager.Instance.User.SetIntProgressPref("BranchesTutorial2", 1, true);
        }

        // Set gained score 
        int maxScore = Mathf.Max(Level.Instance.SelectedLevel.maxScore, scoreManager.Score);
        if (maxScore < Level.Instance.SelectedLevel.scores[0])
            maxScore = Level.Instance.SelectedLevel.scores[0];
        Level.Instance.SelectedLevel.maxScore = maxScore;

        // Set max stars
        int maxStars = Level.Instance.GetStarsByLevelAndScore(Level.Instance.SelectedLevel.codifiedIndex, maxScore);

        // Save level metadata
        if (Level.Instance.SelectedLevel.branch != -1)
            Level.Instance.SaveLevelData(maxStars);

        // Save respawns
        if (saved == false)
        {
            saved = true;

            LivesSystem.Instance.AddLives(1);
        }

        // Save remote
        if (remote)
        {
            // Points still needed for the next star, based on this attempt's score. It stays 0 at
            // 3 stars.
            int remainingFor = 0;
            if (maxStars == 1)
            {
                remainingFor = Level.Instance.SelectedLevel.scores[1] - scoreManager.Score;
            }
            else if (maxStars == 2)
            {
                remainingFor = Level.Instance.SelectedLevel.scores[2] - scoreManager.Score;
            }
            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "star_rating", maxStars.ToString(), remainingFor.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");

            SaveManager.Instance.SaveUser();
        }
    }

    /// <summary>
    /// Fallback for the win sequence: if balls are still pending after 17 seconds, it finishes the
    /// level as if they had died.
    /// </summary>
    private IEnumerator WaitForBallsDie()
    {
        yield return new WaitForSeconds(17f);
        if (gameWinSequence.Waiting == true)
        {
            gameWinSequence.Waiting = false;
            SaveLevelScore();
            SaveProgress(true);
            uIController.ShowLevelFinished(true, NumStars(), LoseType.NO_MORE_BALLS, false);

            AnalyticsManager.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "trigger_bonus_snowflake", snowflakesLighted.ToString(), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "");
        }
    }

    /// <summary>
    /// Lerps Time.timeScale to the target over time seconds after delay. Both are measured in
    /// unscaled time, so the slowdown does not stretch its own duration. fixedDeltaTime follows the
    /// scale, for example 0.5 times an originalFixedDeltaTime of 0.02 gives 0.01, and listeners
    /// receive the old and new values.
    /// </summary>
    public IEnumerator ChangeTimeScale(float timeScale, float time, float delay = 0)
    {
        float elapsedTime = 0;

        // Wait "delay"
        while (elapsedTime < delay)
        {
            yield return null;
            elapsedTime += Time.unscaledDeltaTime;
        }
        elapsedTime = 0;

        // time scale change
        float origin = Time.timeScale;
        while (elapsedTime < time)
        {
            Time.timeScale = Mathf.Lerp(origin, timeScale, elapsedTime / time);
            float previousTime = Time.fixedDeltaTime;
            Time.fixedDeltaTime = Time.timeScale * originalFixedDeltaTime;
            Messenger.Broadcast("FixedDeltaTimeUpdated", previousTime, Time.fixedDeltaTime);
            Messenger.Broadcast("TimeScaleUpdated");
            yield return null;
            elapsedTime += Time.unscaledDeltaTime;
        }
        // The loop stops before the lerp factor reaches 1, so the exact target is applied after
        // it.
        Time.timeScale = timeScale;
        float previousTime2 = Time.fixedDeltaTime;
        Time.fixedDeltaTime = Time.timeScale * originalFixedDeltaTime;
        Messenger.Broadcast("FixedDeltaTimeUpdated", previousTime2, Time.fixedDeltaTime);
        Messenger.Broadcast("TimeScaleUpdated");
    }

    public bool IsThereSomethingToUndo()
    {
        return _caretaker.IsThereSomethingToUndo();
    }

    /// <summary>
    /// Shows the undo offer when its configured conditions pass or are empty, the surfacing limit
    /// is -1 or not yet reached, and extra balls have not been shown unless afterExtraBalls allows
    /// it. In every case the more-balls popup follows, either after the undo UI through its
    /// callback or directly.
    /// </summary>
    private void TryShowUndo()
    {
        UndoConfig undoConfig = AppConfig.Instance.UndoConfiguration;
        if (string.IsNullOrEmpty(undoConfig.conditions) || BusinessRules.Instance.CheckCondition(undoConfig.conditions))
        {
            if (undoConfig.surfacingTimes == -1 || undoSurfacedCount < undoConfig.surfacingTimes)
            {
                if (undoConfig.afterExtraBalls || !extraBallsShown)
                {
                    undoSurfacedCount++;
                    uIController.ShowUndo(() =>
                    {
                        Messenger.Broadcast("ShowMoreBallsPopUp");
                        Messenger.Broadcast("CannonLoseFocus", true);
                    });
                    return;
                }
            }
        }
        Messenger.Broadcast("ShowMoreBallsPopUp");
        Messenger.Broadcast("CannonLoseFocus", true);
    }

    bool IsThereSomethingBurning()
    {
        bool someOneBurning = false;

        Meltable[] meltables = FindObjectsOfType<Meltable>();
        for (int i = 0, count = meltables.Length; i < count; i++)
        {
            if (meltables[i].isBurning == true)
            {
                someOneBurning = true;
                break;
            }
        }

        return someOneBurning;
    }

    /// <summary>
    /// Plays the undo effects with the last memento. Their callback refreshes the multiplier
    /// display, clears undoInProgress and broadcasts "UndoFinished".
    /// </summary>
    public void Undo()
    {
        undoInProgress = true;
        if (_caretaker.IsThereSomethingToUndo())
            undoEffects.Play(_caretaker.GetLastMemento(), () =>
            {
                instance.scoreManager.scoreContainer.OnMultiplierChanged(Vector3.zero);
                undoInProgress = false;
                Messenger.Broadcast("UndoFinished");
            });
    }

    /// <summary>
    /// Stores the score, the multiplier, the undo list and the ball count as remaining balls plus
    /// one. Mementos are saved in OnShoot after the cannon has fired, so with 5 balls, a shot
    /// leaves 4 and 5 is stored. FIGHT_THE_FREEZING levels also copy the current goal list.
    /// </summary>
    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameControllerMemento memento = new GameControllerMemento();
        memento.score = scoreManager.Score;
        memento.numBalls = cannon.RemainingBalls() + 1;
        memento.ballsToUndo = ballsToUndo;
        memento.scoreMultiplier = scoreMultiplier;
        if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING)
        {
            memento.goals = new List<GameObject>();
            for (int i = 0; i < goals.Count; i++)
            {
                memento.goals.Add(goals[i]);
            }
        }

        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameControllerMemento gameControllerMemento = memento as GameControllerMemento;

        scoreManager.SetScore(gameControllerMemento.score);

        // Removes balls gained since the memento. For example, with a memento of 5, 5 remaining
        // balls after an extra-ball box and 1 recorded undo position, the total of 6 exceeds 5 and
        // one ball is removed from the pool.
        if (cannon.RemainingBalls() + ballsToUndo.Count > gameControllerMemento.numBalls)
        {
            cannon.pool.RemoveBalls(cannon.RemainingBalls() + ballsToUndo.Count - gameControllerMemento.numBalls);
        }
        ballsToUndo = gameControllerMemento.ballsToUndo;
        scoreMultiplier = gameControllerMemento.scoreMultiplier;
        if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING)
        {
            // Goals missing from the saved list lose their cover, and the goal list is then
            // replaced by a copy of the saved one.
            for (int i = 0, count = goals.Count; i < count; i++)
            {
                if (!gameControllerMemento.goals.Contains(goals[i]))
                    goals[i].GetComponent<CollisionableObject>().DeleteCover();
            }
            goals.Clear();
            for (int i = 0; i < gameControllerMemento.goals.Count; i++)
            {
                goals.Add(gameControllerMemento.goals[i]);
            }
        }
    }

    /// <summary>
    /// Returns an object from the pool registered for this prefab, or null when no pool uses it.
    /// </summary>
    public GameObject GetPooledObject(GameObject prefab)
    {
        if (poolsDictionary.ContainsKey(prefab))
        {
            return poolsDictionary[prefab].Get;
        }
        return null;
    }

    void CullPools()
    {
        for (int i = 0; i < gameObjectPools.Length; i++)
        {
            if (gameObjectPools[i].enableCull)
            {
                gameObjectPools[i].Cull();
            }
        }
    }

    /// <summary>
    /// Pre-instantiated copies of one prefab. An active object counts as handed out and an inactive
    /// one as free, so deactivating an object returns it. Get reuses the first free object or grows
    /// the pool, and Cull shrinks it back toward startNumber one free object per call.
    /// </summary>
    [System.Serializable]
    public class GameObjectPool
    {
        public GameObject prefab;
        public bool enableCull;

        List<GameObject> pool;
        Transform parent;
        public int startNumber = 25;

        public GameObject Get
        {
            get
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    if (pool[i] != null && pool[i].activeSelf == false)
                    {
                        pool[i].SetActive(true);
                        return pool[i];
                    }
                }
                // With no free object, the pool grows by one instance under the same parent.
                GameObject newObject = Instantiate(prefab);
                newObject.transform.SetParent(parent);
                pool.Add(newObject);
                newObject.SetActive(true);
                return newObject;
            }
        }

        public void Init()
        {
            pool = new List<GameObject>();
            // Creates a parent object named after the prefab with "_Pool" added, and fills it with
            // startNumber inactive instances. It must run before Get or Cull.
            parent = new GameObject(prefab.name + "_Pool").transform;
            for (int i = 0; i < startNumber; i++)
            {
                GameObject newObject = Instantiate(prefab);
                newObject.transform.SetParent(parent);
                pool.Add(newObject);
                newObject.SetActive(false);
            }
        }

        public void Cull()
        {
            // Removes at most one inactive object per call while the pool exceeds startNumber. For
            // example, 30 objects with a startNumber of 25 need at least five calls, about 2.5
            // seconds at the cull rate.
            if (pool.Count > startNumber)
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    if (pool[i].activeSelf == false)
                    {
                        GameObject objectToRemove = pool[i];
                        pool.Remove(objectToRemove);
                        Destroy(objectToRemove);
                        break;
                    }
                }
            }
        }
    }
}
