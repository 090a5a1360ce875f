using System;
using System.IO;
using UnityEngine;
using Xunit;

static class Fresh
{
    // A fresh install: an empty data folder, the bundled config and a new anonymous user.
    public static FrozenUser User()
    {
        Engine.Reset();
        Application.SetPersistentDataPath(Directory.CreateTempSubdirectory("shop").FullName);
        return Load();
    }

    // The app started again on the same data folder: the user as it was saved.
    public static FrozenUser Load()
    {
        Engine.Reset();
        AppConfig.Instance.LoadConfig();
        SaveManager.Instance.User = null;
        SaveManager.Instance.Init();
        return SaveManager.Instance.User;
    }
}

public class ShopTests
{
    [Fact]
    public void ALostLifeComesBackThirtyMinutesAfterTheSavedTime()
    {
        Fresh.User();
        LivesSystem.HasInfiteLivesForever = false;
        try
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            Assert.Equal(4, lives.Lives);
            lives.WaitTime = lives.TimeSeconds() - 1790;
            Engine.RunSeconds(2);
            Assert.Equal(4, lives.Lives);

            lives.WaitTime = lives.TimeSeconds() - 1800;
            Engine.RunSeconds(2);
            Assert.Equal(5, Fresh.Load().Lives);
        }
        finally
        {
            LivesSystem.HasInfiteLivesForever = true;
        }
    }

    [Fact]
    public void LivesComingBackAfterALongWaitStopAtFive()
    {
        Fresh.User();
        LivesSystem.HasInfiteLivesForever = false;
        try
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            lives.LoseLive();
            lives.LoseLive();
            lives.WaitTime = lives.TimeSeconds() - 10 * 1800;
            Engine.RunSeconds(2);
            Assert.Equal(5, lives.Lives);
        }
        finally
        {
            LivesSystem.HasInfiteLivesForever = true;
        }
    }

    [Fact]
    public void InfiniteLivesKeepEveryLifeUntilTheyExpire()
    {
        Fresh.User();
        LivesSystem.HasInfiteLivesForever = false;
        try
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            lives.GiveInfiniteLives(1);
            Assert.Equal(5, lives.Lives);
            lives.LoseLive();
            Assert.Equal(5, lives.Lives);

            PlayerPrefs.SetInt("infinite_lives_expiration", AppConfig.Instance.TotalSecondsFromBaseDate - 1);
            lives.LoseLive();
            Assert.Equal(4, lives.Lives);
        }
        finally
        {
            LivesSystem.HasInfiteLivesForever = true;
        }
    }

    [Fact]
    public void TooFewCoinsShowTheMessageTakeNothingAndReportTheFailure()
    {
        FrozenUser user = Fresh.User();
        user.Coins = 99;
        string message = null;
        Callback<string, Action, Action> heard = (text, accept, cancel) => message = text;
        Messenger.AddListener("ShowConfirmationMessage", heard);
        try
        {
            bool done = false, failed = false;
            InAppsManager.Instance.BuyWithVirtualCoin("refillLives", id => done = true, () => failed = true);
            Assert.Equal("You don't have enough coins", message);
            Assert.False(done);
            Assert.True(failed);
            Assert.Equal(99, user.Coins);
        }
        finally
        {
            Messenger.RemoveListener("ShowConfirmationMessage", heard);
        }
    }
}
