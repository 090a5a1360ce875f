/*
 * Builds a returning player's install, boots it to the map and drives the cover, pedestals and
 * popovers through MapRun, whose helpers the map tests and the game mode tests share. Install
 * writes a save and preferences into a new data folder; Boot points the host at that folder and
 * waits for the map. A test installs, may add preferences, boots, then usually leaves the cover
 * with PlayCover before it taps pedestals. EndHide ends a popover's hide by broadcasting
 * "AnimationEnded" for it, since the hide clip does not end on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A returning player's install and the map it boots into, through the start's scenes.
public static class MapRun
{
    // A data folder whose save holds these scores (branch, one-based number, score), as the game saves a win.
    public static string Install(params (int branch, int number, int score)[] scores)
    {
        // Each install gets its own temporary folder, so no save or preference from an earlier
        // test is read.
        string dir = Directory.CreateTempSubdirectory("map").FullName;
        Host.Setup(dir);
        PlayerPrefs.SetInt("LevelZeroCompleted", 1);
        // The special offer was shown lately, so none opens over the map.
        PlayerPrefs.SetString("TimeWithoutSpecialOffers", "9999-12-31");
        // Init runs after Setup, so the user it creates or loads lives in the new folder.
        SaveManager.Instance.Init();
        foreach (var s in scores)
        {
            // The number is one-based and LevelIndex takes a zero-based level then a branch: (0,
            // 1, 600) becomes LevelIndex(0, 0).
            int index = new Level.LevelIndex(s.number - 1, s.branch).CodifiedIndex;
            SaveManager.Instance.User.SetScore(index, s.score);
            // Stars come from the level's own thresholds for that score, as a win stores them.
            SaveManager.Instance.User.SetStar(index, Level.Instance.GetStarsByLevelAndScore(index, s.score));
        }
        // The save is written before returning, so Boot on the same folder reads these scores.
        SaveManager.Instance.SaveUser();
        return dir;
    }

    public static void Boot(string dir)
    {
        // Setup runs again on the same folder, then the start's scenes are booted.
        Host.Setup(dir);
        Host.Boot();
        // The map counts as up only once level 1 of branch 0 has a pedestal in the scene.
        Assert.True(Host.RunUntil(() => MapController.instance != null && Button(1, 0) != null, 900));
    }

    // Levels 1 to n of the main branch won with one star.
    public static (int, int, int)[] Won(int n)
    {
        (int, int, int)[] scores = new (int, int, int)[n];
        // n of zero gives an empty array, which installs no scores.
        for (int i = 0; i < n; i++)
        {
            scores[i] = (0, i + 1, 600);
        }
        return scores;
    }

    // The cover's play button; a next level that unlocks a power-up is announced first, and the announcement's
    // continue opens that level's summary.
    public static void PlayCover(bool continueUnlock = true)
    {
        Host.Click(GameObject.Find("PlayButton").GetComponent<Button>());
        // PlayCover waits until the menu is shown and the cover is left.
        Assert.True(Host.RunUntil(() => MenuController.menuShowed && !CoverCameraAnimation.inCover, 600));
        PowerUpUnlockedPopover unlocked = null;
        // The unlock popover is awaited only when the next level unlocks a power-up; if it does
        // not appear within 300, nothing more happens and the caller goes on.
        if (continueUnlock && MapController.instance.NextLevelUnlockPowerUp() && Host.RunUntil(() => (unlocked = UnityEngine.Object.FindObjectOfType<PowerUpUnlockedPopover>()) != null && unlocked.IsShowed, 300))
        {
            // Continue is pressed only when continueUnlock is true; with false the popover is left
            // open for the test.
            Host.Click(unlocked.transform.Find("ContinueButton").GetComponent<Button>());
            Assert.True(Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 120));
        }
    }

    // A tap on a level's pedestal, and the popover it opens; a summary already open is closed first.
    public static LevelPopoverMap Tap(int number, int branch = 0)
    {
        // The popover is read before the tap, so one still showing from an earlier tap can be
        // closed.
        LevelPopoverMap open = (LevelPopoverMap)UIController.Instance.levelPopover;
        if (open.IsShowed)
        {
            open.CloseButtonClickedMap();
            Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));
            // The overlay being hidden is not enough: the popover is only hidden once its hide is
            // reported ended.
            EndHide(open);
        }
        // OnClick(false) returns whether the pedestal took the tap; the assert demands that it
        // did.
        Assert.True(Button(number, branch).OnClick(false));
        // Half a second lets the popover open before it is returned.
        Engine.RunSeconds(0.5f);
        // The popover is read again from UIController, not reused from before the tap.
        return (LevelPopoverMap)UIController.Instance.levelPopover;
    }

    // The end of a popover's hide clip, which the stand-in does not play: its state machine reports it.
    public static void EndHide(Popover popover)
    {
        Animator animator = popover.GetComponent<Animator>();
        // Broadcasts the animator's current state as ended, which is what lets the popover finish
        // hiding.
        Messenger.Broadcast<Animator, AnimatorStateInfo>("AnimationEnded", animator, animator.GetCurrentAnimatorStateInfo(0));
    }

    public static GameObject Marker()
    {
        // Returns the first object tagged "UserIndicator" whose name starts with "Player -", or
        // null when there is none.
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("UserIndicator"))
        {
            if (g.name.StartsWith("Player -"))
            {
                return g;
            }
        }
        return null;
    }

    public static LevelButton Button(int number, int branch)
    {
        // A linear search over the pedestals in the scene; it returns null for a pedestal not
        // loaded, as after the map is dragged away from it.
        foreach (LevelButton b in UnityEngine.Object.FindObjectsOfType<LevelButton>())
        {
            if (b.number == number && b.branch == branch)
            {
                return b;
            }
        }
        return null;
    }
}

public class MapTests
{
    [Fact]
    public void PlayOnTheCoverTiltsTheCameraDownToTheMapAndShowsTheMenuButtons()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(7)));
        CoverCameraAnimation cover = UnityEngine.Object.FindObjectOfType<CoverCameraAnimation>();
        Transform camera = cover.mainCamera.transform;
        MenuController menu = UnityEngine.Object.FindObjectOfType<MenuController>();
        Engine.RunSeconds(1f);
        // DeltaAngle turns the stored pitch into a signed angle, so the camera looks up 40 degrees
        // on the cover, to two decimal places.
        Assert.Equal(-40f, Mathf.DeltaAngle(0f, camera.localEulerAngles.x), 2);
        Assert.False(cover.cameraScrollCanvas.activeSelf);
        Assert.False(MenuController.menuShowed);

        MapRun.PlayCover();
        // The cover's component has been destroyed, which the Unity null check reports as null.
        Assert.True(cover == null);
        // After the cover is left the camera looks 20 degrees down at the map.
        Assert.Equal(20f, Mathf.DeltaAngle(0f, camera.localEulerAngles.x), 2);
        Assert.True(MapController.instance.cameraScrollCanvas.activeSelf);
        Assert.Equal(Vector3.one, menu.LivesBtn.transform.localScale);
        Assert.Equal(Vector3.one, menu.CoinsBtn.transform.localScale);
        // The wheel is on and the player has reached level 7.
        Assert.True(menu.WheelBtn.activeSelf);
        Assert.Equal(Vector3.one, menu.WheelBtn.transform.localScale);
    }

    [Fact]
    public void PedestalsShowTheSavedStarsLockTheLevelsAheadAndTheMarkerStandsOnTheNextLevel()
    {
        // A save of 3000 on level 1 and 600 on level 2 shows three stars on the first pedestal and
        // one on the second.
        MapRun.Boot(MapRun.Install((0, 1, 3000), (0, 2, 600)));
        LevelButton first = MapRun.Button(1, 0), second = MapRun.Button(2, 0), next = MapRun.Button(3, 0), locked = MapRun.Button(4, 0);
        Assert.True(first.star1.activeSelf && first.star2.activeSelf && first.star3.activeSelf);
        Assert.True(second.star1.activeSelf && !second.star2.activeSelf && second.hollowStar2.activeSelf && second.hollowStar3.activeSelf);
        // Level 3 is open but has no stars and no hollow stars, since it has never been won.
        Assert.True(next.activeObject.activeSelf && !next.star1.activeSelf && !next.hollowStar2.activeSelf);
        Assert.True(locked.inactiveObject.activeSelf && !locked.activeObject.activeSelf);
        // Branch 5 stays hidden until level 5 is won.
        LevelButton bonus = MapRun.Button(1, 5);
        Assert.False(bonus.activeObject.activeSelf || bonus.inactiveObject.activeSelf);
        // Numbers: one digit in the middle slot.
        Assert.True(next.digitOXO.gameObject.activeSelf && !next.digitXO.gameObject.activeSelf);
        // numbers is indexed by digit, so level 3 shows numbers[3] in the middle slot.
        Assert.Same(next.numbers[3], next.digitOXO.sprite);
        // The marker stands on level 3, the first level not won.
        Assert.Same(next.pivot.GetChild(0), MapRun.Marker().transform.parent);
    }

    [Fact]
    public void DraggingTheMapMovesTheCameraAndPlacesThePedestalsAhead()
    {
        MapRun.Boot(MapRun.Install());
        MapRun.PlayCover();
        MapDragLinear drag = MapDragLinear.Instance;
        Assert.Null(UnityEngine.Object.FindObjectOfType<RoadblockPedestal>());
        float z = drag.transform.localPosition.z;

        // Half-way on the scroll places the map half-way between minPos and maxPos.
        drag.scrollRect.verticalNormalizedPosition = 0.5f;
        Engine.RunFrame();
        Assert.Equal((drag.minPos + drag.maxPos) / 2f, drag.transform.localPosition.z, 3);
        // The map moves forward more than 30 units from where it was at the bottom.
        Assert.True(drag.transform.localPosition.z > z + 30f);
        // Pedestals ahead, such as the roadblock, are placed, and level 1's pedestal is no longer
        // in the scene.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<RoadblockPedestal>());
        Assert.Null(MapRun.Button(1, 0));
    }

    [Fact]
    public void ATapOnALevelShowsItsGoalStarsAndPowerUpsAndPlayLoadsTheGameWithTheChosenOne()
    {
        // The fire and double balls that levels start with are unlocked by the guides of levels 18 and 13.
        MapRun.Boot(MapRun.Install(MapRun.Won(20)));
        MapRun.PlayCover();
        LevelPopoverMap popover = MapRun.Tap(20);
        Assert.True(popover.IsShowed && Overlay.Instance.IsShowed);
        Assert.Equal("Level 20", popover.levelName.text);
        Assert.Equal(Localization.Instance.Get("extingish_torches"), popover.objetiveMessage.text);
        Assert.Equal("torch", popover.goalImage.sprite.name);
        Assert.True(popover.star1.activeSelf && !popover.star2.activeSelf);
        Dictionary<PowerUpType, PreLevelPowerUpElement> elements = new Dictionary<PowerUpType, PreLevelPowerUpElement>();
        foreach (PreLevelPowerUpElement e in popover.preLevelPowerUps.GetComponentsInChildren<PreLevelPowerUpElement>())
        {
            elements[e.powerUpType] = e;
        }
        // A pre-level power-up missing from the popover makes this lookup throw.
        PreLevelPowerUpElement fireball = elements[PowerUpType.FIREBALL_PRE_LEVEL], doubleBall = elements[PowerUpType.DOUBLE_BALL_PRE_LEVEL];
        Assert.False(fireball.lockedMark.activeSelf || doubleBall.lockedMark.activeSelf);
        Host.Click(fireball.GetComponent<Button>());
        Host.Click(doubleBall.GetComponent<Button>());
        // Only the two clicked power-ups are selected; the snowgies are not.
        Assert.True(fireball.selectedMark.activeSelf && doubleBall.selectedMark.activeSelf && !elements[PowerUpType.SNOWGIES].selectedMark.activeSelf);

        popover.PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        Assert.Equal("GameLandscape", SceneManager.GetActiveScene().name);
        Assert.Equal("Level_B0_20", Level.Instance.SelectedLevel.name);
        // The game starts with the chosen power-ups, in the order they were clicked.
        Assert.Equal(new[] { PowerUpType.FIREBALL_PRE_LEVEL, PowerUpType.DOUBLE_BALL_PRE_LEVEL }, GameController.startingPowerUps);
    }

    [Fact]
    public void TheCloseButtonAndTheBackKeyHideTheLevelPopoverAndAnotherLevelCanBeOpened()
    {
        MapRun.Boot(MapRun.Install(MapRun.Won(3)));
        MapRun.PlayCover();
        LevelPopoverMap popover = MapRun.Tap(2);
        // While it is open, the other pedestals do not answer.
        Assert.False(MapRun.Button(3, 0).OnClick(false));
        Engine.RunSeconds(0.5f);
        Assert.Equal("Level 2", popover.levelName.text);
        popover.CloseButtonClickedMap();
        // Closing sets the "Hide" trigger on the popover's animator.
        Assert.True(popover.GetComponent<Animator>().WasTriggered("Hide"));
        Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));
        MapRun.EndHide(popover);
        Assert.False(popover.IsShowed);

        popover = MapRun.Tap(3);
        Assert.True(popover.IsShowed);
        Assert.Equal("Level 3", popover.levelName.text);
        Input.PressKey(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));
        MapRun.EndHide(popover);
        Assert.False(popover.IsShowed);
        // Closing the popover leaves the map's scene loaded.
        Assert.Equal("Castle_Zone_Water", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AfterAWonLevelTheMarkerWalksToTheNextLevelAndOpensIt()
    {
        string dir = MapRun.Install((0, 1, 3000));
        // What the game keeps of the level just won.
        PlayerPrefs.SetInt("LastLevelWon", new Level.LevelIndex(0, 0).CodifiedIndex);
        MapRun.Boot(dir);
        GameObject marker = MapRun.Marker();
        // from and to are the nodes the marker walks between.
        Vector3 from = MapController.instance.GetNode(new Level.LevelIndex(1, 0)).transform.position;
        Vector3 to = MapController.instance.GetNode(new Level.LevelIndex(2, 0)).transform.position;
        // It waits on the level won until the cover is left.
        Engine.RunSeconds(1f);
        // Before the cover is left the marker's z stays within 0.5 of the level won.
        Assert.InRange(marker.transform.position.z, from.z - 0.5f, from.z + 0.5f);
        MapRun.PlayCover();
        // On its way the map does not answer.
        Assert.True(Host.RunUntil(() => marker.transform.parent == null, 60));
        Assert.False(MapRun.Button(3, 0).OnClick(false));
        // The walk ends within 0.5 of the next level, and map buttons are no longer blocked.
        Assert.True(Host.RunUntil(() => Mathf.Abs(marker.transform.position.z - to.z) < 0.5f && !MapController.blockMapButtons, 300));
        // At the end of the walk the marker is put under level 2's pedestal.
        Assert.Same(MapRun.Button(2, 0).pivot.GetChild(0), marker.transform.parent);
        Assert.True(Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 60));
        Assert.Equal("Level 2", UIController.Instance.levelPopover.levelName.text);
    }

    [Fact]
    public void WinningTheFifthLevelOpensTheBonusBranchAtItsFork()
    {
        string dir = MapRun.Install(MapRun.Won(5));
        // The level won is level 5, zero-based level 4 of the main branch.
        PlayerPrefs.SetInt("LastLevelWon", new Level.LevelIndex(4, 0).CodifiedIndex);
        MapRun.Boot(dir);
        MapRun.PlayCover();
        LevelButton bonus = MapRun.Button(1, 5);
        // The bonus branch's first pedestal is now open.
        Assert.True(bonus.activeObject.activeSelf);
        // The marker waits on the fork instead of walking on to level 6.
        Assert.Same(MapRun.Button(5, 0).pivot.GetChild(0), MapRun.Marker().transform.parent);
    }

    [Fact]
    public void PlayWithNoLivesOpensTheLivesPopoverAndARefillThereStartsTheLevel()
    {
        string dir = MapRun.Install(MapRun.Won(1));
        // The user has no lives before boot.
        SaveManager.Instance.User.Lives = 0;
        // WaitTime is stored as a string of TotalSecondsFromBaseDate.
        SaveManager.Instance.User.WaitTime = AppConfig.Instance.TotalSecondsFromBaseDate.ToString();
        SaveManager.Instance.SaveUser();
        MapRun.Boot(dir);
        MapRun.PlayCover();
        // A tap on level 2 still opens its popover; the lives check comes only with play.
        LevelPopoverMap popover = MapRun.Tap(2);
        popover.PlayButtonClicked(false);
        Engine.RunSeconds(1f);
        LivesPopover lives = UIController.Instance.livesPopover;
        Assert.True(lives.IsShowed);
        // The lives popover opens above the level's, which stays showing, and no game scene is
        // loaded.
        Assert.True(popover.IsShowed);
        Assert.Equal("Castle_Zone_Water", SceneManager.GetActiveScene().name);
        // The back key goes to the popover on top, not to the level's.
        Input.PressKey(KeyCode.Escape);
        Engine.RunFrame();
        // The level popover was not told to hide.
        Assert.True(popover.IsShowed && !popover.GetComponent<Animator>().WasTriggered("Hide"));

        // Buying "refillLives" starts level 2 at once, with five lives.
        lives.Buy("refillLives");
        Assert.True(Host.RunUntil(() => GameController.instance != null, 600));
        Assert.Equal("Level_B0_2", Level.Instance.SelectedLevel.name);
        Assert.Equal(5, LivesSystem.Instance.Lives);
    }

    [Fact]
    public void AMarkerPlaceLeftFromAnOlderProgressIsDroppedForTheNextLevel()
    {
        string dir = MapRun.Install(MapRun.Won(3));
        // The saved marker place points at level 1 while levels 1 to 3 are won.
        PlayerPrefs.SetInt("LastIndicatorPosition", new Level.LevelIndex(0, 0).CodifiedIndex);
        MapRun.Boot(dir);
        // The marker is put on level 4, the next level, and not on the saved place.
        Assert.Same(MapRun.Button(4, 0).pivot.GetChild(0), MapRun.Marker().transform.parent);
    }

    [Fact]
    public void OnTheWayToALevelThatUnlocksAPowerUpTheMarkerShowsTheUnlockAndThenTheLevel()
    {
        string dir = MapRun.Install(MapRun.Won(2));
        // The level won is level 2, so the marker heads to level 3.
        PlayerPrefs.SetInt("LastLevelWon", new Level.LevelIndex(1, 0).CodifiedIndex);
        MapRun.Boot(dir);
        // With false, PlayCover leaves the unlock popover open so the test can check it.
        MapRun.PlayCover(false);
        PowerUpUnlockedPopover unlocked = null;
        Assert.True(Host.RunUntil(() => (unlocked = UnityEngine.Object.FindObjectOfType<PowerUpUnlockedPopover>()) != null && unlocked.IsShowed, 300));
        // Only SUPER_AIM's panel is shown of the two checked; powerUpPanels is indexed by the
        // power-up type's number.
        Assert.True(unlocked.powerUpPanels[(int)PowerUpType.SUPER_AIM].activeSelf && !unlocked.powerUpPanels[(int)PowerUpType.SUN_BLAST].activeSelf);
        Assert.Same(MapRun.Button(3, 0).pivot.GetChild(0), MapRun.Marker().transform.parent);
        // The level popover waits until the unlock is continued.
        Assert.False(UIController.Instance.levelPopover.IsShowed);

        Host.Click(unlocked.transform.Find("ContinueButton").GetComponent<Button>());
        Assert.True(Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 120));
        Assert.Equal("Level 3", UIController.Instance.levelPopover.levelName.text);
        Assert.Empty(Engine.exceptions);
    }
}
