/*
 * Tests the booster balls, booster tiles and special shots in real scenes. BoosterRun boots an
 * install, taps a level on the map, waits for the game and returns its ready controller. Its
 * helpers then load booster balls, aim and shoot, place booster tiles or walls on the board, and
 * follow the balls in play. Each test in BoosterTests enters a level, sets up one booster or shot,
 * advances the engine and checks the balls, tiles, score or cannon. Tests that listen on Messenger
 * events remove their listeners once the shot has played out.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BoosterRun;
using Object = UnityEngine.Object;

// A level played from the start's scenes, and the ways the booster jobs reach it.
public static class BoosterRun
{
    // A level of the main branch, played from the map until the cannon holds its balls.
    public static GameController Enter(int number)
    {
        return Enter(MapRun.Install(MapRun.Won(number)), number);
    }

    // The same from the install in dir.
    public static GameController Enter(string dir, int number)
    {
        MapRun.Boot(dir);
        MapRun.PlayCover();
        MapRun.Tap(number).PlayButtonClicked(false);
        // The game scene gets a bound of 600 host steps to create its controller, and the test
        // fails if it does not.
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        return Run.Ready();
    }

    public static Transform Board()
    {
        // Every placed tile and wall is parented to this transform, so the positions the helpers
        // give are in board coordinates.
        return GameObject.FindWithTag("Level").transform;
    }

    // The first ball in the cannon becomes a booster ball of that type.
    public static void Load(BallType type)
    {
        TileToBooster ttb = GameController.instance.specialShotsManager.tileToBooster;
        // The header calls this the first ball, but which ball is replaced is up to
        // FindBoosterCandidate. The 30 frames then run before the caller aims.
        ttb.ReplaceBall(ttb.FindBoosterCandidate(), type);
        Engine.RunFrames(30);
    }

    public static void ShootAt(Component target, int frames = 120)
    {
        // Aims at the centre of the target's Collider2D bounds, so the target must have a 2D
        // collider. A false result from Aim fails the test.
        Assert.True(Player.Aim(target.GetComponent<Collider2D>().bounds.center));
        Player.Shoot();
        // Tests that pass 1 run their own frames afterwards, as Watch does, so they see the balls
        // from the start of the shot.
        Engine.RunFrames(frames);
    }

    // A booster tile of the board, put in the level where it lacks one.
    public static T Circle<T>(GameObject prefab, float x, float y) where T : BoosterObject
    {
        GameObject go = Object.Instantiate(prefab, Board());
        // The instance is placed in board coordinates at scale one, whatever the prefab held. One
        // frame then runs so its start-up code has run before it is returned.
        go.transform.localPosition = new Vector3(x, y, 0f);
        go.transform.localScale = Vector3.one;
        Engine.RunFrame();
        return go.GetComponent<T>();
    }

    public static TileToBooster Ttb
    {
        // Read through GameController.instance each time, so it follows the controller of the
        // level entered last.
        get { return GameController.instance.specialShotsManager.tileToBooster; }
    }

    public static List<Ball> InPlay()
    {
        // Only balls whose onScene flag is set count as in play.
        return new List<Ball>(Object.FindObjectsOfType<Ball>()).FindAll(b => b.onScene);
    }

    // Two walls of the board's kind close under the cannon, for a ball to bounce from one to the other.
    public static void Channel()
    {
        foreach (float x in new[] { -0.8f, 0.8f })
        {
            // The sign of x picks both the side and the name: -0.8 gives InnerLeft with the
            // leftWall limit, and 0.8 gives InnerRight with rightWall.
            BoxCollider2D wall = GameScene.Box(x < 0f ? "InnerLeft" : "InnerRight", Board(), x, 11f, 0.2f, 2.6f, "CollisionableObject");
            // The bouncy material, sprite renderer, limit kind and hit effect make each wall pass
            // for a real side wall. A ball bouncing between them is then counted as a wall-to-wall
            // shot, as WallToWall expects.
            wall.sharedMaterial = GameScene.Bouncy;
            wall.gameObject.AddComponent<SpriteRenderer>();
            LevelLimitObject limit = wall.gameObject.AddComponent<LevelLimitObject>();
            limit.limit = x < 0f ? LevelLimitObject.Limit.leftWall : LevelLimitObject.Limit.rightWall;
            limit.hitParticles = GamePrefabs.Fx("WallHit");
        }
        // One frame runs so the walls' components have started before any shot.
        Engine.RunFrame();
    }

    // Runs the frames and gathers the balls in play on each.
    public static List<Ball> Watch(int frames)
    {
        List<Ball> seen = new List<Ball>();
        for (int i = 0; i < frames; i++)
        {
            Engine.RunFrame();
            // Each ball is added once, on the first frame it is seen, so Count is the number of
            // distinct balls that were in play at any frame. A ball destroyed later still stays in
            // the list, which is why one test drops entries equal to null.
            seen.AddRange(InPlay().FindAll(b => !seen.Contains(b)));
        }
        return seen;
    }
}

public class BoosterTests
{
    [Fact]
    public void AFireballMeltsTheIceTileItHits()
    {
        Enter(1);
        // An ice tile at (0, 11.5), straight above the cannon's line of fire.
        MortalObject tile = LevelScenes.Tile<MortalObject>(Board(), 0f, 11.5f);
        // As the level's load does for each of its tiles.
        tile.InitializeRenderers();
        // A bare AddComponent leaves the melt sprite and effect prefabs unset, so the ice gets
        // them here by hand.
        SpriteMeltable ice = tile.gameObject.AddComponent<SpriteMeltable>();
        ice.meltSprite = new Sprite();
        ice.meltParticles = GamePrefabs.Fx("Melt");
        ice.spreadingFireParticles = GamePrefabs.Fx("Spread", typeof(FlameDrop));
        Load(BallType.FIRE);
        ShootAt(tile, 60);
        Assert.True(ice.isBurning);
        Assert.False(tile.gameObject.activeSelf);
        // No exception may be recorded by the engine while the shot plays out.
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AFireballBurnsAwayTheTorchItPutsOut()
    {
        // The ball turns into a fireball on a fire tile above the torch, then falls onto the torch.
        Enter(2);
        // The torch at x 0 is the one under the fire tile that is placed at (0, 11.2) on the next
        // line.
        Torch torch = new List<Torch>(Object.FindObjectsOfType<Torch>()).Find(t => t.transform.position.x == 0f);
        ShootAt(Circle<BallModifierObject>(Ttb.fireBoosterCircle, 0f, 11.2f), 150);
        Assert.False(torch.IsAlive);
        Assert.False(torch.gameObject.activeSelf);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AGrowingBallGrowsAsItBouncesOffNewTiles()
    {
        Enter(1);
        Load(BallType.GROWING);
        ShootAt(Object.FindObjectsOfType<MortalObject>()[0], 1);
        float grown = 0f;
        // Keeps the largest _currentFactor any growing ball reaches over 150 frames, since the
        // ball may leave play before the loop ends. The test needs that peak to pass 1.2.
        for (int i = 0; i < 150; i++)
        {
            Engine.RunFrame();
            InPlay().FindAll(b => b is GrowingBall).ForEach(b => grown = Mathf.Max(grown, ((GrowingBall)b)._currentFactor));
        }
        Assert.True(grown > 1.2f);
    }

    [Fact]
    public void ABallModifierTileTurnsTheBallIntoItsKind()
    {
        Enter(1);
        BallModifierObject growing = Circle<BallModifierObject>(Ttb.growingBoosterCircle, 0f, 11.5f);
        ShootAt(growing, 1);
        Assert.Contains(Watch(30), b => b is GrowingBall && b.type == BallType.GROWING);
        // The modifier tile is used up by the one ball that touched it.
        Assert.False(growing.IsAlive);
    }

    [Fact]
    public void AGrowingBallThroughAFireTileBecomesAGrowingFireball()
    {
        Enter(1);
        Load(BallType.GROWING);
        ShootAt(Circle<BallModifierObject>(Ttb.fireBoosterCircle, 0f, 11.5f), 1);
        // The tile's fire meets a ball that is already growing, and the result is GROWING_FIRE
        // rather than the tile's own kind.
        Assert.Contains(Watch(30), b => b is GrowingFireball && b.type == BallType.GROWING_FIRE);
    }

    [Fact]
    public void ADoubleBallTileSplitsTheBall()
    {
        GameController gc = Enter(1);
        ShootAt(Circle<BallDoublerObject>(Ttb.doubleBoosterCircle, 0f, 11.5f), 1);
        // Both the distinct balls seen and the controller's live count must be two: the original
        // ball and its copy.
        Assert.Equal(2, Watch(30).Count);
        Assert.Equal(2, gc.numBallsAlive);
    }

    [Fact]
    public void ADoubleBoosterBallMakesOneCopyOnItsFirstHit()
    {
        GameController gc = Enter(1);
        Load(BallType.DOUBLE_BALL);
        ShootAt(gc.goals[2].transform, 1);
        // The booster ball gives way to a plain one as it splits; the two in play are all there is.
        Assert.Equal(2, Watch(60).FindAll(b => b != null).Count);
        Assert.Equal(2, gc.numBallsAlive);
    }

    [Fact]
    public void AScoreMultiplierTileDoublesTheScoreOfLaterHits()
    {
        GameController gc = Enter(1);
        List<int> gains = new List<int>();
        int before = 0;
        // Each ObjectHit records the score gained since the previous hit. Because before starts at
        // 0, gains[0] is the whole score at the first hit.
        Callback<CollisionableObject, Ball> hit = (o, b) => { gains.Add(gc.scoreManager.Score - before); before = gc.scoreManager.Score; };
        Messenger.AddListener("ObjectHit", hit);
        ShootAt(Circle<ScoreMultiplierObject>(Ttb.scoreBoosterCircle, 0f, 11.5f), 90);
        Messenger.RemoveListener("ObjectHit", hit);
        Assert.Equal(2, gc.scoreMultiplier);
        Assert.Equal(200, gains[0]);
    }

    [Fact]
    public void AShockWaveTileBreaksTheTilesAroundIt()
    {
        Enter(1);
        // Picks the tiles on the shock wave's row, y 10.5, that lie left of x -2. The tile is
        // placed at x -4.5 among them, and exactly two must be found for the check to mean
        // anything.
        List<MortalObject> near = new List<MortalObject>(Object.FindObjectsOfType<MortalObject>()).FindAll(m => m.transform.position.y == 10.5f && m.transform.position.x < -2f);
        ShootAt(Circle<ShockWaveObject>(Ttb.shockwaveBoosterCircle, -4.5f, 10.5f), 60);
        Assert.Equal(2, near.Count);
        Assert.All(near, m => Assert.False(m.IsAlive));
    }

    [Fact]
    public void ASurpriseBoxSwallowsABallAndGivesABoosterBallAfterTwoHoles()
    {
        GameController gc = Enter(1);
        SurpriseBox box = LevelScenes.Tile<SurpriseBox>(Board(), 0f, 8.6f, false, 1.2f, 0f);
        box.gameObject.tag = "Untagged";
        // A trigger collider lets balls enter the box rather than bounce off it.
        box.GetComponent<Collider2D>().isTrigger = true;
        // The box is built from code, so its animator, state sprite and lid are filled in here.
        // The lid starts hidden so that its showing can be checked.
        box.animator = box.gameObject.AddComponent<Animator>();
        box.stateSprite = box.GetComponent<SpriteRenderer>();
        box.lid = GameScene.Go("Lid", box.transform);
        box.lid.SetActive(false);
        // Maps each booster kind to the name of its trail prefab. The same names are looked up
        // later as live "(Clone)" objects.
        Dictionary<BallType, string> trails = new Dictionary<BallType, string> { { BallType.DOUBLE_BALL, "DoubleTrail" }, { BallType.FIRE, "FireTrail" }, { BallType.GROWING, "GrowingTrail" }, { BallType.SCORE_MULTIPLIER, "ScoreTrail" } };
        box.doubleBallTrail = GamePrefabs.Fx(trails[BallType.DOUBLE_BALL]);
        box.fireBallTrail = GamePrefabs.Fx(trails[BallType.FIRE]);
        box.growingBallTrail = GamePrefabs.Fx(trails[BallType.GROWING]);
        box.scoreBallTrail = GamePrefabs.Fx(trails[BallType.SCORE_MULTIPLIER]);
        Engine.RunFrame();
        // The first shot breaks the tile at (0, 10.5), and within 150 frames the ball is in the
        // box: the box is no longer empty and its lid shows.
        ShootAt(new List<MortalObject>(Object.FindObjectsOfType<MortalObject>()).Find(m => m.transform.position == new Vector3(0f, 10.5f, 0f)), 150);
        Assert.False(box.empty);
        Assert.True(box.lid.activeSelf);
        int holes = 0;
        List<string> flying = new List<string>();
        Callback<Hole, Ball> inHole = (h, b) =>
        {
            holes++;
            // On each ball in a hole, this records which trail clones exist in the scene. That
            // shows which booster the box is sending out at that moment.
            flying.AddRange(new List<string>(trails.Values).FindAll(t => GameObject.Find(t + "(Clone)") != null));
        };
        Messenger.AddListener("BallInTheHole", inHole);
        for (int i = 0; i < 2; i++)
        {
            Player.TurnTo(5f);
            Player.Shoot();
            // Each shot waits up to 600 steps for every ball to be gone before the next shot.
            Host.RunUntil(() => gc.numBallsAlive == 0, 600);
        }
        Messenger.RemoveListener("BallInTheHole", inHole);
        // The box gets 1.5 seconds after the last hole to empty and load its ball into the cannon.
        Engine.RunSeconds(1.5f);
        Assert.Equal(2, holes);
        Assert.True(box.empty);
        Ball booster = gc.cannon.pool.GetFirstBall();
        Assert.IsType<BoosterBall>(booster);
        // A trail seen at both holes would give two entries, so this proves exactly one trail
        // appeared, at one hole only, and that it matches the booster now first in the cannon.
        Assert.Equal(new[] { trails[booster.type] }, flying);
    }

    // Shoots down the channel so the ball bounces off its left wall, then its right one; returns the score
    // changes in order and where in them the trick shot was announced.
    static List<int> WallToWall(GameController gc, out int announced)
    {
        Channel();
        List<int> gains = new List<int>();
        // at stays -1 unless WallToWall fires. When it fires, at takes the number of score changes
        // so far, so gains[at - 1] is the change just before the announcement.
        int last = gc.scoreManager.Score, at = -1;
        Callback changed = () => { gains.Add(gc.scoreManager.Score - last); last = gc.scoreManager.Score; };
        Callback<Ball, int, int> shot = (b, i, n) => at = gains.Count;
        Messenger.AddListener("ScoreChanged", changed);
        Messenger.AddListener("WallToWall", shot);
        // Aims at the left wall's x, half a unit above the walls' centre height of 11.
        Assert.True(Player.Aim(new Vector3(-0.8f, 11.5f, 0f)));
        Player.Shoot();
        Engine.RunSeconds(4f);
        Messenger.RemoveListener("ScoreChanged", changed);
        Messenger.RemoveListener("WallToWall", shot);
        announced = at;
        return gains;
    }

    [Fact]
    public void AWallToWallShotEarnsItsPointsAndAFireballInTheCannon()
    {
        // The fireball is taught on level 15, so it is unlocked once that level is passed.
        GameController gc = Enter(17);
        int announced;
        List<int> gains = WallToWall(gc, out announced);
        // announced > 0 makes sure there is a score change before the announcement. That change
        // must be the 250 trick-shot bonus.
        Assert.True(announced > 0);
        Assert.Equal(250, gains[announced - 1]);
        Assert.Equal(1, gc.earnedBoosters);
        Ball first = gc.cannon.pool.GetFirstBall();
        Assert.IsType<BoosterBall>(first);
        Assert.Equal(BallType.FIRE, first.type);
        // The cannon is not left locked after the earned booster is loaded.
        Assert.False(gc.cannon.locked);
        Assert.Empty(Engine.exceptions);
    }

    static List<BallType> Types(GameController gc)
    {
        // The type of each ball in the cannon's pool, in pool order.
        return gc.cannon.pool.GetBalls().ConvertAll(b => b.GetComponent<Ball>().type);
    }

    // A ball in play, held still so that only the hits given to it count.
    static Ball HeldBall()
    {
        Player.TurnTo(5f);
        Player.Shoot();
        Assert.True(Host.RunUntil(() => InPlay().Count > 0, 30));
        // Once a ball is in play (within 30 steps), physics is paused so the ball stays put.
        // Callers then give hits by hand and must broadcast PausePhysics false to resume.
        Messenger.Broadcast("PausePhysics", true);
        return InPlay()[0];
    }

    [Fact]
    public void OnceTheirLevelsArePassedTheCeilingShotPaysADoubleBallAndTheScoreShotAScoreBall()
    {
        // The double ball is taught on level 13 and the score ball on 14.
        GameController gc = Enter(17);
        Ball ball = HeldBall();
        CollisionableObject ceiling = GameObject.Find("Ceiling").GetComponent<CollisionableObject>();
        ceiling.Hit(ball, Vector2.zero, Vector2.zero);
        ceiling.Hit(ball, Vector2.zero, Vector2.zero);
        for (int i = 0; i < 20; i++)
        {
            // Twenty fresh unbreakable tiles at y 14, from x -7 to 6.3 in steps of 0.7, each hit
            // once. Together with the two ceiling hits that makes 22 hits, past the 20 that the
            // next test shows is enough for ScoreMultiplier.
            GameScene.Go("Tile" + i, Board(), -7f + i * 0.7f, 14f, "CollisionableObject").AddComponent<UnbreakableObject>().Hit(ball, Vector2.zero, Vector2.zero);
        }
        Messenger.Broadcast("PausePhysics", false);
        // Both are loaded into the cannon, one after the other.
        Assert.True(Host.RunUntil(() => Types(gc).Contains(BallType.DOUBLE_BALL) && Types(gc).Contains(BallType.SCORE_MULTIPLIER), 900));
        Assert.Equal(2, gc.earnedBoosters);
        Assert.False(gc.cannon.locked);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ATrickShotEarnsNoBoosterWhileTheBoosterIsLocked()
    {
        GameController gc = Enter(1);
        int announced;
        List<int> gains = WallToWall(gc, out announced);
        // Level 1 comes before the levels that unlock boosters. The shot is still announced, but
        // the change before it is not the 250 bonus, and no booster, message or non-normal first
        // ball follows. announced == 0 covers an announcement with no earlier change.
        Assert.True(announced >= 0);
        Assert.True(announced == 0 || gains[announced - 1] != 250);
        Assert.Equal(0, gc.earnedBoosters);
        Assert.Null(Object.FindObjectOfType<SpecialShotMessage>());
        Assert.Equal(BallType.NORMAL, gc.cannon.pool.GetFirstBall().type);
    }

    [Fact]
    public void SpecialShotsRecogniseTheCeilingTheRimsTheGoalsTheHitsAndTheLongShot()
    {
        GameController gc = Enter(1);
        List<string> shots = new List<string>();
        // Each listener appends its shot's name, so shots holds the announcements in the order
        // they fired.
        Callback<Ball, int, int> ceiling3 = (b, i, n) => shots.Add("CrackTheCeiling"), rim3 = (b, i, n) => shots.Add("RimshotMaster"), hits = (b, i, n) => shots.Add("ScoreMultiplier");
        Callback colors = () => shots.Add("ColorDash"), gap = () => shots.Add("LongShot");
        Messenger.AddListener("CrackTheCeiling", ceiling3);
        Messenger.AddListener("RimshotMaster", rim3);
        Messenger.AddListener("ScoreMultiplier", hits);
        Messenger.AddListener("ColorDash", colors);
        Messenger.AddListener("LongShot", gap);
        Ball ball = HeldBall();
        CollisionableObject ceiling = GameObject.Find("Ceiling").GetComponent<CollisionableObject>();
        ceiling.Hit(ball, Vector2.zero, Vector2.zero);
        // The check runs after each hit, which ties the announcement to the second ceiling hit.
        Assert.Empty(shots);
        ceiling.Hit(ball, Vector2.zero, Vector2.zero);
        Assert.Equal(new[] { "CrackTheCeiling" }, shots);

        HoleLimitObject rim = GameScene.Go("HoleLimit", Board(), 0f, 5f).AddComponent<HoleLimitObject>();
        // A rim built by hand needs both shine objects set. The frame that follows lets it start
        // before it is hit.
        rim.shine = GameScene.Add<SpriteRenderer>("Shine", rim.transform).gameObject;
        rim.inverseShine = GameScene.Add<SpriteRenderer>("InverseShine", rim.transform).gameObject;
        Engine.RunFrame();
        for (int i = 0; i < 3; i++)
        {
            rim.Hit(ball, Vector2.zero, Vector2.zero);
        }
        Assert.Equal("RimshotMaster", shots[shots.Count - 1]);

        // Ten goals in turn; the same goal twice in a row counts once.
        for (int i = 0; i < 10; i++)
        {
            // Goals are one unit apart at y 14, from x -7 to 2, and each is a new object. Every
            // loop therefore adds one distinct goal but two hits.
            UnbreakableObject goal = GameScene.Go("Goal" + i, Board(), -7f + i, 14f, "CollisionableObject").AddComponent<UnbreakableObject>();
            goal.isGoal = true;
            goal.Hit(ball, Vector2.zero, Vector2.zero);
            goal.Hit(ball, Vector2.zero, Vector2.zero);
            Assert.Equal(i == 9, shots.Contains("ColorDash"));
            // Twenty hits in all, five of them before the goals.
            Assert.Equal(5 + 2 * (i + 1) >= 20, shots.Contains("ScoreMultiplier"));
        }

        Assert.DoesNotContain("LongShot", shots);
        // After 2.1 seconds with no hit, the next ceiling hit is announced as a long shot, so the
        // gap between hits is what counts.
        Engine.RunSeconds(2.1f);
        ceiling.Hit(ball, Vector2.zero, Vector2.zero);
        Assert.Contains("LongShot", shots);
        Messenger.RemoveListener("CrackTheCeiling", ceiling3);
        Messenger.RemoveListener("RimshotMaster", rim3);
        Messenger.RemoveListener("ScoreMultiplier", hits);
        Messenger.RemoveListener("ColorDash", colors);
        Messenger.RemoveListener("LongShot", gap);
    }

    [Fact]
    public void ABallKeptInPlayLongEnoughIsABouncyBallWhichEarnsAGrowingBallOnceTheLevelTeachingItIsPassed()
    {
        // The shipped levels teach the growing ball on the twelfth, here played again.
        GameController gc = Enter(12);
        // The board of the start is small: a ball is in play for a second or two, so the time is cut to match.
        gc.specialShotsManager.timeColossalBall = 1f;
        int bouncy = 0;
        Callback<Ball, int, int> shot = (b, i, n) => bouncy++;
        Messenger.AddListener("BouncyBall", shot);
        // The ball is shot at the tile at (0, 10.5). With the time cut to one second, it stays in
        // play long enough to be announced once before the listener is removed.
        ShootAt(new List<MortalObject>(Object.FindObjectsOfType<MortalObject>()).Find(m => m.transform.position == new Vector3(0f, 10.5f, 0f)), 60);
        Messenger.RemoveListener("BouncyBall", shot);
        Assert.Equal(1, bouncy);
        Assert.True(Host.RunUntil(() => gc.numBallsAlive == 0, 900));
        // After every ball is gone, two more seconds pass before the earned booster is checked as
        // the cannon's first ball.
        Engine.RunSeconds(2f);
        Assert.Equal(1, gc.earnedBoosters);
        Assert.Equal(BallType.GROWING, gc.cannon.pool.GetFirstBall().type);
    }
}

