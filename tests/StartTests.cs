/*
 * Boots brand new installs, which land in the intro level's guide rather than the map, and plays
 * on through the Player helper. One test wins the intro, checks that the first ball scored, and
 * relaunches the same folder to see the map open. The other goes on from the map's popovers
 * through levels 1 and 2 and shoots level 2 out of balls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void AFreshInstallBootsIntoTheFirstLevelsGuideWhereAShotScoresTheLevelIsWonAndTheNextLaunchOpensTheMap()
    {
        string dir = System.IO.Directory.CreateTempSubdirectory("start").FullName;
        Host.Setup(dir);
        Host.Boot();
        // Either controller may come up, so the wait accepts both and the scene name decides which
        // one did.
        Assert.True(Host.RunUntil(() => GameController.instance != null || MapController.instance != null, 900));
        Assert.Equal("GameLandscape", SceneManager.GetActiveScene().name);
        Assert.Equal("Level_Intro", Level.Instance.SelectedLevel.name);
        // The shipped levels give the first one its guide, which first asks for a swipe.
        LandscapeTutorialsManager guide = Object.FindObjectOfType<LandscapeTutorialsManager>();
        Assert.True(Host.RunUntil(() => guide.tutorialUi.activeSelf && guide.tutorialInfoText.text == Localization.Instance.Get("intro0_step1"), 900));

        // The score when the first ball is gone.
        int first = -1;
        // Only the first BallDied sets first; after that the lambda keeps the value it has.
        Callback<Ball, bool> died = (ball, normal) => first = first < 0 ? GameController.instance.scoreManager.Score : first;
        Messenger.AddListener("BallDied", died);
        string result = Player.PlayLevel(10);
        // The listener is removed right after the level so it does not outlive the test.
        Messenger.RemoveListener("BallDied", died);
        // The first ball scored at least one point.
        Assert.InRange(first, 1, int.MaxValue);
        Assert.StartsWith("won", result);
        Assert.True(GameController.instance.GameWon);
        Assert.NotNull(Object.FindObjectOfType<LevelPopoverLandscape>());
        Assert.Empty(Engine.exceptions);

        // The next launch opens the map.
        Host.Setup(dir);
        Host.Boot();
        Assert.True(Host.RunUntil(() => GameController.instance != null || MapController.instance != null, 900));
        // The intro's win was saved, so this launch opens the map's scene instead.
        Assert.Equal("Castle_Zone_Water", SceneManager.GetActiveScene().name);
    }
    [Fact]
    public void AFreshInstallPlaysTheIntroLevelOneAndEveryBallOfLevelTwoInOneRun()
    {
        Host.Setup(System.IO.Directory.CreateTempSubdirectory("start").FullName);
        Host.Boot();
        Assert.True(Host.RunUntil(() => GameController.instance != null, 900));
        Assert.StartsWith("won", Player.PlayLevel(10));
        foreach (string level in new[] { "Level_B0_1", "Level_B0_2" })
        {
            // The win's continue goes back to the map, which opens the next level's summary.
            Host.Click(Object.FindObjectOfType<LevelPopoverLandscape>().continueButton);
            // The map opens with the next level's popover already showing; play is pressed from
            // it.
            Assert.True(Host.RunUntil(() => MapController.instance != null && UIController.Instance.levelPopover.IsShowed, 1500));
            ((LevelPopoverMap)UIController.Instance.levelPopover).PlayButtonClicked(false);
            Assert.True(Host.RunUntil(() => GameController.instance != null && Level.Instance.SelectedLevel.name == level, 900));
            // Level 1 is won here; level 2 is only entered and is played after the loop.
            if (level == "Level_B0_1")
            {
                Assert.StartsWith("won", Player.PlayLevel(4));
            }
        }
        // Straight up, every ball of level 2 is shot until the level is lost.
        Assert.StartsWith("lost", Player.PlayLevel(40, false));
        Assert.Equal(0, GameController.instance.cannon.RemainingBalls());
        Assert.Empty(Engine.exceptions);
    }
}
