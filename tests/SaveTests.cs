/*
 * Checks that saving on an empty folder creates an anonymous user with its own data file, and that
 * saved coins come back after a new init. The assembly attribute makes every test run one at a
 * time, as they share static singletons and preferences.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests
{
    [Fact]
    public void InitOnAnEmptyFolderCreatesTheAnonymousUserAndSavedCoinsComeBack()
    {
        // A new temporary folder makes this the first run, with no save to read.
        string dir = Directory.CreateTempSubdirectory("save").FullName;
        Host.Setup(dir);
        SaveManager.Instance.Init();

        FrozenUser user = SaveManager.Instance.User;
        Assert.Equal("Anonymous", user.FBUserID);
        // The anonymous user's data is written to disk by Init itself, before any SaveUser call.
        Assert.True(File.Exists(Path.Combine(dir, "UserData_Anonymous.dat")));

        user.Coins += 250;
        int coins = user.Coins;
        SaveManager.Instance.SaveUser();

        Host.Setup(dir);
        SaveManager.Instance.Init();
        // A new Init builds a new user object, so the coins can only come from the file.
        Assert.NotSame(user, SaveManager.Instance.User);
        Assert.Equal(coins, SaveManager.Instance.User.Coins);
    }
}
