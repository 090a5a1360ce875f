/*
 * Tests for the shop map's wheel, chest and roadblock. Each one installs and opens a map, or loads
 * a save through ShopSave, drives the real components, and checks their UI state and the user's
 * counters. Time is simulated by moving stored timestamps backwards relative to
 * AppConfig.Instance.TotalSecondsFromBaseDate, not by waiting. Reopening the map or calling
 * ShopSave.Load checks that changes were saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WheelTests
{
    [Fact]
    public void TheWheelButtonCountsDownAndItsFreeSpinGivesTheKeysThatOpenTheChest()
    {
        ShopMap.Open(ShopMap.Install(8));
        WheelButton button = UnityEngine.Object.FindObjectOfType<WheelButton>();
        // Runs the engine for a little over a second so the button can refresh its label before
        // the asserts.
        Engine.RunSeconds(1.1f);
        Assert.Equal("FREE", button.numSpinsText.text);
        Assert.True(button.SignFree.activeSelf);

        button.ShowOakenPopover();
        OakenPopover oaken = ShopMap.Showed<OakenPopover>();
        oaken.Spin();
        Assert.Equal("+15", oaken.rewardText.text);
        Assert.False(oaken.spinButton.interactable);
        FrozenUser user = SaveManager.Instance.User;
        // Sets the last spin so that 3725 seconds of the wait remain. 3725 s is 1 h, 2 m and 5 s,
        // so the label starts with "1h 2m ".
        user.WheelTime = AppConfig.Instance.TotalSecondsFromBaseDate - (WheelManager.Instance.SpinWaitTime - 3725);
        Engine.RunSeconds(1.1f);
        Assert.StartsWith("1h 2m ", button.numSpinsText.text);
        Assert.True(button.SignLocked.activeSelf);

        oaken.OpenChest();
        // The chest is opened after the spin's "+15", and the user is expected to end with 5 keys,
        // also after reloading the save.
        Assert.Equal(5, user.Keys);
        Assert.StartsWith("+", oaken.rewardText.text);
        Assert.Equal(5, ShopSave.Load().Keys);
    }

    [Fact]
    public void ASpinIsBoughtWithCoinsButAnUnwatchedVideoGivesNone()
    {
        ShopMap.Open(ShopMap.Install(8));
        FrozenUser user = SaveManager.Instance.User;
        // A spin time of now means the free spin is still waiting, so the popover shows the coin
        // purchase instead.
        user.WheelTime = AppConfig.Instance.TotalSecondsFromBaseDate;
        UnityEngine.Object.FindObjectOfType<WheelButton>().ShowOakenPopover();
        OakenPopover oaken = ShopMap.Showed<OakenPopover>();
        Assert.True(oaken.buySpinButton.activeSelf);
        Assert.Equal("50", oaken.buySpinPriceText.text);

        // Without a finished video no spin is granted.
        oaken.WatchVideo();
        Assert.False(WheelManager.Instance.SpinAvailable);
        oaken.BuySpin();
        // A 50-coin purchase leaves 450, and the reload at the end shows that the charge was
        // saved.
        Assert.Equal(450, user.Coins);
        Assert.True(oaken.spinButton.interactable);
        oaken.Spin();
        Assert.False(WheelManager.Instance.SpinAvailable);
        Assert.Equal(450, ShopSave.Load().Coins);
    }

    [Fact]
    public void AChestWhoseLevelIsDoneOpensAndItsRewardsAreCollectedOnce()
    {
        // The two extra arguments to Install are passed as given; this map has a chest that can be
        // opened.
        string dir = ShopMap.Install(6, false, (0, 5));
        ShopMap.Open(dir);
        TreasureChest chest = UnityEngine.Object.FindObjectOfType<TreasureChest>();
        Assert.True(chest.OnClick(true));
        TreasureChestController panel = TreasureChestController.instance;
        Assert.True(Host.RunUntil(() => panel.Treasure.activeSelf, 300));
        Assert.Equal("You found 100 coins!", panel.Message.text);
        Assert.Equal(1, panel.Anim2Left.transform.childCount);
        Assert.Equal(1, panel.Anim2Right.transform.childCount);

        panel.Collect();
        // The second Collect is expected to add nothing: coins rise only by the single 100-coin
        // reward.
        panel.Collect();
        FrozenUser user = SaveManager.Instance.User;
        Assert.Equal(600, user.Coins);
        Assert.Equal(4, user.SuperAimPowerUps);
        Assert.True(Host.RunUntil(() => !panel.Treasure.activeSelf && !MapController.blockMapButtons, 300));

        ShopMap.Open(dir);
        chest = UnityEngine.Object.FindObjectOfType<TreasureChest>();
        // After reopening the same install, the opened chest refuses a click and no coins are
        // added.
        Assert.False(chest.OnClick(true));
        Assert.Equal(600, SaveManager.Instance.User.Coins);
    }

    [Fact]
    public void ARoadblockUnlocksWhenItsHoursHavePassedSinceItWasReached()
    {
        string dir = ShopMap.Install(11);
        ShopMap.Open(dir);
        RoadblockPedestal pedestal = UnityEngine.Object.FindObjectOfType<RoadblockPedestal>();
        int reached = SaveManager.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1);
        // Reaching the roadblock stores the current time, so it can only be a few seconds old.
        Assert.InRange(AppConfig.Instance.TotalSecondsFromBaseDate - reached, 0, 5);
        Assert.True(pedestal.OnClick(false));
        RoadblockPopover popover = ShopMap.Showed<RoadblockPopover>();
        Assert.True(popover.waitingPanel.activeSelf);
        Assert.False(popover.unlockButton.activeSelf);
        popover.Close();

        FrozenUser user = ShopSave.Load();
        Assert.Equal(reached, user.GetIntProgressPref("RoadblockWaitTime", -1));
        // Moving the stored time back by 86400 s (one day) makes the wait count as passed when the
        // map reopens.
        user.SetIntProgressPref("RoadblockWaitTime", reached - 24 * 3600);
        SaveManager.Instance.SaveUser();
        ShopMap.Open(dir);
        popover = ShopMap.Showed<RoadblockPopover>();
        Assert.True(popover.unlockButton.activeSelf);
        popover.Unlock();
        Assert.Null(MapController.NextRoadblock);
        Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<RoadblockPedestal>() == null, 300));
        // Unlocking removes the pedestal and brings up level 12 on branch 0.
        Assert.True(Host.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<LevelButton>(), b => b.number == 12 && b.branch == 0), 300));
        Assert.Equal(1, ShopSave.Load().GetIntProgressPref("roadblock_unlocked_1", 0));
    }

    [Fact]
    public void TheFreeSpinComesOncePerWaitAndLaterSpinsUseTheNextTier()
    {
        ShopSave.User();
        WheelManager.Instance.Spin();
        // A second spin right after the free one returns 0, because the wait has not passed.
        Assert.Equal(0, WheelManager.Instance.Spin());

        ShopSave.Load();
        WheelManager wheel = WheelManager.Instance;
        var tier1 = new List<int> { 3, 5, 10 };
        UnityEngine.Random.InitState(1);
        for (int i = 0; i < 20; i++)
        {
            // Moving WheelTime back by one full wait before each spin makes every spin available.
            // The results must then come from the tier {3, 5, 10}.
            SaveManager.Instance.User.WheelTime -= wheel.SpinWaitTime;
            Assert.Contains(wheel.Spin(), tier1);
        }
    }

    [Fact]
    public void AChestNeedsItsKeysAndGivesOneRewardByItsChances()
    {
        FrozenUser user = ShopSave.User();
        WheelManager wheel = WheelManager.Instance;
        user.Keys = 9;
        // Nine keys are not enough for "gold": nothing is returned and no key is spent.
        Assert.Null(wheel.OpenChest("gold"));
        Assert.Equal(9, user.Keys);

        var counts = new Dictionary<string, int> { { "Coins", 0 }, { "SuperAimPowerUps", 0 }, { "InfiniteLives", 0 } };
        // A fixed seed makes the 200 draws repeatable.
        UnityEngine.Random.InitState(2);
        for (int i = 0; i < 200; i++)
        {
            user.Keys = 10;
            int coins = user.Coins, aims = user.SuperAimPowerUps;
            WheelChestElem elem = wheel.OpenChest("gold");
            counts[elem.Elem]++;
            // Ten keys open the chest and all ten are spent. Only the drawn reward's counter
            // changes.
            Assert.Equal(0, user.Keys);
            Assert.Equal(coins + (elem.Elem == "Coins" ? 100 : 0), user.Coins);
            Assert.Equal(aims + (elem.Elem == "SuperAimPowerUps" ? 1 : 0), user.SuperAimPowerUps);
        }
        // The ranges centre on 100, 60 and 40 of the 200 opens.
        Assert.InRange(counts["Coins"], 80, 120);
        Assert.InRange(counts["SuperAimPowerUps"], 40, 80);
        Assert.InRange(counts["InfiniteLives"], 20, 60);
        Assert.Equal(user.Coins, ShopSave.Load().Coins);
    }
}
