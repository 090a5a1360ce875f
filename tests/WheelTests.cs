using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WheelTests
{
    [Fact]
    public void TheFreeSpinComesOncePerWaitAndLaterSpinsUseTheNextTier()
    {
        FrozenUser user = Fresh.User();
        WheelManager wheel = WheelManager.Instance;
        Assert.Equal(15, wheel.Spin());
        Assert.Equal(0, wheel.Spin());
        Assert.Equal(15, Fresh.Load().Keys);

        var tier1 = new List<int> { 3, 5, 10 };
        Random.InitState(1);
        for (int i = 0; i < 20; i++)
        {
            SaveManager.Instance.User.WheelTime -= wheel.SpinWaitTime;
            Assert.Contains(wheel.Spin(), tier1);
        }
    }

    [Fact]
    public void AChestNeedsItsKeysAndGivesOneRewardByItsChances()
    {
        FrozenUser user = Fresh.User();
        WheelManager wheel = WheelManager.Instance;
        user.Keys = 9;
        Assert.Null(wheel.OpenChest("gold"));
        Assert.Equal(9, user.Keys);

        var counts = new Dictionary<string, int> { { "Coins", 0 }, { "SuperAimPowerUps", 0 }, { "InfiniteLives", 0 } };
        Random.InitState(2);
        for (int i = 0; i < 200; i++)
        {
            user.Keys = 10;
            int coins = user.Coins, aims = user.SuperAimPowerUps;
            WheelChestElem elem = wheel.OpenChest("gold");
            counts[elem.Elem]++;
            Assert.Equal(0, user.Keys);
            Assert.Equal(coins + (elem.Elem == "Coins" ? 100 : 0), user.Coins);
            Assert.Equal(aims + (elem.Elem == "SuperAimPowerUps" ? 1 : 0), user.SuperAimPowerUps);
        }
        Assert.InRange(counts["Coins"], 80, 120);
        Assert.InRange(counts["SuperAimPowerUps"], 40, 80);
        Assert.InRange(counts["InfiniteLives"], 20, 60);
        Assert.Equal(user.Coins, Fresh.Load().Coins);
    }
}
