/*
 * Checks lives, coins, in-app purchases and special offers against what is saved. ShopSave starts
 * a fresh install or reloads the save from the same data folder, so a test can compare live values
 * with persisted ones. ShopMap writes a save with chosen levels won, boots it to the map and plays
 * a main-branch level. WithLives turns off the test build's infinite lives for one body and
 * restores them after. In these tests a purchase is refused unless Billing.payNext is set first,
 * so both the refused and the paid path are checked.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class ShopSave
{
    // A fresh install: an empty data folder, the bundled config and a new anonymous user.
    public static FrozenUser User()
    {
        Engine.Reset();
        // The persistent data path is moved to a new temp folder after the reset and before Load
        // reads from it.
        Application.SetPersistentDataPath(Directory.CreateTempSubdirectory("shop").FullName);
        return Load();
    }

    // The app started again on the same data folder: the user as it was saved.
    public static FrozenUser Load()
    {
        // Reset, then the config, then a cleared user, so the user returned is the one Init sets
        // up from the data folder rather than the object the test changed in memory.
        Engine.Reset();
        AppConfig.Instance.LoadConfig();
        SaveManager.Instance.User = null;
        SaveManager.Instance.Init();
        return SaveManager.Instance.User;
    }
}

// A returning player's install booted into the map scene, through the start's scenes.
static class ShopMap
{
    // A data folder whose save has won the main branch's first levels and the given (number, branch) ones.
    public static string Install(int levels, bool offers = false, params (int number, int branch)[] more)
    {
        // Same start as Run.Install, but the save's scores are written straight through
        // SaveManager instead of by playing.
        string dir = Directory.CreateTempSubdirectory("map").FullName;
        Host.Setup(dir);
        PlayerPrefs.SetInt("LevelZeroCompleted", 1);
        // With offers=true the key stays unset and the map opens a special offer, as
        // SpecialOfferTests rely on.
        if (!offers)
        {
            PlayerPrefs.SetString("TimeWithoutSpecialOffers", DateTime.MaxValue.ToString());
        }
        // The config is loaded before Init so the user is set up with it.
        AppConfig.Instance.LoadConfig();
        SaveManager.Instance.Init();
        // Branch 0 indices 0 to levels-1 each get a score of 1000; for example Install(3) scores
        // indices 0, 1 and 2.
        for (int n = 0; n < levels; n++)
        {
            SaveManager.Instance.User.SetScore(new Level.LevelIndex(n, 0).CodifiedIndex, 1000);
        }
        foreach (var level in more)
        {
            SaveManager.Instance.User.SetScore(new Level.LevelIndex(level.number, level.branch).CodifiedIndex, 1000);
        }
        // Saving last puts the scores into the folder that Open will boot.
        SaveManager.Instance.SaveUser();
        return dir;
    }

    // Boots the install and leaves the cover for the map, as the player does with the cover's play button.
    public static void Open(string dir)
    {
        Host.Setup(dir);
        Host.Boot();
        // Unlike Run.Map this waits only for the map and the menu, not for pedestals, the cover
        // animation or the overlay.
        Assert.True(Host.RunUntil(() => MapController.instance != null, 900));
        Host.Click(GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>());
        Assert.True(Host.RunUntil(() => MenuController.menuShowed, 900));
    }

    // Opens a level of the main branch from its pedestal and plays it; returns when the cannon can shoot.
    public static void Play(int number)
    {
        foreach (LevelButton b in UnityEngine.Object.FindObjectsOfType<LevelButton>())
        {
            if (b.number == number && b.branch == 0)
            {
                b.OnClick(false);
            }
        }
        // Showed waits for the level popover rather than a fixed half-second.
        Showed<LevelPopoverMap>().PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 900));
        // Run.Ready waits for the board, follows the level's guide and checks it showed as
        // expected.
        Run.Ready();
    }

    /// <summary>
    /// Polls for up to 300 for a T that is found and showing; the lambda stores each find, so the
    /// last instance found is returned, and the assert names the type when none shows.
    /// </summary>
    public static T Showed<T>() where T : Popover
    {
        T popover = null;
        Host.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<T>()) != null && popover.IsShowed, 300);
        Assert.True(popover != null && popover.IsShowed, typeof(T).Name + " is not showing");
        return popover;
    }
}

public class ShopTests
{
    // The body run with lives counted, not the test build's infinite lives.
    static void WithLives(Action body)
    {
        LivesSystem.HasInfiteLivesForever = false;
        try
        {
            // The finally restores infinite lives even if the body throws, so later tests run with
            // the build's usual lives.
            body();
        }
        finally
        {
            LivesSystem.HasInfiteLivesForever = true;
        }
    }

    [Fact]
    public void TheFirstShotOfALevelCostsALife()
    {
        string dir = ShopMap.Install(3);
        WithLives(() =>
        {
            ShopMap.Open(dir);
            ShopMap.Play(4);
            // The first shot takes a life, five becoming four.
            Player.Shoot();
            // Waiting until no ball is alive lets the shot finish before lives are read.
            Assert.True(Host.RunUntil(() => GameController.instance.numBallsAlive == 0, 1500));
            Assert.Equal(4, LivesSystem.Instance.Lives);
            // A second shot costs no life; two balls are gone, eight left.
            Player.Shoot();
            Assert.True(Host.RunUntil(() => GameController.instance.numBallsAlive == 0, 1500));
            Assert.Equal(8, GameController.instance.cannon.RemainingBalls());
            Assert.Equal(4, LivesSystem.Instance.Lives);
            // The reload shows the spent life was saved, not only held in memory.
            Assert.Equal(4, ShopSave.Load().Lives);
        });
    }

    [Fact]
    public void MoreBallsAfterTheLastOneAreBoughtForTheConfigsDealPrice()
    {
        ShopMap.Open(ShopMap.Install(3));
        ShopMap.Play(4);
        GameController game = GameController.instance;
        // Shoots until the cannon is empty, capped at 40 shots; each shot gets five frames before
        // waiting for all balls to stop.
        for (int i = 0; i < 40 && game.cannon.RemainingBalls() > 0; i++)
        {
            Player.Shoot();
            Engine.RunFrames(5);
            Host.RunUntil(() => game.numBallsAlive == 0, 1500);
        }
        LevelPopoverLandscape offer = null;
        // Once the balls run out, the level popover is awaited until its buy-balls button shows.
        Assert.True(Host.RunUntil(() => (offer = UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>()) != null && offer.buyBallsButton.gameObject.activeSelf, 900));
        offer.BuyBallsButtonClicked();
        Engine.RunFrames(30);
        // The deal gives three balls; coins go from the fresh 500 to the saved 455, so it costs 45
        // in the shipped config.
        Assert.Equal(3, game.cannon.RemainingBalls());
        Assert.Equal(455, ShopSave.Load().Coins);
    }

    [Fact]
    public void ALostLifeComesBackThirtyMinutesAfterTheSavedTime()
    {
        // A fresh user is enough; no scene is booted.
        ShopSave.User();
        WithLives(() =>
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            Assert.Equal(4, lives.Lives);
            // 1790 seconds back is ten short of the 1800 a life takes, so after two more seconds
            // the count is still four.
            lives.WaitTime = lives.TimeSeconds() - 1790;
            Engine.RunSeconds(2);
            Assert.Equal(4, lives.Lives);

            // 1800 back makes the life due; after two seconds the saved user has five again.
            lives.WaitTime = lives.TimeSeconds() - 1800;
            Engine.RunSeconds(2);
            Assert.Equal(5, ShopSave.Load().Lives);
        });
    }

    [Fact]
    public void LivesComingBackAfterALongWaitStopAtFive()
    {
        ShopSave.User();
        WithLives(() =>
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            lives.LoseLive();
            lives.LoseLive();
            // Three losses leave two; ten intervals back would be enough for ten lives, but the
            // count stops at five.
            lives.WaitTime = lives.TimeSeconds() - 10 * 1800;
            Engine.RunSeconds(2);
            Assert.Equal(5, lives.Lives);
        });
    }

    [Fact]
    public void InfiniteLivesKeepEveryLifeUntilTheyExpire()
    {
        ShopSave.User();
        WithLives(() =>
        {
            LivesSystem lives = LivesSystem.Instance;
            lives.LoseLive();
            // Infinite lives give back the lost life at once, and a loss while they last takes
            // nothing.
            lives.GiveInfiniteLives(1);
            Assert.Equal(5, lives.Lives);
            lives.LoseLive();
            Assert.Equal(5, lives.Lives);

            // The expiry is stored in seconds from the config's base date; one second before now
            // ends the infinite lives, so the next loss counts: four.
            PlayerPrefs.SetInt("infinite_lives_expiration", AppConfig.Instance.TotalSecondsFromBaseDate - 1);
            lives.LoseLive();
            Assert.Equal(4, lives.Lives);
        });
    }

    [Fact]
    public void TheLivesLabelFollowsAndTheMenuPopoverRefillsLivesForTheConfigPrice()
    {
        string dir = ShopMap.Install(3);
        WithLives(() =>
        {
            ShopMap.Open(dir);
            LivesLabel label = UnityEngine.Object.FindObjectOfType<LivesLabel>();
            TMPro.TextMeshProUGUI text = label.GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("5", text.text);
            // The plus button shows only below full lives.
            Assert.False(label.plusBtn.activeSelf);
            LivesSystem.Instance.LoseLive();
            LivesSystem.Instance.LoseLive();
            Assert.Equal("3", text.text);
            Assert.True(label.plusBtn.activeSelf);

            ((MapUIController)UIController.Instance).LivesButtonClicked();
            LivesPopover popover = ShopMap.Showed<LivesPopover>();
            Assert.True(popover.refillButton.gameObject.activeSelf);
            // The refill costs 100 coins; 500 fresh coins minus 100 leaves the 400 read back from
            // the save.
            Assert.Equal("100", popover.priceTexts[0].text);
            popover.Buy("refillLives");
            // A paid refill closes the popover and the label goes back to five.
            Assert.False(popover.IsShowed);
            Assert.Equal("5", text.text);
            FrozenUser user = ShopSave.Load();
            Assert.Equal(400, user.Coins);
            Assert.Equal(5, user.Lives);
        });
    }

    [Fact]
    public void WithTooFewCoinsTheRefillShowsTheMessageAndCanBeTriedAgain()
    {
        string dir = ShopMap.Install(3);
        WithLives(() =>
        {
            ShopMap.Open(dir);
            FrozenUser user = SaveManager.Instance.User;
            // 99 is one coin short of the refill's price.
            user.Coins = 99;
            LivesSystem.Instance.LoseLive();
            ((MapUIController)UIController.Instance).LivesButtonClicked();
            LivesPopover popover = ShopMap.Showed<LivesPopover>();
            popover.Buy("refillLives");
            // The refusal shows the alert text and changes neither coins nor lives; the same
            // popover is then used for a second try.
            Assert.Equal("You don't have enough coins", UIController.Instance.alertsLoadingPopover.infoText.text);
            Assert.Equal(99, user.Coins);
            Assert.Equal(4, LivesSystem.Instance.Lives);

            // Exactly the price is enough and leaves zero coins.
            user.Coins = 100;
            popover.Buy("refillLives");
            Assert.Equal(0, user.Coins);
            Assert.Equal(5, LivesSystem.Instance.Lives);
        });
    }

    [Fact]
    public void TheCoinsShopListsThePacksAndAddsCoinsAndGiftsOnlyWhenPaid()
    {
        ShopMap.Open(ShopMap.Install(3));
        // The map menu's coins button opens the shop and sets the purchase context to the map
        // store.
        Host.Click(((MapUIController)UIController.Instance).menuController.CoinsBtn.GetComponent<Button>());
        CoinsPopover shop = UIController.Instance.coinsPopover;
        Assert.True(shop.IsShowed);
        Assert.Equal("main_map_store", InAppsManager.context);
        CoinsShopElement[] packs = shop.scrollContent.GetComponentsInChildren<CoinsShopElement>();
        // Three packs, listed in this order by in-app id.
        Assert.Equal(new[] { "coins_1", "coins_2", "coins_3" }, Array.ConvertAll(packs, p => p.inApp.id));

        // Without payNext the purchase is refused: a warning shows, the shop stays open and coins
        // stay at 500.
        packs[2].Buy();
        Assert.Contains("The purchase was not completed", shop.paymentsWarnings.text);
        Assert.True(shop.IsShowed);
        Assert.Equal(500, SaveManager.Instance.User.Coins);

        // payNext lets the next purchase go through.
        Billing.payNext = true;
        packs[2].Buy();
        Assert.False(shop.IsShowed);
        Assert.True(LivesSystem.Instance.HasInfiteLives);
        // The third pack also grants infinite lives, expiring about 7200 seconds past now; the
        // ten-second range allows for time run since the purchase.
        Assert.InRange(PlayerPrefs.GetInt("infinite_lives_expiration") - AppConfig.Instance.TotalSecondsFromBaseDate, 7190, 7200);
        // 4000 saved coins: the pack added 3500 to the fresh 500.
        Assert.Equal(4000, ShopSave.Load().Coins);
    }
}


public class SpecialOfferTests
{
    [Fact]
    public void TheMapOffersTheStarterPackWhichIsGrantedOnlyWhenPaid()
    {
        // With offers allowed and three levels won, the starter offer opens with the map; its id
        // is kept under CurrentSpecialOffer.
        ShopMap.Open(ShopMap.Install(3, true));
        SpecialOffersPopover offer = ShopMap.Showed<SpecialOffersPopover>();
        Assert.Equal("starter_offer", PlayerPrefs.GetString("CurrentSpecialOffer"));
        Assert.Equal("$1.99", offer.price.text);
        Assert.Equal(2, offer.itemsParent.childCount);

        FrozenUser user = SaveManager.Instance.User;
        // Unpaid, Buy leaves 500 coins and 3 super aims and the popover stays open.
        offer.Buy();
        Assert.Equal(500, user.Coins);
        Assert.Equal(3, user.SuperAimPowerUps);
        Assert.True(offer.IsShowed);

        Billing.payNext = true;
        // Paid, the offer adds 1000 coins and 2 super aims, closes, and clears the current offer
        // key.
        offer.Buy();
        Assert.False(offer.IsShowed);
        Assert.False(PlayerPrefs.HasKey("CurrentSpecialOffer"));
        user = ShopSave.Load();
        Assert.Equal(1500, user.Coins);
        Assert.Equal(5, user.SuperAimPowerUps);
        // No offer is selected right after the starter pack is bought.
        Assert.Null(SpecialOffer.SelectSpecialOffer());
    }

    [Fact]
    public void AtLevelEightTheLivesOfferWinsByPriorityAndExpiresAfterItsDay()
    {
        // With eight levels won the lives offer is the one chosen.
        ShopMap.Open(ShopMap.Install(8, true));
        SpecialOffersPopover offer = ShopMap.Showed<SpecialOffersPopover>();
        Assert.Equal("lives_offer", PlayerPrefs.GetString("CurrentSpecialOffer"));

        // The offer's start time is stored as a string under its id with InitTime appended.
        DateTime shown = DateTime.Parse(PlayerPrefs.GetString("lives_offerInitTime"));
        Assert.True(offer.limitedTime.activeSelf);
        // One day back makes the offer's time run out, so closing it clears the current offer.
        PlayerPrefs.SetString("lives_offerInitTime", shown.AddDays(-1).ToString());
        offer.Close(false);
        Assert.False(PlayerPrefs.HasKey("CurrentSpecialOffer"));
    }

    [Fact]
    public void AnOfferWithAStartTimeSavedWhereDatesAreWrittenWithDashesLoadsBackWhole()
    {
        // Saves and reloads an offer under a Dutch culture, whose dates use dashes, and checks
        // start time, duration and elements come back equal.
        ShopSave.User();
        SpecialOffer offer = AppConfig.Instance.SpecialOffers.Find(o => o.id == "lives_offer");
        offer.initTime = new DateTime(2026, 12, 13, 17, 15, 0);
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // The culture is swapped only for the save and parse and restored in finally.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("nl-NL");
        try
        {
            SpecialOffer.SaveCurrentSpecialOffer(offer);
            // The constructor parses the string SaveCurrentSpecialOffer wrote.
            SpecialOffer loaded = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
            Assert.Equal(offer.initTime, loaded.initTime);
            Assert.Equal(offer.duration, loaded.duration);
            Assert.Equal(offer.elements, loaded.elements);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
