/*
 * Tests the debug panel's tools on a booted install: unlocking levels, deleting the user, adding
 * coins, switching segment, and forcing a win or a loss. Tool builds each tool by hand, and Stars
 * reads a main-branch map button's stars by which star object is active.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DebugToolsTests
{
    // A debug panel's tool, wired as in the settings popover's debug section.
    static T Tool<T>(string fields) where T : DebugElement
    {
        GameObject go = new GameObject(typeof(T).Name);
        // The object stays inactive while the component is added and its named fields are wired.
        // Only then is it activated and a frame run, so its start-up code sees the wired fields.
        go.SetActive(false);
        T tool = go.AddComponent<T>();
        if (fields != null)
        {
            GameScene.Wire(tool, fields);
        }
        go.SetActive(true);
        Engine.RunFrame();
        return tool;
    }

    static int Stars(int number)
    {
        foreach (LevelButton b in Object.FindObjectsOfType<LevelButton>())
        {
            if (b.number == number && b.branch == 0)
            {
                // The highest active star wins: star3 gives 3 even when star1 is also active. -1
                // means there is no button for that number on branch 0.
                return b.star3.activeSelf ? 3 : b.star2.activeSelf ? 2 : b.star1.activeSelf ? 1 : 0;
            }
        }
        return -1;
    }

    [Fact]
    public void UnlockAllGivesEveryLevelThreeStarsAndCoinsAndUpToUnlocksTheMainLevelsBeforeIt()
    {
        string dir = Run.Install();
        Run.Map(dir);
        UnlockAllLevels upTo = Tool<UnlockAllLevels>("upTo");
        upTo.upTo.text = "5";
        upTo.UnlockLevels();
        Engine.RunFrame();
        // Waits up to 300 steps for the map controller and a level button to exist again before
        // reading stars.
        Assert.True(Host.RunUntil(() => MapController.instance != null && Object.FindObjectOfType<LevelButton>() != null, 300));
        // An upTo of 5 unlocks the main levels before 5: MaxLevel 4, level 4 with three stars and
        // level 5 with none.
        Assert.Equal(4, SaveManager.Instance.User.MaxLevel);
        Assert.Equal(3, Stars(4));
        Assert.Equal(0, Stars(5));

        // With no upTo field wired, the tool unlocks all levels, as the checks below show.
        Tool<UnlockAllLevels>(null).UnlockLevels();
        Run.Map(dir);
        FrozenUser user = SaveManager.Instance.User;
        Assert.Equal(9999, user.Coins);
        Assert.Equal(22, user.MaxLevel);
        Assert.Equal(3, user.GetStars(new Level.LevelIndex(0, 5).CodifiedIndex));
        Assert.Equal(3000, user.GetScore(new Level.LevelIndex(0, 5).CodifiedIndex));
        Assert.Equal(3, Stars(5));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void DeleteUserAsksForARestartAndTheNextRunStartsAsANewPlayer()
    {
        string dir = Run.Install();
        Run.Map(dir);
        // A saved score makes the deleted user differ from a new one.
        SaveManager.Instance.User.SetScore(new Level.LevelIndex(0, 0).CodifiedIndex, 3000);
        SaveManager.Instance.SaveUser();
        AlertsLoadingPopover alerts = UIController.Instance.alertsLoadingPopover;
        Engine.RunFrame();
        Tool<UnlockAllLevels>(null).DeleteUser();
        Assert.True(alerts.IsShowed && alerts.messagePanel.activeSelf);
        Assert.Equal("Please, restart the game", alerts.infoText.text);

        // Booting the same folder again must open GameLandscape directly, with no progress and the
        // default coins.
        Host.Setup(dir);
        Host.Boot();
        Assert.True(Host.RunUntil(() => GameController.instance != null || MapController.instance != null, 900));
        Assert.Equal("GameLandscape", SceneManager.GetActiveScene().name);
        Assert.Equal(-2, Level.Instance.SelectedLevel.branch);
        Assert.Equal(0, SaveManager.Instance.User.MaxLevel);
        Assert.Equal(AppConfig.Instance.DefaultCoins, SaveManager.Instance.User.Coins);
    }

    [Fact]
    public void MoneyAddsTheTypedCoinsNeverBelowZeroAndSavesThem()
    {
        string dir = Run.Install();
        Run.Map(dir);
        int coins = SaveManager.Instance.User.Coins;
        MoneyDebug money = Tool<MoneyDebug>("qty");
        money.qty.text = "250";
        money.AddMoney();
        Assert.Equal(coins + 250, SaveManager.Instance.User.Coins);
        money.qty.text = "lots";
        // Text that is not a number leaves the coins unchanged. -99999 then floors at 0, and the
        // 40 added afterwards survives a new boot, so AddMoney saves.
        money.AddMoney();
        Assert.Equal(coins + 250, SaveManager.Instance.User.Coins);
        money.qty.text = "-99999";
        money.AddMoney();
        Assert.Equal(0, SaveManager.Instance.User.Coins);

        money.qty.text = "40";
        money.AddMoney();
        Run.Map(dir);
        Assert.Equal(40, SaveManager.Instance.User.Coins);
    }

    [Fact]
    public void TheNextSegmentIsTakenOnTheNextRunAfterTheRestartNotice()
    {
        string dir = Run.Install();
        Run.Map(dir);
        Segment current = AppConfig.Instance.SegmentChosen;
        ChangeSegments segments = Tool<ChangeSegments>("ActualSegmentText SelectedSegmentText");
        Assert.Equal("Current Segment: " + current, segments.ActualSegmentText.text);
        segments.SelectNextSegment();
        // The next segment wraps modulo 16, so segment 15 goes to 0.
        Segment next = (Segment)(((int)current + 1) % 16);
        Assert.Equal(next.ToString(), segments.SelectedSegmentText.text);
        AlertsLoadingPopover alerts = UIController.Instance.alertsLoadingPopover;
        Engine.RunFrame();
        segments.Change();
        Assert.True(alerts.IsShowed);
        // Change only shows the notice. The chosen segment stays the same until the next run reads
        // it.
        Assert.Equal(current, AppConfig.Instance.SegmentChosen);

        Run.Map(dir);
        Assert.Equal(next, AppConfig.Instance.SegmentChosen);
    }

    [Fact]
    public void WinEndsTheLevelWonAndLoseOffersMoreBalls()
    {
        string dir = Run.Install();
        Run.Map(dir);
        GameController game = Run.Play(1);
        Tool<DebugWinLose>("shockwave").Win();
        Assert.True(game.GameWon);
        Assert.Equal(new Level.LevelIndex(0, 0).CodifiedIndex, PlayerPrefs.GetInt("LastLevelWon"));
        Assert.Same(SoundManager.Instance.winMusicTheme, SoundManager.Instance.audioMusic.clip);

        Run.Map(dir);
        game = Run.Play(2);
        Tool<DebugWinLose>("shockwave").Lose();
        Assert.False(game.GameWon);
        // The undo offer comes first; skipped, the more-balls offer shows.
        UndoScreen undo = null;
        // The assignment inside the wait keeps the found screen for the click that follows.
        Assert.True(Host.RunUntil(() => (undo = Object.FindObjectOfType<UndoScreen>()) != null, 300));
        Host.Click(undo.skipButton.GetComponent<Button>());
        LevelPopoverLandscape result = (LevelPopoverLandscape)UIController.Instance.levelPopover;
        Assert.True(Host.RunUntil(() => result.IsShowed, 300));
        Assert.True(result.buyBallsButton.gameObject.activeInHierarchy);
        Assert.Empty(Engine.exceptions);
    }
}
