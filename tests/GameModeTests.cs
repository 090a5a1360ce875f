/*
 * Plays levels of the main branch from the "GameLandscape" scene and checks each game mode's win,
 * the loss after the offer of more balls is declined, and several mode rules. Start installs a
 * save in which every level before the chosen one is won, boots to the map, selects the level and
 * loads the game scene. Ready, Shoot and Won build on Start; Shoot and the rule tests read the
 * shared GameController.instance. Won plays the whole level through Player and then checks the
 * mode type, both win flags, the goal counter and the exceptions Engine has recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A level of each mode played from "GameLandscape" with the level's scene built by the start.
public class GameModeTests
{
    // A level of the main branch (one-based) for a player who has won the levels before it: the boot to the map,
    // then the level selected and the game scene loaded.
    static GameController Start(int number)
    {
        // For number 1, Won(0) is an empty array, so the install holds no scores; for number 7,
        // levels 1 to 6 are saved as won.
        MapRun.Boot(MapRun.Install(MapRun.Won(number - 1)));
        Level.Instance.SelectedLevel = Level.Instance.GetLevel(number);
        SceneManager.LoadScene("GameLandscape");
        // The assert fails the test if the game scene has not created its controller within
        // RunUntil's limit of 600.
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        return GameController.instance;
    }

    // The same, until the board is in and the cannon can shoot.
    static GameController Ready(int number)
    {
        Start(number);
        // Start's result is discarded: Run.Ready waits until the board and cannon are usable and
        // returns the controller itself.
        return Run.Ready();
    }

    // A shot that touches the target first, played until its ball is gone.
    static void Shoot(Component target)
    {
        GameController gc = GameController.instance;
        // The aim comes from the target's Collider2D, so every target passed here, the left wall
        // included, needs one on its own object.
        Player.TurnTo(Player.AngleFor(target.GetComponent<Collider2D>()));
        Player.Shoot();
        // These frames let the shot put a ball in play before the wait starts, since the wait ends
        // as soon as numBallsAlive is zero.
        Engine.RunFrames(5);
        Assert.True(Host.RunUntil(() => gc.numBallsAlive == 0, 900));
        // One more second of game time runs, so the checks after Shoot see the state after the
        // ball has gone and not the frame it vanished in.
        Engine.RunSeconds(1f);
    }

    // The level played to its end by the player through its guide, won through its mode; the goal counter shows the goal met.
    static GameController Won<TMode>(int number, string goal) where TMode : GameMode
    {
        GameController gc = Start(number);
        // PlayLevel returns text describing the outcome; only one that starts with "won" passes.
        Assert.StartsWith("won", Player.PlayLevel());
        // A guide must have been played exactly when Run.GuideExpected says the level has one.
        Assert.Equal(Run.GuideExpected(), Player.guideSteps > 0);
        Assert.IsType<TMode>(gc.gameMode);
        // Both the controller's flag and the static GameMode.GameWon must agree on the win.
        Assert.True(gc.GameWon && GameMode.GameWon());
        // A null goal skips the counter check; the paint level passes null because it marks its
        // goal with a tick instead.
        if (goal != null)
        {
            Assert.Equal(goal, gc.goalContainer.singleText.text);
        }
        Assert.Empty(Engine.exceptions);
        return gc;
    }

    /// <summary>
    /// Copies every loaded active component of type T into a list, so tests can index, sort and
    /// FindAll over it.
    /// </summary>
    static List<T> All<T>() where T : Component
    {
        return new List<T>(Object.FindObjectsOfType<T>());
    }

    [Fact]
    public void BreakingEveryGoalTileWinsWithTheStarsOfTheScoreSavedAndShown()
    {
        GameController gc = Won<GameModeCollisions>(1, "3/3");
        Assert.Equal(3, gc.goals.Count);
        Assert.All(gc.goals, g => Assert.False(g.GetComponent<MortalObject>().IsAlive));
        Assert.Equal(0, gc.gameMode.GetRemainingGoals());

        // Level 1 of the main branch is zero-based level 0 of branch 0.
        int score = gc.scoreManager.Score, index = new Level.LevelIndex(0, 0).CodifiedIndex;
        int[] scores = Level.Instance.SelectedLevel.scores;
        // The first threshold is never read, so a won level gets at least one star: a score at or
        // above scores[2] gives 3, at or above scores[1] gives 2, else 1.
        int stars = score >= scores[2] ? 3 : score >= scores[1] ? 2 : 1;
        Assert.Equal(index, PlayerPrefs.GetInt("LastLevelWon", -1));
        LevelPopoverLandscape result = Object.FindObjectOfType<LevelPopoverLandscape>();
        Assert.True(result.winMessage.gameObject.activeSelf);
        // The label is polled until it equals the score, with a limit of 300.
        Assert.True(Host.RunUntil(() => result.mainScore.text == score.ToString(), 300));
        List<GameObject> shown = new List<GameObject> { result.star1, result.star2, result.star3 };
        // A star counts as shown when the Image on its first child is enabled.
        Assert.Equal(stars, shown.FindAll(s => s.transform.GetChild(0).GetComponent<Image>().enabled).Count);

        // The saved user is read back, so the score and the stars must have been written by the
        // win, not just kept in memory.
        FrozenUser user = ShopSave.Load();
        Assert.Equal(score, user.GetScore(index));
        Assert.Equal(stars, user.GetStars(index));
    }

    [Fact]
    public void PuttingOutEveryTorchWins()
    {
        Won<GameModeCollisions>(2, "3/3");
        Assert.All(All<Torch>(), t => Assert.False(t.IsAlive));
    }

    [Fact]
    public void LightingEveryTrollWins()
    {
        Won<GameModeCollisions>(6, "2/2");
        Assert.All(All<Troll>(), t => Assert.True(t.isIlluminated));
    }

    [Fact]
    public void LightingAllTheCrystalsButTheOneTheLevelMayLoseWins()
    {
        Won<GameModeCollisions>(5, "2/2");
        // The level is won with its counter at 2/2, and exactly two crystals report a hit.
        Assert.Equal(2, All<TrollCrystal>().FindAll(c => c.GetActualHits > 0).Count);
    }

    [Fact]
    public void DroppingEveryGemIntoTheWaterWins()
    {
        Won<GameModeDrop>(4, "2/2");
        Assert.Empty(All<TrollGem>());
    }

    [Fact]
    public void HittingTheSculpturePiecesInOrderWins()
    {
        Won<GameModeBuild>(7, "3/3");
    }

    [Fact]
    public void ClearingEverySnowCoverWins()
    {
        Won<GameModeFightTheFreezing>(8, "3/3");
        Assert.Empty(All<SnowCover>());
    }

    [Fact]
    public void BreakingEveryIceCoverWins()
    {
        Won<GameModeHoles>(9, "2/2");
        // Every cover in the HoleCovers list must be inactive, not just the ones that count toward
        // the 2/2.
        Assert.All(Object.FindObjectOfType<HoleCovers>().covers, c => Assert.False(c.gameObject.activeSelf));
    }

    [Fact]
    public void CatchingEverySnowgieWins()
    {
        Won<GameModeSnowgies>(10, "2/2");
    }

    [Fact]
    public void PaintingTheCanvasesGreenWins()
    {
        GameController gc = Won<GameModePaint>(11, null);
        Assert.All(All<CanvasObject>(), c => Assert.Equal(PaintColor.GREEN, c.PaintedColor));
        // The paint goal is checked through color1Tick rather than through singleText.
        Assert.True(gc.goalContainer.color1Tick.activeSelf);
    }

    [Fact]
    public void ReachingTheLevelsScoreWins()
    {
        GameController gc = Won<GameModeScore>(12, "1,000");
        // The counter shows the goal as "1,000"; the score only has to reach 1000, it may go past
        // it.
        Assert.InRange(gc.scoreManager.Score, 1000, int.MaxValue);
    }

    [Fact]
    public void OutOfBallsTheMoreBallsOfferDeclinedLosesWithTheLosePanel()
    {
        GameController gc = Ready(4);
        bool offered = false, lost = false;
        Callback offer = () => offered = true;
        Callback<int, float> gameLost = (score, left) => lost = true;
        // The listeners go in before any shot, so every "ShowMoreBallsPopUp" and "GameLost"
        // broadcast during the run is seen.
        Messenger.AddListener("ShowMoreBallsPopUp", offer);
        Messenger.AddListener("GameLost", gameLost);
        // Straight down, between the tiles, every ball.
        while (gc.cannon.RemainingBalls() > 0)
        {
            Player.Shoot();
            Engine.RunFrames(5);
            // Each ball gets a longer limit (1500) than Shoot gives, since a ball sent straight
            // down may take longer to leave.
            Assert.True(Host.RunUntil(() => gc.numBallsAlive == 0, 1500));
        }
        LevelPopoverLandscape result = null;
        // The popover's buy-balls button being active is the offer of more balls; result keeps the
        // popover found by the wait.
        Assert.True(Host.RunUntil(() => (result = Object.FindObjectOfType<LevelPopoverLandscape>()) != null && result.buyBallsButton.gameObject.activeSelf, 900));
        Assert.True(offered);
        // While the offer is open the game has not been lost yet.
        Assert.False(lost);
        // Closing the offer declines it; only after that does the lose panel, with goalsLeft, come
        // up.
        Host.Click(result.closeContinueButton);
        Assert.True(Host.RunUntil(() => result.goalsLeft.activeSelf, 300));
        Messenger.RemoveListener("ShowMoreBallsPopUp", offer);
        Messenger.RemoveListener("GameLost", gameLost);
        // lost is checked after the listeners are removed, so this reads the value the "GameLost"
        // broadcast set before the panel appeared.
        Assert.True(lost);
        Assert.False(gc.GameWon);
        Assert.Equal(Localization.Instance.Get("lose_drop_hearts"), result.loseMessage.text);
        Assert.Equal(Localization.Instance.Get("try_again"), result.continueText.text);
        Assert.True(result.continueButton.gameObject.activeSelf);
        Assert.False(result.winMessage.gameObject.activeSelf);
    }

    [Fact]
    public void ALitTrollHitAgainGoesOutAndCountsAgain()
    {
        GameController gc = Ready(6);
        Troll troll = All<Troll>()[0];
        Shoot(troll);
        Assert.True(troll.isIlluminated);
        // Level 6 has two trolls: lighting one leaves one goal.
        Assert.Equal(1, gc.gameMode.GetRemainingGoals());
        Shoot(troll);
        Assert.False(troll.isIlluminated);
        // A second hit puts the same troll out, and the remaining goals go back from 1 to 2.
        Assert.Equal(2, gc.gameMode.GetRemainingGoals());
    }

    [Fact]
    public void SculpturePiecesHitOutOfOrderStartTheSculptureAgain()
    {
        GameController gc = Ready(7);
        List<BuildingObject> parts = All<BuildingObject>();
        // Ascending by order, so parts[0] is the first piece of the sculpture.
        parts.Sort((a, b) => a.order - b.order);
        // The second piece, then the first, then the third: the set is complete but out of order.
        Shoot(parts[1]);
        Shoot(parts[0]);
        Shoot(parts[2]);
        Assert.False(gc.GameWon);
        // After the hits in the order 2, 1, 3, the counter stands at 1/3 with two goals left and
        // no win.
        Assert.Equal(2, gc.gameMode.GetRemainingGoals());
        Assert.Equal("1/3", gc.goalContainer.singleText.text);
    }

    [Fact]
    public void ASculpturePieceHitAgainAfterItsShotIsUndoneCountsOnceMoreAndTheLevelIsWon()
    {
        GameController gc = Ready(7);
        List<BuildingObject> parts = All<BuildingObject>();
        parts.Sort((a, b) => a.order - b.order);
        Shoot(parts[0]);
        Assert.Equal("1/3", gc.goalContainer.singleText.text);
        Host.Click(Object.FindObjectOfType<UndoPowerUpButton>().button);
        // Four seconds of game time let the undo finish before the counter is read.
        Engine.RunSeconds(4f);
        Assert.Equal("0/3", gc.goalContainer.singleText.text);
        // PlayOn finishes the level from this state; the win shows the undone piece can be counted
        // again.
        Assert.StartsWith("won", Player.PlayOn());
    }

    [Fact]
    public void ABallThatClearsNoSnowBringsABlizzardThatCoversMoreTiles()
    {
        GameController gc = Ready(8);
        // The monster's opening roar ends, as its animator's state machine reports.
        MarshmallowAnimationController monster = Object.FindObjectOfType<MarshmallowAnimationController>();
        // The roar starts by itself after the level is ready; the wait has a limit of 300.
        Assert.True(Host.RunUntil(() => monster.isRoaring, 300));
        Animator animator = monster.GetComponent<Animator>();
        // Playing "Roar" first makes the state info sent next the roar's state, as the monster
        // expects when its roar ends.
        animator.Play("Roar");
        Messenger.Broadcast("AnimationEnded", animator, animator.GetCurrentAnimatorStateInfo(0));
        // Before any shot the level has three goals.
        Assert.Equal(3, gc.gameMode.GetRemainingGoals());
        // A shot off the left wall that touches no tile.
        Shoot(GameObject.Find("LeftWall").transform);
        // Two more seconds let the blizzard cover its tiles before the count.
        Engine.RunSeconds(2f);
        // The goals grow from 3 to 5, and five objects report IsCovered, so each covered tile adds
        // a goal.
        Assert.Equal(5, gc.gameMode.GetRemainingGoals());
        Assert.Equal(5, All<MortalObject>().FindAll(m => m.IsCovered).Count);
    }
}
