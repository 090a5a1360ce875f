/*
 * Tests for the in-level power-ups and the final-bounce effect, run against a live Unity scene
 * through the statically imported BoosterRun helpers. Each test enters a level, presses a power-up
 * button or sends gesture and mouse messages, advances the engine by frames or seconds, then
 * asserts on tiles, cannon balls, score and the power-up stock. The helpers look up scene objects
 * by type on every call, so each finds what the current frame holds. The assertions take the stock
 * of the spent power-ups to start at three, so one use leaves two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BoosterRun;

public class PowerUpTests
{
    /// <summary>
    /// Looked up on every access rather than cached, so each test reaches the manager of the scene
    /// it loaded.
    /// </summary>
    static PowerUpsButtonsManager Buttons
    {
        get { return Object.FindObjectOfType<PowerUpsButtonsManager>(); }
    }

    static int Count(PowerUpType type)
    {
        // Reads the stock from the PowerUpsManager singleton, so counts carry across whatever the
        // level changes.
        return PowerUpsManager.Instance.GetPowerUps(type);
    }

    // A FingerGestures message to the gestures handler, and a frame.
    static void Gesture(string message, object gesture)
    {
        // SendMessage reaches every component on the handler's GameObject that has a method of
        // that name, and the frame after it lets their updates react.
        Object.FindObjectOfType<GesturesHandler>().gameObject.SendMessage(message, gesture);
        Engine.RunFrame();
    }

    // A step of a drag at a point of the board.
    static void Drag(GestureRecognitionState state, Vector3 world)
    {
        // Gestures carry screen coordinates, so the board point goes through the main camera
        // first; the delta is a fixed 5 on x whatever the step.
        Gesture("OnDrag", new DragGesture { State = state, Position = Camera.main.WorldToScreenPoint(world), DeltaMove = new Vector2(5f, 0f) });
    }

    static List<MortalObject> Tiles(System.Predicate<MortalObject> where)
    {
        // FindObjectsOfType returns only active objects, so tiles already disabled are left out of
        // the list.
        return new List<MortalObject>(Object.FindObjectsOfType<MortalObject>()).FindAll(where);
    }

    [Fact]
    public void SunBlastDraggedOverTilesAndTappedBreaksThemUsesOneAndHandsTheCannonBack()
    {
        // Installs a save with sixteen levels won so that level 17 can be entered.
        GameController gc = Enter(MapRun.Install(MapRun.Won(16)), 17);
        // Exact float comparison works because grid positions such as 10.5 are exactly
        // representable; the test later expects exactly two such tiles.
        List<MortalObject> near = Tiles(m => m.transform.position.y == 10.5f && m.transform.position.x < -2f);
        List<MortalObject> far = Tiles(m => m.transform.position.x > 2f);
        Host.Click(Buttons.sunBlastButton.button);
        // Gives the sun time to appear before it is looked up.
        Engine.RunSeconds(1.5f);
        DraggableBomb bomb = Object.FindObjectOfType<DraggableBomb>();
        Vector3 target = new Vector3(-4.5f, 10.5f, 0f);
        Drag(GestureRecognitionState.Started, bomb.transform.position);
        Drag(GestureRecognitionState.InProgress, target);
        Drag(GestureRecognitionState.Ended, target);
        Gesture("OnFingerUp", new FingerUpEvent());
        // The sun must end exactly on the last drag point, with no offset from where the finger
        // grabbed it.
        Assert.Equal(target, bomb.transform.position);
        // The tap on the sun: the press and release that Unity sends to the collider under the pointer.
        bomb.SendMessage("OnMouseDown");
        Engine.RunFrame();
        bomb.SendMessage("OnMouseUpAsButton");
        Engine.RunSeconds(1f);
        // Unity overloads == so a destroyed object compares equal to null, which is how the sun's
        // removal is checked.
        Assert.True(bomb == null);
        Assert.Equal(2, near.Count);
        Assert.All(near, m => Assert.False(m.IsAlive));
        Assert.All(far, m => Assert.True(m.IsAlive));
        Assert.Equal(2, Count(PowerUpType.SUN_BLAST));
        // One shot taking exactly one ball shows the cannon accepts input again after the blast.
        int balls = gc.cannon.RemainingBalls();
        Player.Shoot();
        Engine.RunFrames(5);
        Assert.Equal(balls - 1, gc.cannon.RemainingBalls());
    }

    [Fact]
    public void AfterTheSunIsDraggedAndReleasedOffItATapElsewhereStillMovesIt()
    {
        Enter(MapRun.Install(MapRun.Won(16)), 17);
        Host.Click(Buttons.sunBlastButton.button);
        Engine.RunSeconds(1.5f);
        DraggableBomb bomb = Object.FindObjectOfType<DraggableBomb>();
        // The press on the sun, then a drag whose release lands off it: Unity sends the sun OnMouseUp, not
        // OnMouseUpAsButton.
        bomb.SendMessage("OnMouseDown");
        Drag(GestureRecognitionState.Started, bomb.transform.position);
        Drag(GestureRecognitionState.InProgress, new Vector3(-4.5f, 10.5f, 0f));
        Drag(GestureRecognitionState.Ended, new Vector3(-4.5f, 10.5f, 0f));
        Gesture("OnFingerUp", new FingerUpEvent());
        bomb.SendMessage("OnMouseUp");
        Vector3 tapped = new Vector3(2f, 9f, 0f);
        // A tap elsewhere must still move the sun once the earlier release fell off it.
        Gesture("OnTap", new TapGesture { Position = Camera.main.WorldToScreenPoint(tapped) });
        Assert.True(Vector3.Distance(tapped, bomb.transform.position) < 0.01f);
    }

    [Fact]
    public void SuperAimDrawsTheWholePathOfTheNextShotAndUsesOne()
    {
        GameController gc = Enter(1);
        TrajectoryDrawer drawer = gc.cannon.drawer;
        // Point count of the ordinary aim line, the baseline the super aim must exceed more than
        // threefold.
        int plain = drawer.CurrentDrawerPoints.Count;
        Host.Click(Buttons.superAimButton.button);
        Engine.RunFrames(5);
        Assert.True(drawer.superAim);
        Assert.True(drawer.CurrentDrawerPoints.Count > 3 * plain);
        int bounces = 0;
        // Records the simulated bounce count of the ball that is actually fired, to compare with
        // the drawer's step count.
        Callback<GameObject> shot = b => bounces = b.GetComponent<Ball>().simulatedBounces;
        // Takes the drawn path before the shot, as it stood at aiming time.
        List<Vector3> path = drawer.CurrentDrawerPoints;
        Messenger.AddListener("BallShot", shot);
        Player.Shoot();
        Engine.RunFrames(10);
        Messenger.RemoveListener("BallShot", shot);
        // Up and back down to the tile it broke, the ball flies on the drawn path.
        float worst = 0f;
        for (int f = 0; f < 30; f++)
        {
            // The first ball in play is taken as the shot ball for each of the thirty frames
            // sampled.
            Vector2 at = InPlay()[0].transform.position;
            float best = float.MaxValue;
            for (int i = 1; i < path.Count; i++)
            {
                Vector2 a = path[i - 1], b = path[i], ab = b - a;
                // Projects the ball onto segment a-b: t is the clamped fraction along the segment,
                // 0 for a zero-length one. With a=(0,0), b=(2,0) and the ball at (1,1), t=0.5, the
                // nearest point is (1,0) and the distance 1.
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(at - a, ab) / ab.sqrMagnitude) : 0f;
                best = Mathf.Min(best, (a + ab * t - at).magnitude);
            }
            // worst keeps the largest per-frame distance to the nearest segment, which must stay
            // within 0.05.
            worst = Mathf.Max(worst, best);
            Engine.RunFrame();
        }
        Assert.InRange(worst, 0f, 0.05f);
        Assert.Equal(drawer.superAimSteps, bounces);
        Assert.False(drawer.superAim);
        Assert.Equal(2, Count(PowerUpType.SUPER_AIM));
    }

    [Fact]
    public void BoostersPackTurnsThePlainBallsIntoBoosterBallsAndUsesOne()
    {
        GameController gc = Enter(1);
        Host.Click(Buttons.boostersPackButton.button);
        Engine.RunSeconds(4f);
        List<BallType> types = new List<BallType>();
        foreach (GameObject b in gc.cannon.pool.GetBalls())
        {
            types.Add(b.GetComponent<Ball>().type);
        }
        // TypeSet compares the first four types as sets, so their order does not matter.
        Assert.Equal(new[] { BallType.FIRE, BallType.GROWING, BallType.SCORE_MULTIPLIER, BallType.DOUBLE_BALL }, types.GetRange(0, 4).ToArray(), new TypeSet());
        Assert.Equal(6, types.FindAll(t => t == BallType.NORMAL).Count);
        Assert.Equal(2, Count(PowerUpType.BOOSTERS_PACK));
    }

    [Fact]
    public void TheFireballPowerUpTurnsThePlainBallsIntoFireballsOnlyAndUsesOne()
    {
        GameController gc = Enter(1);
        int before = Count(PowerUpType.FIREBALL);
        Host.Click(Buttons.fireballButton.button);
        Engine.RunSeconds(4f);
        List<BallType> types = gc.cannon.pool.GetBalls().ConvertAll(b => b.GetComponent<Ball>().type);
        Assert.Equal(new[] { BallType.FIRE, BallType.FIRE, BallType.FIRE, BallType.FIRE }, types.GetRange(0, 4).ToArray());
        Assert.Equal(6, types.FindAll(t => t == BallType.NORMAL).Count);
        Assert.Equal(before - 1, Count(PowerUpType.FIREBALL));
    }

    /// <summary>
    /// Equals ignores order and duplicates, so {FIRE, FIRE, GROWING} equals {GROWING, FIRE}; the
    /// constant hash sends every comparison on to Equals.
    /// </summary>
    sealed class TypeSet : IEqualityComparer<BallType[]>
    {
        public bool Equals(BallType[] a, BallType[] b) { return new HashSet<BallType>(a).SetEquals(b); }
        public int GetHashCode(BallType[] a) { return 0; }
    }

    [Fact]
    public void UndoPutsTheBoardTheBallsAndTheScoreBackAndUsesOne()
    {
        GameController gc = Enter(1);
        MortalObject goal = gc.goals[2].GetComponent<MortalObject>();
        int balls = gc.cannon.RemainingBalls(), goals = gc.gameMode.GetRemainingGoals();
        UndoPowerUpButton undo = Object.FindObjectOfType<UndoPowerUpButton>();
        // Undo must stay disabled until a shot has been made.
        Assert.False(undo.button.interactable);
        // Lowest waiting ball before the shot, used to check the tray is refilled to the same
        // height after the undo.
        float lowest = gc.cannon.pool.GetBalls().ConvertAll(b => b.transform.position.y).Min();
        ShootAt(goal, 1);
        // Waits up to 900 frames for every ball to die, then 30 more so scoring and goal counts
        // settle.
        Host.RunUntil(() => gc.numBallsAlive == 0, 900);
        Engine.RunFrames(30);
        Assert.False(goal.IsAlive);
        Assert.NotEqual(0, gc.scoreManager.Score);
        Assert.True(gc.gameMode.GetRemainingGoals() < goals);
        Assert.Equal(balls - 1, gc.cannon.RemainingBalls());
        Assert.True(undo.button.interactable);
        Host.Click(undo.button);
        Engine.RunSeconds(4f);
        Assert.True(goal.IsAlive && goal.gameObject.activeSelf);
        Assert.Equal(0, gc.scoreManager.Score);
        Assert.Equal(goals, gc.gameMode.GetRemainingGoals());
        Assert.Equal(balls, gc.cannon.RemainingBalls());
        // The stock falls to two while every rewound value matches its pre-shot reading.
        Assert.Equal(2, Count(PowerUpType.UNDO));
        // At HIGH quality the waiting balls are bodies: after the undo they stay in the tray, where a boosters
        // pack still reaches four of them.
        Assert.Equal(QualityLevel.HIGH, AppConfig.Instance.Quality);
        Engine.RunSeconds(2f);
        // The comparison holds to one decimal place.
        Assert.Equal(lowest, gc.cannon.pool.GetBalls().ConvertAll(b => b.transform.position.y).Min(), 1);
        Host.Click(Buttons.boostersPackButton.button);
        Engine.RunSeconds(4f);
        Assert.Equal(4, gc.cannon.pool.GetBalls().FindAll(b => b.GetComponent<Ball>().type != BallType.NORMAL).Count);
        // Any exception the engine logged during the undo and the boosters pack fails the test.
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheFreeUndoOfferedOutOfBallsRewindsTheLastShotWhateverTheCoins()
    {
        GameController gc = Enter(1);
        // Coins are set to a known amount so the undo can be shown to charge nothing.
        SaveManager.Instance.User.Coins = 12;
        ShootAt(gc.goals[2].GetComponent<MortalObject>(), 1);
        Assert.True(Host.RunUntil(() => gc.numBallsAlive == 0, 900));
        // The last ball, away from the goal left: out of balls where one more shot could win, the undo is
        // offered free.
        gc.cannon.pool.RemoveBalls(gc.cannon.RemainingBalls() - 1);
        int score = gc.scoreManager.Score;
        // Aims at the tile at exactly (3, 7.5), away from the remaining goal, so the last shot
        // cannot win.
        ShootAt(Tiles(m => m.transform.position == new Vector3(3f, 7.5f, 0f))[0], 1);
        UndoScreen undo = null;
        // The assignment inside the lambda keeps the screen found on the frame it appeared.
        Assert.True(Host.RunUntil(() => (undo = Object.FindObjectOfType<UndoScreen>()) != null, 1500));
        Assert.NotEqual(score, gc.scoreManager.Score);
        Assert.True(undo.undoButtonForFree.activeSelf);
        Host.Click(undo.undoButtonForFree.GetComponent<Button>());
        Engine.RunSeconds(4f);
        Assert.Equal(1, gc.cannon.RemainingBalls());
        Assert.Equal(score, gc.scoreManager.Score);
        Assert.Equal(12, SaveManager.Instance.User.Coins);
    }

    [Fact]
    public void APowerUpButtonWithNoneLeftIsNotAvailable()
    {
        GameController gc = Enter(1);
        // Taking three from the stock of three leaves none.
        PowerUpsManager.Instance.AddPowerUp(PowerUpType.SUPER_AIM, -3);
        PowerUpButton button = Buttons.superAimButton;
        Assert.False(button.IsAvailable);
        Assert.False(button.button.interactable);
        // OnClick is called directly, getting past the non-interactable Button, so the button
        // itself must refuse to activate.
        button.OnClick();
        Assert.False(button.active);
        Assert.False(gc.cannon.drawer.superAim);
    }

    [Fact]
    public void OnlyOnePowerUpIsActiveAtATime()
    {
        GameController gc = Enter(1);
        Host.Click(Buttons.sunBlastButton.button);
        // A second power-up pressed while the sun blast is active must be ignored.
        Host.Click(Buttons.superAimButton.button);
        Assert.True(Buttons.sunBlastButton.active);
        Assert.False(Buttons.superAimButton.active);
        Assert.False(gc.cannon.drawer.superAim);
    }

    [Fact]
    public void SunBlastCancelledBeforeTheTapSpendsNothing()
    {
        GameController gc = Enter(1);
        Host.Click(Buttons.sunBlastButton.button);
        Engine.RunSeconds(1.5f);
        DraggableBomb bomb = Object.FindObjectOfType<DraggableBomb>();
        // Pressing the same button again cancels the sun blast before any tap.
        Host.Click(Buttons.sunBlastButton.button);
        Engine.RunFrames(2);
        Assert.True(bomb == null);
        Assert.False(Buttons.sunBlastButton.active);
        // The stock is still three because nothing was spent.
        Assert.Equal(3, Count(PowerUpType.SUN_BLAST));
        Assert.All(Tiles(m => true), m => Assert.True(m.IsAlive));
    }

    [Fact]
    public void PreLevelPowerUpsChosenOnTheMapReachTheCannonAndAreTakenFromTheCounts()
    {
        // The shipped levels teach the snowgies on the seventh and the growing ball on the twelfth; the fire and
        // double balls are taught later.
        MapRun.Boot(MapRun.Install(MapRun.Won(12)));
        MapRun.PlayCover();
        LevelPopoverMap popover = MapRun.Tap(12);
        PowerUpType[] chosen = { PowerUpType.SNOWGIES, PowerUpType.GROWING_BALL_PRE_LEVEL };
        foreach (PreLevelPowerUpElement e in popover.preLevelPowerUps.GetComponentsInChildren<PreLevelPowerUpElement>())
        {
            // The locked mark shows exactly on the elements not chosen; every element is then
            // clicked, and only the unlocked ones end up selected.
            Assert.Equal(System.Array.IndexOf(chosen, e.powerUpType) < 0, e.lockedMark.activeSelf);
            Host.Click(e.GetComponent<Button>());
        }
        // Ordered equality: selections must be kept in the order the elements were clicked.
        Assert.Equal(chosen, popover.preLevelPowerUps.powerUpsSelected.ToArray());
        popover.PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        GameController gc = GameController.instance;
        Assert.True(Host.RunUntil(() => gc.gameMode != null && GameObject.FindWithTag("Level") != null, 300));
        Engine.RunFrames(15);
        Player.EndTransition();
        // Waits until the cannon has loaded its ten balls before following the guide.
        Assert.True(Host.RunUntil(() => gc.cannon.RemainingBalls() == 10, 600));
        Player.FollowGuide(true);
        Assert.True(GameController.playWithSnowgies);
        Assert.True(Host.RunUntil(() => gc.charactersParent.GetComponentInChildren<GameSnowgies>() != null, 600));
        List<GameObject> balls = gc.cannon.pool.GetBalls();
        // The growing ball from the pre-level choice must be loaded first, ahead of a normal ball.
        Assert.Equal(new[] { BallType.GROWING, BallType.NORMAL }, balls.GetRange(0, 2).ConvertAll(b => b.GetComponent<Ball>().type).ToArray());
        Player.TurnTo(10f);
        Player.Shoot();
        Engine.RunFrames(10);
        // After the shot, the snowgies count must read 2 and the growing ball count 0.
        Assert.Equal(new[] { 2, 0 }, System.Array.ConvertAll(chosen, Count));
    }

    [Fact]
    public void TheFinalBounceSlowsTimeAndZoomsOnTheBallThatWillWin()
    {
        GameController gc = Enter(2);
        List<GameObject> torches = new List<GameObject>(gc.goals);
        // Shoots the torches one at a time, always the first one that has a non-NaN aiming angle,
        // until only one is left.
        while (torches.Count > 1)
        {
            GameObject torch = torches.Find(o => !float.IsNaN(Player.AngleFor(o.GetComponent<Collider2D>())));
            torches.Remove(torch);
            ShootAt(torch.GetComponent<Collider2D>(), 1);
            Host.RunUntil(() => gc.numBallsAlive == 0, 900);
            Engine.RunFrames(30);
        }
        Assert.Equal(1, gc.gameMode.GetRemainingGoals());
        bool zoomed = false;
        Callback zoom = () => zoomed = true;
        Messenger.AddListener("FinalBounceEffectZoomIn", zoom);
        ShootAt(torches[0].GetComponent<Collider2D>(), 1);
        // Stops when the game is won or when the zoom-in has fired and time is slowed below 0.1,
        // whichever comes first, within 300 frames.
        Host.RunUntil(() => gc.GameWon || zoomed && Time.timeScale < 0.1f, 300);
        Messenger.RemoveListener("FinalBounceEffectZoomIn", zoom);
        Assert.True(zoomed);
        Assert.True(gc.finalBounceEffect.IsZoomed);
        // Time scale must match the effect's slow-motion value to three decimal places.
        Assert.Equal(gc.finalBounceEffect.slowMotionTimeScale, Time.timeScale, 3);
        Engine.RunFrames(10);
        // The cannon stays locked while the zoom is held.
        Assert.True(gc.cannon.locked);
        // After ten frames the camera must have reached the effect's target size, to two decimal
        // places.
        Assert.Equal(gc.finalBounceEffect.targetCameraSize, Camera.main.orthographicSize, 2);
    }

    [Fact]
    public void AZoomOutEndsAndHandsTheCannonBackWhenTheBallOfTheNextZoomInIsGoneBeforeIt()
    {
        GameController gc = Enter(2);
        FinalBounceEffect effect = gc.finalBounceEffect;
        CollisionableObject torch = gc.goals[0].GetComponent<CollisionableObject>();
        Player.Shoot();
        Engine.RunFrames(5);
        Ball ball = InPlay()[0];
        // As the mode does for a near miss: zoom in on the ball, out as it leaves, in again shortly after.
        effect.ZoomIn(ball, torch, 0);
        Assert.True(effect.IsZoomed);
        effect.ZoomOut(false);
        // A last goal this many fixed steps ahead starts the zoom-in some 0.02 s of game time later, while slowed.
        effect.ZoomIn(ball, torch, Mathf.CeilToInt(0.12f / gc.originalFixedDeltaTime));
        // The ball is gone, say into the box, before that zoom-in starts.
        Object.DestroyImmediate(ball.gameObject);
        // The pending zoom must still end on its own, giving normal time and an unlocked cannon
        // back.
        Assert.True(Host.RunUntil(() => !effect.IsZooming, 300));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(gc.cannon.locked);
    }
}
