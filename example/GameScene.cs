// Scene 2, "GameLandscape": the board (walls, ceiling, holes, floor), the cannon and its ball pool, the game
// controller with its helpers (score, goals, win sequence, final bounce, undo), the HUD and the tutorial manager.
using System;
using System.Collections.Generic;
using System.Reflection;
using ElmeNex.Platform.iOS.ReplayKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the game scene's objects in code and holds the helpers (Go, Add, Box, Wire) that the
/// other scene and prefab builders call; every value it sets is a plain field or component
/// property, so nothing here runs game logic.
/// </summary>
public static class GameScene
{
    // World layout: the board spans x -8..8, the holes lie at y 5, the ceiling at y 15.2, the cannon at (0, 13.8).
    public const float Left = -8f, Right = 8f, Bottom = 5f, Top = 15.2f, CannonY = 13.8f;
    /// <summary>
    /// Layer index of the scenery: every Box lands on it by default, pooled balls collide only with
    /// it, and the game controller's masks use 1 | 1 &lt;&lt; 10 = 1025, that is layer 0 plus this
    /// one.
    /// </summary>
    public const int Scenario = 10;
    /// <summary>
    /// One material instance shared by every collider Box makes, so a change to it changes all
    /// walls, holes, floor and track at once.
    /// </summary>
    public static readonly PhysicsMaterial2D Bouncy = new PhysicsMaterial2D { bounciness = 0.6f, friction = 0.1f };

