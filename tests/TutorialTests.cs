/*
 * Checks the shipped tutorials: which levels carry which guide and unlock which power-up, the
 * map's branches, snowgies and chest tutorials, the analytics funnel steps, and the in-level
 * guides. Most tests build a save with MapRun, boot it to the map, and reach a level through the
 * local Play helper, which also gets past a power-up-unlocked popover. Ready waits until the
 * cannon has a ball, ShootAfter runs time and then taps, and Tip waits for a given localized guide
 * text. Funnel reads the LogFTUE events recorded by an AnalyticsWrapper handed to
 * AnalyticsManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    static Button ButtonOf(GameObject go)
    {
        return go.GetComponent<Button>();
    }

    [Fact]
    public void TheShippedLevelsGiveTheFirstLevelTheModesAndThePowerUpsTheirGuidesAndTheGuidesUnlockThePowerUps()
    {
        // Only the install is needed; no scene is booted.
        Run.Install();
        Level levels = Level.Instance;
        // Guides of GetLevel(1) to GetLevel(22) in order; NONE marks 17, 19 and 20.
        Tutorials[] main = { Tutorials.COLORED, Tutorials.TORCH, Tutorials.SUPER_AIM, Tutorials.HEART, Tutorials.SPIRAL, Tutorials.TOUCH3D, Tutorials.SNOWGIES,
            Tutorials.BLIZZARD, Tutorials.HOLES, Tutorials.PULL_SNOWGIES, Tutorials.PAINT, Tutorials.GROWING_BALL, Tutorials.DOUBLE_BALL, Tutorials.SCORE_MULTIPLIER,
            Tutorials.FIRE_BALL, Tutorials.SHOCK_WAVE, Tutorials.NONE, Tutorials.FIRE_BALL_POWERUP, Tutorials.NONE, Tutorials.NONE, Tutorials.BOOSTERS_PACK, Tutorials.SUN_BLAST };
        // The intro is index 0 on branch -2.
        Assert.Equal(Tutorials.INTRO, levels.GetTutorialByLevel(new Level.LevelIndex(0, -2).CodifiedIndex));
        Assert.Equal(main, Array.ConvertAll(Enumerable.Range(1, 22).ToArray(), n => levels.GetTutorialByLevel(levels.GetLevel(n).codifiedIndex)));
        // The GetLevel(1, 5) level has no guide.
        Assert.Equal(Tutorials.NONE, levels.GetTutorialByLevel(levels.GetLevel(1, 5).codifiedIndex));
        // Each unlock is checked at its level and the one before: super aim from 3, snowgies from
        // 7; the booster check takes a plain level number (12), not a codified index.
        Assert.True(levels.IsPowerUpUnlocked(PowerUpType.SUPER_AIM, levels.GetLevel(3).codifiedIndex) && !levels.IsPowerUpUnlocked(PowerUpType.SUPER_AIM, levels.GetLevel(2).codifiedIndex));
        Assert.True(levels.IsPowerUpUnlocked(PowerUpType.SNOWGIES, levels.GetLevel(7).codifiedIndex) && !levels.IsPowerUpUnlocked(PowerUpType.SNOWGIES, levels.GetLevel(6).codifiedIndex));
        Assert.True(levels.IsBoosterUnlocked(Booster.growingBall, 12) && !levels.IsBoosterUnlocked(Booster.growingBall, 11));
        // The power-ups that the later guides unlock, each from its own level on.
        foreach ((PowerUpType powerUp, int level) in new[] { (PowerUpType.DOUBLE_BALL_PRE_LEVEL, 13), (PowerUpType.FIREBALL_PRE_LEVEL, 18), (PowerUpType.FIREBALL, 18), (PowerUpType.BOOSTERS_PACK, 21), (PowerUpType.SUN_BLAST, 22) })
        {
            // Each power-up unlocks at its level and not at the one before.
            Assert.True(levels.IsPowerUpUnlocked(powerUp, levels.GetLevel(level).codifiedIndex) && !levels.IsPowerUpUnlocked(powerUp, levels.GetLevel(level - 1).codifiedIndex));
        }
    }

    [Fact]
    public void TheBranchesTutorialPointsAtTheBonusLevelAndItsPlayButtonStartsIt()
    {
        string dir = MapRun.Install(MapRun.Won(5));
        // LastLevelWon is set before boot so the map reads it on start.
        PlayerPrefs.SetInt("LastLevelWon", new Level.LevelIndex(4, 0).CodifiedIndex);
        MapRun.Boot(dir);
        CastleTutorialsManager tutorials = CastleTutorialsManager.Instance;
        MapRun.PlayCover();
        // Within 60 of the cover the branches tutorial shows step 1 over a masked background, with
        // camera scrolling off and the camera at the branch.
        Assert.True(Host.RunUntil(() => CastleTutorialsManager.anyMapTutorialActive && tutorials.tutorialPopover.IsShowed, 60));
        Assert.Equal(Localization.Instance.Get("branches_tuto_step1"), tutorials.info.text);
        Assert.True(tutorials.tutorialPopover.maskedBackground.gameObject.activeSelf);
        Assert.False(tutorials.scrollRectCamera.enabled);
        // The zoom target is the branch position plus the tablet offset, compared exactly.
        Assert.Equal(tutorials.branchZoomPosition + tutorials.ipadZoomOffset, MapController.instance.mapCamera.transform.localPosition);
        // The rest of the map waits.
        Assert.False(MapRun.Button(3, 0).OnClick(false));
        // The pedestal tap target appears after a short wait.
        Assert.True(Host.RunUntil(() => tutorials.pedestalTap.activeSelf, 120));

        Host.Click(ButtonOf(tutorials.pedestalTap));
        LevelPopoverMap popover = (LevelPopoverMap)UIController.Instance.levelPopover;
        Assert.True(Host.RunUntil(() => popover.IsShowed && tutorials.playButton.activeSelf, 120));
        Assert.Equal("Bonus 1", popover.levelName.text);
        // The close button is hidden, so play is the only way on.
        Assert.False(popover.closeButton.activeSelf);

        Host.Click(ButtonOf(tutorials.playButton));
        // Pressing play ends the map tutorial before the level loads; the level is the first bonus
        // level.
        Assert.False(CastleTutorialsManager.anyMapTutorialActive);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        Assert.Equal("Level_B5_1", Level.Instance.SelectedLevel.name);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheSnowgiesTutorialOnTheMapHasTheSnowgiesTakenIntoTheirLevel()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(6)));
        CastleTutorialsManager tutorials = CastleTutorialsManager.Instance;
        MapRun.PlayCover();
        // With six levels won, tapping 7 starts the tutorial inside the popover, with its own play
        // button disabled and close hidden.
        LevelPopoverMap popover = MapRun.Tap(7);
        Assert.True(CastleTutorialsManager.anyMapTutorialActive);
        Assert.False(popover.playButton.enabled);
        Assert.False(popover.closeButton.activeSelf);
        Assert.True(Host.RunUntil(() => tutorials.selectSnowgiesIcon.activeSelf && tutorials.tutorialPopover.IsShowed, 120));
        Assert.Equal(Localization.Instance.Get("branches_tuto_step2"), tutorials.info.text);
        Assert.False(tutorials.playButton.activeSelf);
        // Half a second passes before the icon is clicked.
        Engine.RunSeconds(0.5f);

        Host.Click(ButtonOf(tutorials.selectSnowgiesIcon));
        Assert.True(tutorials.playButton.activeSelf && tutorials.snowgiesSelectedIcon.activeSelf);
        // Selecting the icon makes snowgies the only pre-level power-up and shows the tutorial's
        // play button.
        Assert.Equal(new[] { PowerUpType.SNOWGIES }, popover.preLevelPowerUps.powerUpsSelected);
        Host.Click(ButtonOf(tutorials.playButton));
        // The level counts as loaded once the Level-tagged object is parented under the game
        // controller.
        Assert.True(Host.RunUntil(() => GameController.instance != null && GameObject.FindWithTag("Level") != null && GameObject.FindWithTag("Level").transform.parent == GameController.instance.transform, 600));
        Assert.Equal("Level_B0_7", Level.Instance.SelectedLevel.name);
        Assert.True(GameController.playWithSnowgies);

        // In the level the snowgies come in and their tutorial explains them; it is kept as seen.
        Engine.RunFrames(15);
        Player.EndTransition();
        LandscapeTutorialsManager guide = UnityEngine.Object.FindObjectOfType<LandscapeTutorialsManager>();
        Assert.True(Tip(guide, "snowgies_tuto_step1"));
        // finished is set by the SnowgiesTutorialFinished message that the tap half a second later
        // should cause.
        bool finished = false;
        Messenger.AddListener("SnowgiesTutorialFinished", () => finished = true);
        ShootAfter(0.5f);
        Assert.True(finished);
        Assert.False(guide.tutorialUi.activeSelf);
        // The progress pref at 1 keeps the tutorial seen in the save.
        Assert.Equal(1, SaveManager.Instance.User.GetIntProgressPref("SnowgiesTutorial"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheChestTutorialAfterTheBonusLevelZoomsOnTheChestAndEndsWithTheNextLevelOnceCollected()
    {
        List<(int, int, int)> won = new List<(int, int, int)>(MapRun.Won(5));
        // The extra won entry is what starts the chest tutorial;
        // NoChestTutorialWhileTheBonusLevelBeforeTheChestIsUnplayed boots without it and sees no
        // tutorial.
        won.Add((5, 1, 600));
        string dir = MapRun.Install(won.ToArray());
        // The branches tutorial is marked seen and saved so it does not take the map first.
        SaveManager.Instance.User.SetIntProgressPref("BranchesTutorial", 1);
        SaveManager.Instance.SaveUser();
        MapRun.Boot(dir);
        CastleTutorialsManager tutorials = CastleTutorialsManager.Instance;
        MapRun.PlayCover();
        Assert.True(Host.RunUntil(() => CastleTutorialsManager.anyMapTutorialActive && tutorials.tutorialPopover.IsShowed, 60));
        Assert.True(tutorials.chestIcon.activeSelf && !tutorials.pedestalTap.activeSelf);
        Assert.Equal(Localization.Instance.Get("open_chest_tuto_step1"), tutorials.info.text);
        Assert.Equal(tutorials.chestZoomPosition + tutorials.ipadZoomOffset, MapController.instance.mapCamera.transform.localPosition);
        // Level 6's pedestal refuses clicks while the chest tutorial runs.
        Assert.False(MapRun.Button(6, 0).OnClick(false));

        Host.Click(ButtonOf(tutorials.chestIcon));
        TreasureChestController panel = TreasureChestController.instance;
        Assert.True(Host.RunUntil(() => panel.Treasure.activeSelf, 300));
        // Collecting ends the tutorial, turns camera scrolling back on and opens level 6's
        // popover.
        panel.Collect();
        Assert.True(Host.RunUntil(() => !CastleTutorialsManager.anyMapTutorialActive, 300));
        Assert.True(tutorials.scrollRectCamera.enabled);
        Assert.True(Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 120));
        Assert.Equal("Level 6", UIController.Instance.levelPopover.levelName.text);
        // The chest is kept as collected in the save.
        Assert.Equal(1, SaveManager.Instance.User.GetIntProgressPref("chest_1"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void NoChestTutorialWhileTheBonusLevelBeforeTheChestIsUnplayed()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(6)));
        MapRun.PlayCover();
        // Two seconds after the cover no map tutorial has started and level 7 opens normally.
        Engine.RunSeconds(2f);
        Assert.False(CastleTutorialsManager.anyMapTutorialActive);
        Assert.True(MapRun.Tap(7).IsShowed);
    }

    // The funnel steps the analytics service was sent, in order.
    static List<string> Funnel(AnalyticsWrapper analytics)
    {
        // Only LogFTUE events count; each step is its ftue_event parameter, in the order the
        // wrapper got them.
        List<string> steps = new List<string>();
        foreach (var e in analytics.Events)
        {
            if (e.Name == "LogFTUE")
            {
                steps.Add((string)e.Parameters["ftue_event"]);
            }
        }
        return steps;
    }

    [Fact]
    public void TheFunnelLogsEachStepOnceAfterTheStepsBeforeIt()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(1)));
        AnalyticsWrapper analytics = new AnalyticsWrapper();
        // The recording wrapper is handed to the analytics manager; Funnel reads what it received.
        AnalyticsManager.Instance.Initialize(analytics);
        MapRun.PlayCover();
        LevelPopoverMap popover = MapRun.Tap(2);
        // Closing and reopening level 2's popover lets the later count check that its preview step
        // is logged once.
        popover.CloseButtonClickedMap();
        Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));
        // EndHide finishes the popover's hiding before level 2 is tapped again.
        MapRun.EndHide(popover);
        popover = MapRun.Tap(2);
        popover.PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));

        List<string> steps = Funnel(analytics);
        // 21 steps: the age gate first and level 2's preview, play and loading last at indices 18
        // to 20; the set compare shows none repeats.
        Assert.Equal(21, steps.Count);
        Assert.Equal("1_age_gate_displayed", steps[0]);
        Assert.Equal(new[] { "19_level2_preview_displayed", "20_level2_play_pressed", "21_level2_loading_displayed" }, steps.GetRange(18, 3));
        Assert.Equal(steps.Count, new HashSet<string>(steps).Count);
        // Each step is also written as a PlayerPrefs key.
        Assert.True(PlayerPrefs.HasKey("21_level2_loading_displayed"));
    }

    [Fact]
    public void LevelsPastTheFunnelsLastLevelLogNoStep()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(6)));
        AnalyticsWrapper analytics = new AnalyticsWrapper();
        AnalyticsManager.Instance.Initialize(analytics);
        MapRun.PlayCover();
        // Level 7 lies past the funnel's last level, so nothing is logged.
        MapRun.Tap(7).PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        Assert.Empty(Funnel(analytics));
    }

    // The cannon's first ball is ready to shoot.
    static void Ready()
    {
        // Waits for a ball in the pool, then 90 more frames before a test shoots.
        Assert.True(Host.RunUntil(() => GameController.instance.cannon.RemainingBalls() > 0 && GameController.instance.cannon.pool.GetFirstBall() != null, 900));
        Engine.RunFrames(90);
    }

    // A tap on the screen once the game has run that long.
    static void ShootAfter(float seconds)
    {
        Engine.RunSeconds(seconds);
        Player.Shoot();
    }

    [Fact]
    public void TheFirstLevelsGuideWaitsForASwipeAShotAndATapAndLogsItsStepsThatHaveNoLevel()
    {
        string dir = MapRun.Install();
        Host.Setup(dir);
        // Deleting LevelZeroCompleted after Setup makes boot go to the intro level.
        PlayerPrefs.DeleteKey("LevelZeroCompleted");
        Host.Boot();
        Assert.True(Host.RunUntil(() => GameController.instance != null, 900));
        AnalyticsWrapper analytics = new AnalyticsWrapper();
        AnalyticsManager.Instance.Initialize(analytics);
        LandscapeTutorialsManager guide = UnityEngine.Object.FindObjectOfType<LandscapeTutorialsManager>();
        Cannon cannon = GameController.instance.cannon;
        Assert.True(Host.RunUntil(() => guide.tutorialInfoText.text == Localization.Instance.Get("intro0_step1"), 600));

        // A swipe of 12 moves the guide from step 1 to step 2.
        Player.Swipe(12);
        Assert.True(Host.RunUntil(() => guide.tutorialInfoText.text == Localization.Instance.Get("intro0_step2"), 60));
        Ready();
        Player.Shoot();
        // The guide's shot counts: one ball gone, nine left.
        Assert.Equal(9, cannon.RemainingBalls());
        Assert.True(Host.RunUntil(() => guide.tutorialInfoText.text == Localization.Instance.Get("intro0_step3") && guide.continueButton.activeSelf, 900));
        // The tap that ends the guide shoots nothing; the next one does.
        ShootAfter(0.5f);
        Assert.False(guide.tutorialUi.activeSelf);
        ShootAfter(0.5f);
        // Only the second tap shot, so eight remain.
        Assert.Equal(8, cannon.RemainingBalls());

        // The nine intro steps in the order logged.
        Assert.Equal(new[] { "1_age_gate_displayed", "2_age_entered", "3_level0_anna_elsa_animation_started", "4_level0_swipe_tutorial_displayed",
            "5_level0_swipe_tutorial_completed", "6_level0_tap_tutorial_displayed", "7_level0_tap_tutorial_completed", "8_level0_break_tutorial_displayed",
            "9_level0_break_tutorial_completed" }, Funnel(analytics));
        Assert.Empty(Engine.exceptions);
    }

    // A level with its shipped tutorial, played from the map until its board is shown.
    static LandscapeTutorialsManager Play(int number)
    {
        // Won(number - 1) leaves the given level next; three seconds let an unlock popover appear
        // first.
        MapRun.Boot(MapRun.Install(MapRun.Won(number - 1)));
        MapRun.PlayCover();
        // A level that unlocks a power-up is first announced, then opened.
        Engine.RunSeconds(3f);
        PowerUpUnlockedPopover unlocked = UnityEngine.Object.FindObjectOfType<PowerUpUnlockedPopover>();
        // If one shows, its continue button opens the level popover; otherwise the popover may
        // already be open or the pedestal is tapped.
        if (unlocked != null && unlocked.IsShowed)
        {
            Host.Click(unlocked.transform.Find("ContinueButton").GetComponent<Button>());
            Assert.True(Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 120));
        }
        LevelPopoverMap popover = (LevelPopoverMap)UIController.Instance.levelPopover;
        (popover.IsShowed ? popover : MapRun.Tap(number)).PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null && GameObject.FindWithTag("Level") != null && GameObject.FindWithTag("Level").transform.parent == GameController.instance.transform, 600));
        Engine.RunFrames(15);
        Player.EndTransition();
        // Returns the level's guide once the board transition is ended.
        return UnityEngine.Object.FindObjectOfType<LandscapeTutorialsManager>();
    }

    static bool Tip(LandscapeTutorialsManager guide, string key)
    {
        // Waits up to 600 for the guide to show with the localized text for key.
        return Host.RunUntil(() => guide.tutorialUi.activeSelf && guide.tutorialInfoText.text == Localization.Instance.Get(key), 600);
    }

    [Fact]
    public void ATapTutorialShowsItsTipAndItsTapHandsTheCannonBack()
    {
        LandscapeTutorialsManager guide = Play(2);
        Cannon cannon = GameController.instance.cannon;
        Assert.True(Tip(guide, "torch_tuto_step1"));
        Ready();
        Player.Shoot();
        // The torch tip takes the first tap: it closes and no ball leaves, ten left; the next tap
        // shoots.
        Assert.False(guide.tutorialUi.activeSelf);
        Assert.Equal(10, cannon.RemainingBalls());
        ShootAfter(0.5f);
        Assert.Equal(9, cannon.RemainingBalls());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheSpiralTouchBoosterAndFireballPowerUpGuidesShowOnTheirShippedLevelsAndHandTheCannonBack()
    {
        foreach (int number in new[] { 5, 6, 13, 14, 15, 16, 18 })
        {
            // A player who has seen the map's branches tutorial plays the level again.
            string dir = MapRun.Install(MapRun.Won(number));
            SaveManager.Instance.User.SetIntProgressPref("BranchesTutorial", 1);
            SaveManager.Instance.SaveUser();
            // The level's guide shows and is followed as a player does.
            GameController gc = BoosterRun.Enter(dir, number);
            // After BoosterRun.Enter has followed the guide, turning to 10 and shooting takes
            // exactly one ball within 60.
            int balls = gc.cannon.RemainingBalls();
            Player.TurnTo(10f);
            Player.Shoot();
            Assert.True(Host.RunUntil(() => gc.cannon.RemainingBalls() == balls - 1, 60));
            Assert.Empty(Engine.exceptions);
        }
    }

    [Fact]
    public void TheBoostersPackTutorialHoldsTheCannonUntilItsButtonIsPressed()
    {
        LandscapeTutorialsManager guide = Play(21);
        PowerUpsButtonsManager buttons = guide.powerUpsButtonsManager;
        Cannon cannon = GameController.instance.cannon;
        Assert.True(Tip(guide, "airdrop_1"));
        // The pack button is free during the tutorial, and a fake copy of it is shown in the
        // guide.
        Assert.True(guide.fakeBoostersPackButton.activeSelf && buttons.boostersPackButton.free);
        Ready();
        Player.Shoot();
        // A shot while the tip shows takes no ball.
        Assert.Equal(10, cannon.RemainingBalls());

        // Pressing the real button closes the tip and the fake button; a tap three seconds later
        // shoots.
        Host.Click(buttons.boostersPackButton.button);
        Assert.False(guide.tutorialUi.activeSelf || guide.fakeBoostersPackButton.activeSelf);
        ShootAfter(3f);
        Assert.Equal(9, cannon.RemainingBalls());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheSuperAimTutorialTurnsTheCannonShowsThePathAndEndsWithTheShot()
    {
        LandscapeTutorialsManager guide = Play(3);
        Cannon cannon = GameController.instance.cannon;
        Assert.True(Tip(guide, "superaim_tuto_step1"));
        Assert.True(guide.fakeSuperAimButton.activeSelf);
        Ready();
        Player.Shoot();
        Assert.Equal(10, cannon.RemainingBalls());

        // The super aim button starts step 1b and turns the cannon's z rotation to within 0.01 of
        // a fixed angle.
        Host.Click(guide.powerUpsButtonsManager.superAimButton.button);
        Assert.True(Tip(guide, "superaim_tuto_step1b"));
        Assert.True(Host.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(cannon.rotator.eulerAngles.z, 41.61302f)) < 0.01f, 60));
        // The first tap after a second gives step 2's text and hides the tip but shoots nothing;
        // the tap after that shoots.
        ShootAfter(1f);
        Assert.Equal(10, cannon.RemainingBalls());
        Assert.Equal(Localization.Instance.Get("superaim_tuto_step2"), guide.tutorialInfoText.text);
        Assert.False(guide.tutorialUi.activeSelf);
        ShootAfter(1.5f);
        Assert.Equal(9, cannon.RemainingBalls());
        // The shot ends the tutorial; its funnel steps are kept.
        Assert.True(Host.RunUntil(() => PlayerPrefs.HasKey("31_level3_super_aim_shot_used"), 60));
        // Steps 29 and 30 were kept as well as 31.
        Assert.True(PlayerPrefs.HasKey("29_level3_super_aim_activation_displayed") && PlayerPrefs.HasKey("30_level3_super_aim_activated"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheSunBlastTutorialHasTheBombDroppedOnTheBoardAndBlownUp()
    {
        LandscapeTutorialsManager guide = Play(22);
        // The tiles are listed before the bomb so the later check can find one it killed.
        List<MortalObject> tiles = new List<MortalObject>(UnityEngine.Object.FindObjectsOfType<MortalObject>());
        Assert.True(Tip(guide, "sunblast_1"));
        Ready();
        Host.Click(guide.powerUpsButtonsManager.sunBlastButton.button);
        Assert.True(Tip(guide, "sunblast_2"));
        // A tap where the guide points drops the bomb there.
        ShootAfter(0.5f);
        Assert.True(Tip(guide, "sunblast_3"));
        // A tap on the bomb itself, as the engine sends it to the bomb's collider.
        GameObject bomb = GameObject.FindWithTag("Bomb");
        // OnMouseDown, a frame, then OnMouseUpAsButton, the order Unity sends for a click on a
        // collider.
        bomb.SendMessage("OnMouseDown");
        Engine.RunFrame();
        bomb.SendMessage("OnMouseUpAsButton");
        Assert.True(Tip(guide, "sunblast_4"));
        // The bomb is destroyed; Unity's null compare is true for a destroyed object.
        Assert.True(bomb == null && guide.continueButton.activeSelf);
        Assert.True(Host.RunUntil(() => tiles.Exists(m => !m.IsAlive), 120));
        ShootAfter(0.5f);
        Assert.False(guide.tutorialUi.activeSelf);
        // The level plays on: the next tap shoots, and the level comes to its result.
        int balls = GameController.instance.cannon.RemainingBalls();
        ShootAfter(0.5f);
        Engine.RunFrames(5);
        Assert.Equal(balls - 1, GameController.instance.cannon.RemainingBalls());
        // PlayOn returns a result that starts with won or lost and a space.
        Assert.Matches("^(won|lost) ", Player.PlayOn(20));
        Assert.Empty(Engine.exceptions);
    }
}
