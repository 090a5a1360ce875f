using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void AFreshInstallBootsFromSceneZeroIntoTheFirstLevelWhereAShotScoresAndTheLevelIsWon()
    {
        Host.Setup(System.IO.Directory.CreateTempSubdirectory("start").FullName);
        Host.Boot();
        Assert.True(Host.RunUntil(() => GameController.instance != null || MapController.instance != null, 900));
        Assert.Equal("GameLandscape", SceneManager.GetActiveScene().name);
        Assert.Equal("Level_Intro", Level.Instance.SelectedLevel.name);

        // The score when the first ball is gone.
        int first = -1;
        Callback<Ball, bool> died = (ball, normal) => first = first < 0 ? GameController.instance.scoreManager.Score : first;
        Messenger.AddListener("BallDied", died);
        string result = Player.PlayLevel(10);
        Messenger.RemoveListener("BallDied", died);
        Assert.InRange(first, 1, int.MaxValue);
        Assert.StartsWith("won", result);
        Assert.True(GameController.instance.GameWon);
        Assert.NotNull(Object.FindObjectOfType<LevelPopoverLandscape>());
        Assert.Empty(Engine.exceptions);
    }
}