    /// <summary>
    /// Registers Build under "GameLandscape" so loading that scene runs it, and sets the layer
    /// collisions once for the whole run.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterSceneBuilder("GameLandscape", Build);
        // The project's collision matrix: balls waiting in the pool touch only their track.
        int pool = LayerMask.NameToLayer("BallPool");
        // Layer indices run 0..31. Every pair with the pool layer is ignored except Scenario, so
        // pooled balls also pass through each other and through balls on any other layer.
        for (int i = 0; i < 32; i++)
        {
            Physics2D.IgnoreLayerCollision(pool, i, i != Scenario);
        }
    }

    /// <summary>
    /// Creates an empty object. x and y are local to the parent when one is given, z is always 0,
    /// and a given tag must be one defined in the project.
    /// </summary>
    public static GameObject Go(string name, Transform parent = null, float x = 0f, float y = 0f, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // worldPositionStays is false, so the object takes on the parent's space and the
            // position set next counts from the parent.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = new Vector3(x, y, 0f);
        if (tag != null)
        {
            go.tag = tag;
        }
        return go;
    }

    /// <summary>
    /// One new object carrying one component of type T; callers reach the object through the
    /// component's gameObject.
    /// </summary>
    public static T Add<T>(string name, Transform parent = null, float x = 0f, float y = 0f) where T : Component
    {
        return Go(name, parent, x, y).AddComponent<T>();
    }

    /// <summary>
    /// A box centred at (x, y) of size w by h. It sits on Scenario unless told otherwise, so balls
    /// and the pool's collision rule see it.
    /// </summary>
    public static BoxCollider2D Box(string name, Transform parent, float x, float y, float w, float h, string tag = null, int layer = Scenario)
    {
        BoxCollider2D box = Go(name, parent, x, y, tag).AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.gameObject.layer = layer;
        box.sharedMaterial = Bouncy;
        return box;
    }

    // Sets each named serialized field of a component the way the scene would: a child object holding the
    // field's component type (or a bare child for GameObject), a flat curve, eight blank clips, a blank asset
    // or an empty list; returns the last one.
    public static object Wire(Component target, string names, Transform parent = null)
    {
        object v = null;
        // Names are separated by single spaces, and each must be an instance field, public or not,
        // of the target's runtime type; a doubled space or an unknown name finds no field and
        // fails at FieldType.
        foreach (string name in names.Split(' '))
        {
            FieldInfo f = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type t = f.FieldType;
            if (t == typeof(GameObject))
            {
                // The child takes the field's name and goes under the given parent, or under the
                // target when none is given.
                v = Go(name, parent ?? target.transform);
            }
            else if (typeof(Component).IsAssignableFrom(t))
            {
                GameObject go = Go(name, parent ?? target.transform);
                // Transform cannot be added because every object already has one, so the existing
                // one is used. RectTransform is added in its place, and any other component type
                // is added by its Type.
                v = t == typeof(Transform) ? go.transform : t == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.AddComponent(t);
            }
            else if (t == typeof(AnimationCurve))
            {
                // Flat curve: value 1 at time 0 and at time 1.
                v = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
            }
            else if (t == typeof(List<AudioClip>))
            {
                List<AudioClip> clips = new List<AudioClip>();
                // Eight clips, so code indexing a clip list by 0..7 finds a clip.
                for (int i = 0; i < 8; i++)
                {
                    clips.Add(new AudioClip());
                }
                v = clips;
            }
            else
            {
                // Any other type needs a public parameterless constructor; a value type gets its
                // default.
                v = Activator.CreateInstance(t);
            }
            f.SetValue(target, v);
        }
        // Only the last value comes back, so callers that cast it pass a single name, as the fake
        // buttons and goal colour containers do.
        return v;
    }

    /// <summary>
    /// Order matters: the board and the controller come first, the cannon before the characters and
    /// UI, the canvas before the score, goals and tutorial pieces, and BuildBoosters last because
    /// it reads the cannon's pool, Elsa's controller, the undo effects and the canvas.
    /// </summary>
    public static void Build()
    {
        Camera cam = Add<Camera>("Main Camera");
        cam.gameObject.tag = "MainCamera";
        // The board spans y 5 to 15.2, so y 10 roughly centres it; z -10 puts the camera in front
        // of the z 0 plane the objects sit on.
        cam.transform.position = new Vector3(0f, 10f, -10f);
        cam.gameObject.AddComponent<CameraSizeController>().ortographicCamera = cam;
        Add<GesturesHandler>("Gestures");
        Wire(Add<GameSounds>("GameSounds"), "normalBounces goalBounces bouncer snowCovers holeBorders hearts stone snowflakes fireMeltsBlock fallsIntoWater fireballFallsIntoWater fallsIntoBucket snowgiesBoxImpact starCollectedInGame");
        BuildBoard();

        GameController gc = Add<GameController>("GameController");
        gc.gameObject.AddComponent<ReplayKitController>();
        gc.mainCamera = cam;
        // Chained assignment: all three masks hold the same 1025, layer 0 plus Scenario.
        gc.ballsLayerMask = gc.ballsNoPhysicsObjectsLayerMask = gc.predictionLayerMask = 1 | 1 << Scenario;
        // The pooled sheets a melting tile fades through at medium quality and above (its renderer is added as it melts).
        gc.meltingPrefab = Engine.Prefab(() => Go("Melting"));
        // A single pool whose prefab is the melting sheet made just above.
        gc.gameObjectPools = new[] { new GameController.GameObjectPool { prefab = gc.meltingPrefab } };
        // One effect prefab serves both the goal and the gem glow.
        gc.goalGlowPrefab = gc.gemGlowPrefab = GamePrefabs.Fx("GoalGlow", typeof(GoalGlow));
        Wire(gc, "charactersParent sculptureFloor ParticlesReady");
        // charactersParent comes out of this Wire call as a child of the controller and is placed
        // by BuildCharacters.
        gc.sculptureFloor.SetActive(false);
        // The ready effect is moved to the cannon's height and hidden until used.
        gc.ParticlesReady.transform.position = new Vector3(0f, CannonY, 0f);
        gc.ParticlesReady.SetActive(false);

        // The intro tutorial and the landscape tutorial manager share this tagged object.
        GameObject tm = Go("TutorialManager", null, 0f, 0f, "TutorialManager");
        gc.introTutorial = tm.AddComponent<IntroTutorial>();
        LandscapeTutorialsManager ltm = tm.AddComponent<LandscapeTutorialsManager>();
        Wire(ltm, "tutorialUi tutorialInfoBg tutorialInfoText uiButtonsCanvasGroup settingsButton continueButton");

        // BuildCannon reads gc.introTutorial, so it must come after the tutorial manager is set
        // up.
        gc.cannon = BuildCannon(gc);
        BuildCharacters(gc);
        BuildUI(gc, cam);

        // The score manager is a child of the controller, and its container is built on the game
        // canvas that BuildUI made.
        gc.scoreManager = Add<ScoreManager>("ScoreManager", gc.transform);
        gc.scoreManager.scoreContainer = BuildScore(gc.uIController.gameCanvas.transform);
        gc.scoreManager.scoreSignPrefab = GamePrefabs.ScoreSign();
        gc.goalContainer = BuildGoals(gc.uIController.gameCanvas.transform);
        // What the tutorials light up and hand back: the cannon and its ball, the score, Elsa, the power-up buttons, the
        // continue button; the subtitles they stop; and the tutorial prefabs they load by name.
        Wire(ltm, "cannonRenderer ballSprite", gc.cannon.transform);
        // elsaDress is created under Elsa's object, so BuildCharacters must already have set
        // elsaController.
        Wire(ltm, "elsaDress", gc.elsaController.transform);
        ltm.elsaObject = gc.elsaController.gameObject;
        ltm.scoreContainer = gc.scoreManager.scoreContainer.gameObject;
        ltm.powerUpsButtonsManager = Add<PowerUpsButtonsManager>("PowerUpsButtons", gc.uIController.gameCanvas.transform);
        ltm.continueButton.AddComponent<RectTransform>();
        ltm.continueButton.AddComponent<Button>().onClick.AddListener(ltm.NextButtonClicked);
        // Each name, prefixed with "OnDemand/Game/Tutorial/", must match a prefab
        // GamePrefabs.Register adds; the boosters pack and the fireball power-up share
        // "BoostersPack".
        ltm.introTutorial = "Intro";
        ltm.superAimTutorial = "SuperAim";
        ltm.sunBlastTutorial = "SunBlast";
        ltm.boostersPackTutorial = ltm.fireballPowerupTutorial = "BoostersPack";
        ltm.coloredTutorial = "Colored";
        ltm.torchTutorial = "Torch";
        ltm.heartTutorial = "Heart";
        ltm.holesTutorial = "Holes";
        ltm.fightBlizzardTutorial = "Blizzard";
        ltm.paintTutorial = "Paint";
        ltm.pullSnowgiesTutorial = "PullSnowgies";
        ltm.growingBallTutorial = "GrowingBall";
        ltm.snowgiesTutorial = "Snowgies";
        ltm.spiralTutorial = "Spiral";
        ltm.touch3DTutorial = "Touch3D";
        ltm.fireBallTutorial = "Fireball";
        ltm.doubleBallTutorial = "DoubleBall";
        ltm.scoreMultiplierTutorial = "ScoreMultiplier";
        ltm.shockwaveTutorial = "Shockwave";
        // Each fake button is wired alone, so Wire returns that button's GameObject; it goes on
        // the canvas, gets a RectTransform and starts hidden.
        foreach (string fake in new[] { "fakeSuperAimButton", "fakeBoostersPackButton", "fakeFireballButton", "fakeSunBlastButton" })
        {
            GameObject button = (GameObject)Wire(ltm, fake, gc.uIController.gameCanvas.transform);
            button.AddComponent<RectTransform>();
            button.SetActive(false);
        }
        Add<SubtitlesController>("Subtitles", gc.uIController.gameCanvas.transform);

        gc.gameWinSequence = Add<GameWinSequence>("GameWinSequence");
        gc.gameWinSequence.gameObject.AddComponent<Animator>();
        // Empty arrays rather than null: the win sequence starts with no explosions or snowflakes
        // listed.
        gc.gameWinSequence.explosionParticles = new ParticleSystem[0];
        gc.gameWinSequence.snowflakes = new Snowflake[0];
        gc.gameWinSequence.snowflakesRenderers = new Renderer[0];
        Wire(gc.gameWinSequence, "bonusIntroAnimator");
        // GetField with no flags finds only public fields, so each of these four names must be a
        // public field; each gets its own effect prefab named after it.
        foreach (string fx in new[] { "hitParticles", "ballParticles", "burstParticles", "finalParty" })
        {
            typeof(GameWinSequence).GetField(fx).SetValue(gc.gameWinSequence, GamePrefabs.Fx(fx));
        }

        gc.undoEffects = gc.gameObject.AddComponent<UndoEffects>();
        FinalBounceEffect fb = Add<FinalBounceEffect>("FinalBounceEffect");
        gc.finalBounceEffect = fb;
        fb.gameController = gc;
        fb.mainCamera = cam;
        fb.cameraCanvas = gc.uIController.gameCanvas;
        // Bounds of the final bounce: (-10.5, 4) bottom left and (10.5, 15.8) top right, the board
        // plus 2.5 on each side, 1 below and 0.6 above.
        fb.boundsBottomLeft = Go("BoundsBottomLeft", fb.transform, Left - 2.5f, Bottom - 1f).transform;
        fb.boundsTopRight = Go("BoundsTopRight", fb.transform, Right + 2.5f, Top + 0.6f).transform;
        fb.zoomInPopover = Add<ZoomInPopover>("ZoomInPopover", fb.transform);
        fb.zoomInPopover.closeUpCamera = Add<Camera>("CloseUpCamera", fb.zoomInPopover.transform);
        // One zoom config per value of Character, with nothing set but the character.
        List<ZoomInConfig> configs = new List<ZoomInConfig>();
        foreach (Character c in Enum.GetValues(typeof(Character)))
        {
            configs.Add(new ZoomInConfig { character = c });
        }
        fb.zoomInPopover.configs = configs.ToArray();
        BuildBoosters(gc, ltm.powerUpsButtonsManager);
    }

    // The booster balls and what makes them: the kinds a ball turns into, the trick shots (SpecialShots) and the
    // booster tiles and balls they earn (TileToBooster), the power-up buttons, Elsa's super aim magic, the undo rewind.
    static void BuildBoosters(GameController gc, PowerUpsButtonsManager buttons)
    {
        // Bomb of radius 2, shared by the shockwave circle and every booster ball.
        GameObject bomb = GamePrefabs.Bomb<Bomb>("Bomb", 2f);
        // Applied to both fire balls, so each gets its own flame drop prefab and its own melting
        // trigger of radius 0.3 with heat 1.
        Action<Fireball> burning = f =>
        {
            f.spreadingFireParticles = Engine.Prefab(() =>
            {
                GameObject drop = Go("FlameDrop");
                drop.AddComponent<Rigidbody2D>();
                drop.AddComponent<CircleCollider2D>().isTrigger = true;
                drop.AddComponent<FlameDrop>();
                return drop;
            });
            // The fire around the ball that melts the ice it goes through.
            FireballIceDetector melt = Add<FireballIceDetector>("IceDetector", f.transform);
            melt.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
            melt.GetComponent<CircleCollider2D>().radius = 0.3f;
            melt.fireball = f;
            melt.heat = 1;
        };
        Fireball fire = GamePrefabs.Ball("Fireball", BallType.FIRE, burning);
        GrowingFireball growingFire = GamePrefabs.Ball<GrowingFireball>("GrowingFireball", BallType.GROWING_FIRE, burning);
        GrowingBall growing = GamePrefabs.Ball<GrowingBall>("GrowingBall", BallType.GROWING);
        GrowingBall growingScore = GamePrefabs.Ball<GrowingBall>("GrowingScoreBall", BallType.GROWING_SCORE);
        // One array of three sprites shared by all three growing balls, which also share the same
        // grow, bounce, shrink and maximum-scale values.
        Sprite[] sizes = { new Sprite(), new Sprite(), new Sprite() };
        growing.sprites = growingScore.sprites = growingFire.sprites = sizes;
        growing.maxScaleFactor = growingScore.maxScaleFactor = growingFire.maxScaleFactor = 2f;
        growing.scaleFactorBounceDelta = growingScore.scaleFactorBounceDelta = growingFire.scaleFactorBounceDelta = 0.25f;
        growing.scaleFactorGrowSpeed = growingScore.scaleFactorGrowSpeed = growingFire.scaleFactorGrowSpeed = 2f;
        growing.timeToShrink = growingScore.timeToShrink = growingFire.timeToShrink = 12f;
        // Index order counts: 0 is the pool's normal ball, 5 the score ball and 6 the gummy ball,
        // read by the loop below; booster balls are appended after them, so those indices stay
        // put.
        List<Ball> balls = new List<Ball> { gc.cannon.pool.ball.GetComponent<Ball>(), fire, growing, growingFire, growingScore,
            GamePrefabs.Ball<Ball>("ScoreBall", BallType.SCORE_MULTIPLIER), GamePrefabs.Ball<Ball>("GummyBall", BallType.GUMMY) };

        GameObject shots = Go("SpecialShots", gc.transform);
        shots.AddComponent<SpecialShotsMessageConfig>();
        TileToBooster ttb = shots.AddComponent<TileToBooster>();
        shots.AddComponent<SpecialShots>().tileToBooster = ttb;
        ttb.cannon = gc.cannon;
        ttb.timeBetweenSpecialShots = 0.5f;
        // One message prefab serves all eight trick shot messages.
        ttb.bouncyBallMessage = ttb.scoreMultiplierMessage = ttb.colorDashMessage = ttb.crackCeilingMessage = ttb.longShotMessage =
            ttb.rimshotMessage = ttb.superSlideMessage = ttb.wallToWallMessage = Engine.Prefab(() => Add<SpecialShotMessage>("SpecialShotMessage").gameObject);
        ttb.growingParticle = ttb.fireParticle = ttb.shockwaveParticle = ttb.doubleParticle = ttb.scoreParticle = GamePrefabs.Fx("BoosterAppear");
        ttb.growingBoosterCircle = GamePrefabs.Circle<BallModifierObject>("GrowingBooster", c => c.ballType = BallType.GROWING);
        ttb.fireBoosterCircle = GamePrefabs.Circle<BallModifierObject>("FireBooster", c => c.ballType = BallType.FIRE);
        ttb.doubleBoosterCircle = GamePrefabs.Circle<BallDoublerObject>("DoubleBooster", c => c.exitAngles = new List<float> { 45f, 135f });
        ttb.scoreBoosterCircle = GamePrefabs.Circle<ScoreMultiplierObject>("ScoreBooster", c => { });
        ttb.shockwaveBoosterCircle = GamePrefabs.Circle<ShockWaveObject>("ShockwaveBooster", c => c.bombPrefab = bomb);
        // Index i of boosters matches kinds[i]; the name comes from the enum value, for example
        // "GROWINGBoosterBall".
        BoosterBall[] boosters = new BoosterBall[6];
        BallType[] kinds = { BallType.GROWING, BallType.FIRE, BallType.SCORE_MULTIPLIER, BallType.DOUBLE_BALL, BallType.SHOCKWAVE, BallType.GUMMY };
        for (int i = 0; i < kinds.Length; i++)
        {
            boosters[i] = GamePrefabs.Ball<BoosterBall>(kinds[i] + "BoosterBall", kinds[i]);
            boosters[i].deathParticles = boosters[i].hitParticles = GamePrefabs.Fx("BoosterBallHit");
            boosters[i].bombPrefab = bomb;
            balls.Add(boosters[i]);
        }
        ttb.growingBoosterBallPrefab = boosters[0].gameObject;
        ttb.fireBoosterBallPrefab = boosters[1].gameObject;
        ttb.scoreBoosterBallPrefab = boosters[2].gameObject;
        ttb.doubleBoosterBallPrefab = boosters[3].gameObject;
        ttb.shockwaveBoosterBallPrefab = boosters[4].gameObject;
        ttb.gummyBoosterBallPrefab = boosters[5].gameObject;
        // Booster balls are included, so every ball, of any kind, holds the same set of prefabs to
        // turn into.
        foreach (Ball b in balls)
        {
            b.normalBallPrefab = balls[0].gameObject;
            b.fireBallPrefab = fire.gameObject;
            b.growingBallPrefab = growing.gameObject;
            b.growingFireBallPrefab = growingFire.gameObject;
            b.growingScoreMultiplierBallPrefab = growingScore.gameObject;
            b.scoreMultiplierBallPrefab = balls[5].gameObject;
            b.gummyBallPrefab = balls[6].gameObject;
        }

        // The buttons sit under the game controller, which finds the boosters pack button among its children.
        buttons.transform.SetParent(gc.transform, false);
        // The bar under the buttons holds the super aim, sun blast, fireball and boosters pack
        // buttons; the undo button goes on the canvas instead and is not kept in a field.
        Transform bar = Go("Bar", buttons.transform).transform;
        buttons.superAimButton = PowerUp<SuperAimPowerUpButton>(bar, PowerUpType.SUPER_AIM);
        SunBlastPowerUpButton sun = PowerUp<SunBlastPowerUpButton>(bar, PowerUpType.SUN_BLAST);
        buttons.sunBlastButton = sun;
        // The draggable sun blast bomb has radius 1.8 and appears at local (0, 12) under the
        // controller.
        sun.draggableBombPrefab = GamePrefabs.Bomb<DraggableBomb>("SunBlast", 1.8f);
        sun.bombSpawnPoint = Go("BombSpawn", gc.transform, 0f, 12f).transform;
        sun.maskedBackground = Add<MaskedBackground>("MaskedBackground", gc.transform);
        sun.maskedBackground.gameObject.AddComponent<MeshRenderer>();
        sun.maskedBackground.gameObject.SetActive(false);
        sun.particles = GamePrefabs.Fx("SunBlastParticles");
        buttons.fireballButton = Pack<FireballPowerUpButton>(bar, PowerUpType.FIREBALL, ttb);
        buttons.boostersPackButton = Pack<BoostersPackPowerUpButton>(bar, PowerUpType.BOOSTERS_PACK, ttb);
        PowerUp<UndoPowerUpButton>(gc.uIController.gameCanvas.transform, PowerUpType.UNDO);
        gc.elsaController.superAimMagic = Engine.Prefab(() => Add<TravelParticle>("SuperAimMagic").gameObject);
        // The prefab's root carries the TravelParticle, so GetComponent on it finds the component
        // to set.
        gc.elsaController.superAimMagic.GetComponent<TravelParticle>().particleInfo = "Magic";

        UndoEffects undo = gc.undoEffects;
        undo.animationTime = 1.5f;
        undo.particles = Add<ParticleSystem>("UndoParticles", gc.transform);
        undo.particles.gameObject.SetActive(false);
        undo.ballSpawnParticles = GamePrefabs.Fx("BallSpawn").GetComponent<ParticleSystem>();
        undo.rewindBallParticles = GamePrefabs.Fx("Rewind");
        // The rewind reuses the pool's own ball prefab and track spline.
        undo.ballPrefab = gc.cannon.pool.ball;
        undo.ballPoolSpline = gc.cannon.pool.spline;
    }

    /// <summary>
    /// The object is named after the type, for example "SUPER_AIMButton"; its selection effect
    /// starts hidden.
    /// </summary>
    static T PowerUp<T>(Transform parent, PowerUpType type) where T : PowerUpButton
    {
        GameObject go = Go(type + "Button", parent);
        go.AddComponent<Button>();
        go.AddComponent<Image>();
        T button = go.AddComponent<T>();
        button.powerUpType = type;
        button.selectParticles = Go("SelectParticles", go.transform);
        button.selectParticles.SetActive(false);
        return button;
    }

    // The boosters pack (and the fireball power-up, its kind): the booster tiles fly from the board to the balls.
    static T Pack<T>(Transform parent, PowerUpType type, TileToBooster ttb) where T : BoostersPackPowerUpButton
    {
        T pack = PowerUp<T>(parent, type);
        pack.tileToBooster = ttb;
        // The explosion curve falls from 5 at time 0 to 0 at time 0.3; the damping curve is flat
        // at 0.
        pack.explosionCurve = new AnimationCurve(new Keyframe(0f, 5f), new Keyframe(0.3f, 0f));
        pack.dampingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
        pack.board = Go("PackBoard", pack.transform, 0f, 12f);
        pack.board.AddComponent<MeshRenderer>();
        pack.particles = GamePrefabs.Fx("PackParticles");
        return pack;
    }

    // Walls and ceiling bounce the balls; a row of five holes over the water, then the floor that ends a ball.
    static void BuildBoard()
    {
        // Each wall is 1 wide and centred 0.5 outside the board, so its inner face lies exactly on
        // x -8 or 8; at height 11 around y 10.1 it covers y 4.6..15.6.
        Transform board = Go("Board").transform;
        Limit(Box("LeftWall", board, Left - 0.5f, 10.1f, 1f, 11f, "CollisionableObject"), LevelLimitObject.Limit.leftWall);
        Limit(Box("RightWall", board, Right + 0.5f, 10.1f, 1f, 11f, "CollisionableObject"), LevelLimitObject.Limit.rightWall);
        // Centred at y 15.7 with height 1, so its lower face is at 15.2; width 18 spans x -9..9,
        // over both walls.
        Limit(Box("Ceiling", board, 0f, Top + 0.5f, 18f, 1f, "CollisionableObject"), LevelLimitObject.Limit.ceil);
        for (int i = 1; i <= 5; i++)
        {
            // Centres at x = -8 + 1.6 * (2i - 1): i = 1 gives -6.4, i = 5 gives 6.4. Each is 3.2
            // wide, so the five tile x -8..8 without gaps, spanning y 4..5.
            BoxCollider2D hole = Box("Hole" + i, board, Left + 1.6f * (2 * i - 1), Bottom - 0.5f, 3.2f, 1f, "Hole");
            // Triggers do not stop a ball, so it passes through the hole and falls on to the
            // floor.
            hole.isTrigger = true;
            hole.gameObject.AddComponent<Hole>().id = "hole" + i;
        }
        // The floor spans y 2.5..3.5 and x -20..20, below the holes and wider than the board.
        Box("Floor", board, 0f, Bottom - 2f, 40f, 1f, "Floor");
        // The track the pool's balls rest on beside the cannon.
        Box("BallsTrack", board, 12f, CannonY - 1f, 6f, 0.2f);
    }

    /// <summary>
    /// Each limit gets its own hit effect prefab and a SpriteRenderer on the collider's object.
    /// </summary>
    static void Limit(BoxCollider2D box, LevelLimitObject.Limit limit)
    {
        LevelLimitObject l = box.gameObject.AddComponent<LevelLimitObject>();
        l.limit = limit;
        l.hitParticles = GamePrefabs.Fx("WallHit");
        box.gameObject.AddComponent<SpriteRenderer>();
    }

    static Cannon BuildCannon(GameController gc)
    {
        Cannon cannon = Add<Cannon>("Cannon", null, 0f, CannonY);
        cannon.gameObject.AddComponent<Animator>();
        cannon.introTutorial = gc.introTutorial;
        cannon.rotator = Go("Rotator", cannon.transform).transform;
        // A 90 degree turn about z maps local (-1.2, 0) to (0, -1.2), so the spawner below sits
        // 1.2 under the cannon's pivot, at world (0, 12.6).
        cannon.rotator.localRotation = Quaternion.Euler(0f, 0f, 90f);
        cannon.spawner = Go("Spawner", cannon.rotator, -1.2f).transform;
        cannon.shootParticle = GamePrefabs.Fx("ShootParticle");
        Wire(cannon, "superAimFlare sensitivityCurve initialDragCurve screenSizeMultiplierCurve endAnimCurve shotallAcceleration");
        // Wire gave this curve a flat 1; it must be replaced after that call, here with a flat 40.
        cannon.sensitivityCurve = new AnimationCurve(new Keyframe(0f, 40f), new Keyframe(1f, 40f));

        TrajectoryDrawer drawer = Add<TrajectoryDrawer>("TrajectoryDrawer", cannon.transform);
        cannon.drawer = drawer;
        drawer.cannon = cannon;
        drawer.origin = cannon.spawner;
        drawer.ballRadius = 0.2f;
        Wire(drawer, "hitIndicator superAimParticles defaultMaterial superAimMaterial");
        // The only drawer config is for the normal ball and uses the hit indicator the Wire call
        // above created, so it must follow it.
        drawer.drawerConfigs = new[] { new DrawerConfig { ballType = BallType.NORMAL, indicator = drawer.hitIndicator } };

        BallPool pool = Add<BallPool>("BallPool", null, 10f, CannonY - 0.7f);
        cannon.pool = pool;
        pool.spawnPoint = pool.transform;
        // Just over a ball's diameter of 0.4, as the pool's ball has radius 0.2.
        pool.spawnMargin = 0.41f;
        pool.ball = GamePrefabs.Ball();
        pool.ballsHideTarget = Go("BallsHideTarget", cannon.transform).transform;
        Wire(pool, "remainingBallsText ballsLeftScaleCurve");
        SplineBase track = Add<SplineBase>("BallsSpline", pool.transform);
        // A straight track from the pool's origin to local x 5; its length and points are
        // refreshed once the curve is in.
        track.bezierCurves.Add(new BezierCurve(track, Vector2.zero, new Vector2(1f, 0f), new Vector2(3f, 0f), new Vector2(5f, 0f)));
        track.RefreshSplineLength();
        track.RefreshPoints();
        pool.spline = track;
        return cannon;
    }

    // Elsa and the companions stand beside the board; a companion is made from its prefab by its dummy.
    static void BuildCharacters(GameController gc)
    {
        // Characters stand at the holes' height, y 5; Elsa at local x 11 ends up at world (11, 5),
        // the companions' dummies at (-11, 5).
        gc.charactersParent.position = new Vector3(0f, Bottom, 0f);
        GameObject elsa = Go("Elsa", gc.charactersParent, 11f);
        elsa.AddComponent<Animator>();
        gc.elsaController = elsa.AddComponent<ElsaAnimationController>();
        Wire(gc.elsaController, "powerUpActivationParticles magicParent magicDestination");
        gc.elsaController.congratsStates = 3;
        List<CompanionDummy> dummies = new List<CompanionDummy>();
        foreach (Character c in new[] { Character.ANNA, Character.KRISTOFF, Character.OLAF, Character.SVEN, Character.MARSHMALLOW })
        {
            CompanionDummy d = Add<CompanionDummy>(c + "Dummy", gc.charactersParent, -11f, 0f);
            d.character = c;
            // This path matches what GamePrefabs.Register adds for every Character value.
            d.prefab = "OnDemand/Game/Characters/" + c;
            dummies.Add(d);
        }
        gc.companions = dummies.ToArray();
    }

    static void BuildUI(GameController gc, Camera cam)
    {
        GameObject ui = Go("UI");
        Canvas canvas = Add<Canvas>("GameCanvas", ui.transform);
        // Drawn through the main camera.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = cam;
        GameUIController ctrl = canvas.gameObject.AddComponent<GameUIController>();
        gc.uIController = ctrl;
        ctrl.gameCanvas = canvas;
        ctrl.mainCamera = cam;
        Wire(ctrl, "extraBallSignAnimator bonusScore settingsButton recordingIndicator");
        ctrl.settingsButton.onClick.AddListener(ctrl.PauseButtonClicked);
        ctrl.recordingIndicator.SetActive(false);
        UndoScreen undo = Add<UndoScreen>("UndoScreen", canvas.transform);
        ctrl.undoScreen = undo;
        undo.gameObject.AddComponent<Animator>();
        Wire(undo, "price undoButtonWithNumber undoButtonForFree undoUIContainer skipButton tutorialLine tutorialText tutorialHand");
        // Only the skip and free undo buttons get a Button here; the one with a number keeps just
        // its object.
        undo.skipButton.AddComponent<Button>().onClick.AddListener(undo.Skip);
        undo.undoButtonForFree.AddComponent<Button>().onClick.AddListener(undo.Buy);
        // The undo screen starts hidden.
        undo.gameObject.SetActive(false);
        Add<Canvas>("LevelPopoverCanvas", ui.transform);
        Add<Canvas>("Popovers", ui.transform);
        // A tagged FakeCoins object whose only child, Coins, starts hidden.
        Go("Coins", Go("FakeCoins", ui.transform, 0f, 0f, "FakeCoins").transform).SetActive(false);
    }

    static ScoreContainer BuildScore(Transform canvas)
    {
        ScoreContainer sc = Add<ScoreContainer>("ScoreContainer", canvas);
        Wire(sc, "scoreText scoreFrost multiplierText scoreBar scoreBarTransform firstStar secondStar thirdStar firstStarEnabled secondStarEnabled thirdStarEnabled multiplierScale multiplierGlow multiplierGlowSustained");
        // The glow sits under the multiplier text; the three lit stars start hidden.
        Go("Glow", sc.multiplierText.transform);
        sc.scoreFrost.AddComponent<Image>();
        sc.firstStarEnabled.SetActive(false);
        sc.secondStarEnabled.SetActive(false);
        sc.thirdStarEnabled.SetActive(false);
        return sc;
    }

    // The goal counter: single, double and paint layouts, as in the HUD and the result screen.
    public static GoalContainer BuildGoals(Transform parent)
    {
        // Used both for the HUD here and for the result screen in GamePrefabs.LevelPopover.
        GoalContainer g = Add<GoalContainer>("GoalContainer", parent);
        Wire(g, "singleContainer doubleContainer paintContainer paintLayout paintApectRatio");
        // The containers must be wired first, since their transforms are the parents of the single
        // and double pieces.
        Wire(g, "singleYellow singleTorch singleHeart singleHoles singleSnow singleTrolls singleLamps singleScore singleSnowgies singleText", g.singleContainer.transform);
        Wire(g, "doubleFirstText doubleSecondText", g.doubleContainer.transform);
        for (int i = 1; i <= 4; i++)
        {
            // Single name, so the cast gets the colour container; for i = 1 its text and tick,
            // "color1Text" and "color1Tick", go under it.
            GameObject c = (GameObject)Wire(g, "color" + i + "Container", g.paintContainer.transform);
            Wire(g, "color" + i + "Text color" + i + "Tick", c.transform);
        }
        return g;
    }
}
