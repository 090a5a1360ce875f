/*
 * Drives the settings popover through the real boot flow. Run prepares a temp data folder and
 * PlayerPrefs for a returning player, boots that install to the map past the cover, and can open a
 * main-branch level and wait until it can shoot. SettingsTests opens the settings from the map or
 * from a level. It checks the sound switches, the about and how-to-play popovers, the map's
 * back-key quit prompt, in-game retry and giving up, and the hidden recording panel. Calling
 * Run.Map twice on the folder from Run.Install acts as a relaunch on the same save.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A returning player's run through the start's scenes: the map past its cover, a level of the main branch.
public static class Run
{
    /// <summary>
    /// Makes a new temp folder and points the host at it before any prefs are written, so the prefs
    /// belong to that install; the returned path lets Map boot the same install again later.
    /// </summary>
    public static string Install()
    {
        string dir = Directory.CreateTempSubdirectory("s2").FullName;
        Host.Setup(dir);
        // Marks the intro level as done so boot goes to the map; without this key (as in
        // StartTests and the funnel guide test) a boot lands in the intro level instead.
        PlayerPrefs.SetInt("LevelZeroCompleted", 1);
        PlayerPrefs.SetInt("ActualSegment", 3);
        // A far-future value under this key keeps special offers from opening on the map;
        // ShopMap.Install writes a similar value unless a test wants offers.
        PlayerPrefs.SetString("TimeWithoutSpecialOffers", "9999-12-31");
        return dir;
    }

    /// <summary>
    /// Boots an install to the map and presses the cover's play button; with no folder a new
    /// install is made.
    /// </summary>
    public static void Map(string dir = null)
    {
        if (dir == null)
        {
            dir = Install();
        }
        // Setup runs again even right after Install, so a second call on the same folder behaves
        // as a relaunch on whatever the first run saved.
        Host.Setup(dir);
        Host.Boot();
        // The result of RunUntil is asserted so a stuck boot fails here, within the limit of 900,
        // rather than at a later step.
        Assert.True(Host.RunUntil(() => MapController.instance != null && Object.FindObjectOfType<LevelButton>() != null, 900));
        Host.Click(GameObject.Find("PlayButton").GetComponent<Button>());
        // The map counts as usable only when the menu is in, the cover animation has left the
        // cover and no overlay covers the screen; tests tap UI right after this.
        Assert.True(Host.RunUntil(() => MenuController.menuShowed && !CoverCameraAnimation.inCover && !Overlay.Instance.IsShowed, 900));
    }

    /// <summary>
    /// Clicks every branch-0 pedestal with the given number, so bonus-branch pedestals sharing the
    /// number are skipped, then presses play in the popover that opens and waits for the game.
    /// </summary>
    public static GameController Play(int number)
    {
        foreach (LevelButton b in Object.FindObjectsOfType<LevelButton>())
        {
            if (b.number == number && b.branch == 0)
            {
                b.OnClick(false);
            }
        }
        // Half a second lets the level popover show before its play button is pressed.
        Engine.RunSeconds(0.5f);
        ((LevelPopoverMap)UIController.Instance.levelPopover).PlayButtonClicked(false);
        Assert.True(Host.RunUntil(() => GameController.instance != null, 900));
        return Ready();
    }

    // Returns when the level's board is revealed, its guide followed, and the cannon can shoot.
    public static GameController Ready()
    {
        GameController game = GameController.instance;
        // The board is taken as loaded once a game mode exists and the Level-tagged object is
        // found, by name, as a child of the game controller.
        Assert.True(Host.RunUntil(() => game.gameMode != null && GameObject.FindWithTag("Level") != null && game.transform.Find(GameObject.FindWithTag("Level").name) != null, 900));
        Engine.RunFrames(15);
        Player.EndTransition();
        // Shooting needs a ball left, a first ball in the pool and no overlay in the way; the 300
        // limit is shorter than for scene loads.
        Assert.True(Host.RunUntil(() => game.cannon.RemainingBalls() > 0 && game.cannon.pool.GetFirstBall() != null && !Overlay.Instance.IsShowed, 300));
        Engine.RunFrames(90);
        // FollowGuide plays through any guide and counts its steps, so the assert ties
        // GuideExpected to what happened: a level with a guide must show at least one step, one
        // without must show none.
        Player.FollowGuide(true);
        Assert.Equal(GuideExpected(), Player.guideSteps > 0);
        return game;
    }

    // The level's guide shows from its start, unless it has none or is the snowgies' (which waits for them).
    public static bool GuideExpected()
    {
        // The tutorial is looked up by the selected level's codified index, the same key
        // TutorialTests use to check which shipped level has which guide.
        Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        // For example, level 2 gives TORCH and its guide is expected; level 7 gives SNOWGIES and
        // is not, since its guide waits for the snowgies.
        return tutorial != Tutorials.NONE && tutorial != Tutorials.SNOWGIES;
    }
}

/// <summary>
/// Each test boots its own install, so a setting changed in one, such as muted music, cannot reach
/// another.
/// </summary>
public class SettingsTests
{
    /// <summary>
    /// The cast only holds while the map scene's UI controller is active; one frame lets the
    /// popover show before IsShowed is asserted.
    /// </summary>
    static SettingsPopover OpenMapSettings()
    {
        ((MapUIController)UIController.Instance).SettingsButtonClicked();
        Engine.RunFrame();
        SettingsPopover settings = UIController.Instance.settingsPopover;
        Assert.True(settings.IsShowed);
        return settings;
    }

    /// <summary>
    /// Searches inactive children too; returns null when no switch has the type, and callers then
    /// fail on reading its image.
    /// </summary>
    static SoundSettings Switch(SettingsPopover settings, SoundSettings.SoundType type)
    {
        foreach (SoundSettings s in settings.GetComponentsInChildren<SoundSettings>(true))
        {
            if (s.soundType == type)
            {
                return s;
            }
        }
        return null;
    }

    [Fact]
    public void TheMusicAndSoundSwitchesMuteAndAreKeptForTheNextRun()
    {
        // The folder is kept so the second Map call can check what the first run saved.
        string dir = Run.Install();
        Run.Map(dir);
        SettingsPopover settings = OpenMapSettings();
        // On the map the settings have no quit button; inside a level it is shown.
        Assert.False(settings.quitButton.activeSelf);
        SoundSettings music = Switch(settings, SoundSettings.SoundType.music);
        SoundSettings fx = Switch(settings, SoundSettings.SoundType.fx);
        // A switch's image shows when its sound is off, so on a fresh install both start hidden.
        Assert.False(music._image.activeSelf || fx._image.activeSelf);

        music.TurnOnOffMusic();
        Assert.True(music._image.activeSelf && SoundManager.Instance.musicOff && SoundManager.Instance.audioMusic.mute);
        // Turning FX off also mutes the voice-over and the looping FX sources.
        fx.TurnOnOffSoundFX();
        Assert.True(fx._image.activeSelf && SoundManager.Instance.soundFxOff);
        Assert.True(SoundManager.Instance.audioVO.mute && SoundManager.Instance.audioFxLoop.mute);
        // FX are turned back on so the relaunch shows the two settings are kept apart: music off,
        // FX on.
        fx.TurnOnOffSoundFX();
        Assert.False(fx._image.activeSelf || SoundManager.Instance.audioVO.mute);

        // Relaunch on the same folder; the muted music must come back both in the sound manager
        // and in the switch images.
        Run.Map(dir);
        Assert.True(SoundManager.Instance.musicOff && SoundManager.Instance.audioMusic.mute);
        Assert.False(SoundManager.Instance.soundFxOff);
        settings = OpenMapSettings();
        Assert.True(Switch(settings, SoundSettings.SoundType.music)._image.activeSelf);
        Assert.False(Switch(settings, SoundSettings.SoundType.fx)._image.activeSelf);
    }

    [Fact]
    public void HowToPlayAndAboutWithTheBuildVersionOpenFromTheSettingsAndCloseBackToThem()
    {
        Run.Map();
        SettingsPopover settings = OpenMapSettings();
        // Opening About hides the settings and hiding About shows them again, as the asserts
        // around Hide check.
        settings.ShowAboutTheGamePopover();
        AboutTheGamePopover about = UIController.Instance.aboutTheGamePopover;
        Engine.RunFrame();
        Assert.True(about.IsShowed && !settings.IsShowed);
        // The about text is the build version with a "Version " prefix.
        Assert.Equal("Version " + BuildVersion.Version, about.buildText.text);
        about.Hide();
        Assert.True(settings.IsShowed && !about.IsShowed);

        // 1.1 seconds are run before and after opening How To Play so the popover switch has
        // played out before its state is checked.
        Engine.RunSeconds(1.1f);
        settings.ShowHowToPlayPopover();
        HowToPlayPopover howTo = UIController.Instance.howToPlayPopover;
        Engine.RunSeconds(1.1f);
        Assert.True(howTo.IsShowed && !settings.IsShowed);
        // Whole strings are compared, so a change to the numbers in them (20 tiles, 10 seconds, 3
        // ceiling hits) or to their wording fails here.
        Assert.Equal("Hit 20 tiles in one shot to get a score ball", howTo.multiplier1.text);
        Assert.Equal("Keep a ball moving for 10 seconds to make it grow", howTo.growing1.text);
        Assert.Equal("Hit the ceiling 3 times to get a double ball", howTo.double1.text);
        howTo.Hide();
        Assert.True(settings.IsShowed && !settings.quitButton.activeSelf);
        // The engine's exception list must be empty, so an error thrown during any frame of the
        // test fails it.
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheMapsBackKeyAsksBeforeQuittingAndASecondBackKeyCancels()
    {
        Run.Map();
        // The finally clears quitRequested even if an assert fails, so the flag cannot stay set
        // for later tests.
        try
        {
            // Escape is the back key; on the map the first press opens the quit popover with an
            // overlay.
            Input.PressKey(KeyCode.Escape);
            Engine.RunFrame();
            QuitPopover quit = ((MapUIController)UIController.Instance).quitPopover;
            Assert.True(quit.IsShowed && Overlay.Instance.IsShowed);
            // The test keeps running after Quit; the request is seen only through
            // Application.quitRequested.
            quit.Quit();
            Assert.True(Application.quitRequested);

            // The flag is cleared so the next checks show that a second Escape closes the popover
            // without a quit request.
            Application.quitRequested = false;
            Input.PressKey(KeyCode.Escape);
            Engine.RunFrame();
            Assert.False(quit.IsShowed);
            // The overlay is awaited, not checked at once, because it is still showing one frame
            // after the popover closes.
            Assert.True(Host.RunUntil(() => !Overlay.Instance.IsShowed, 300));
            Assert.False(Application.quitRequested);
        }
        finally
        {
            Application.quitRequested = false;
        }
    }

    [Fact]
    public void InGameTheSettingsShowTheLevelRetryReloadsItAndGivingUpAfterAShotAsksAndGoesToTheMap()
    {
        // With level 1 won in the save, level 2 can be opened from the map.
        string dir = MapRun.Install(MapRun.Won(1));
        Run.Map(dir);
        GameController game = Run.Play(2);
        GameUIController ui = (GameUIController)UIController.Instance;
        Host.Click(ui.settingsButton);
        SettingsPopover settings = ui.settingsPopover;
        Assert.True(settings.IsShowed);
        // The settings show level 2's name and objective as shipped.
        Assert.Equal("Level 2", settings.levelName.text);
        Assert.Equal("Put out all the torches", settings.objetiveText.text);
        Assert.True(settings.quitButton.activeSelf && settings.retryButton.activeSelf);

        // Retry reloads the level; waiting for an instance other than the old one tells the new
        // game apart from the one already running.
        Host.Click(settings.retryButton.GetComponent<Button>());
        Engine.RunFrame();
        Assert.True(Host.RunUntil(() => GameController.instance != null && GameController.instance != game, 600));
        // Ready runs again on the new game, which is still main branch level 2.
        game = Run.Ready();
        Assert.Equal("Level_B0_2", Level.Instance.SelectedLevel.name);

        // With lives counted, giving up after a shot asks first and leaves with the life spent.
        LivesSystem.HasInfiteLivesForever = false;
        // The test build has infinite lives; they are turned off here and turned back on in
        // finally whatever happens.
        try
        {
            // The first shot of the level takes a life, five becoming four.
            Player.Shoot();
            Assert.Equal(4, LivesSystem.Instance.Lives);
            ui = (GameUIController)UIController.Instance;
            Host.Click(ui.settingsButton);
            // Quitting after a shot does not leave at once; it opens an alert asking to confirm.
            Host.Click(ui.settingsPopover.quitButton.GetComponent<Button>());
            AlertsLoadingPopover alert = ui.alertsLoadingPopover;
            Assert.True(alert.IsShowed);
            Assert.Equal("Exit the level? You will lose a life.", alert.infoText.text);
            alert.Accept();
            Assert.True(Host.RunUntil(() => MapController.instance != null, 900));
            // Leaving takes no second life: the count is still the four left by the shot.
            Assert.Equal(4, LivesSystem.Instance.Lives);
        }
        finally
        {
            LivesSystem.HasInfiteLivesForever = true;
        }
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ScreenRecordingIsNotAvailableSoItsPanelStaysHiddenAndTheRecordButtonDoesNothing()
    {
        Run.Map();
        GameController game = Run.Play(1);
        GameUIController ui = (GameUIController)UIController.Instance;
        Host.Click(ui.settingsButton);
        SettingsPopover settings = ui.settingsPopover;
        // The recording panel is hidden, and ToggleRecording neither shows its popup nor sets the
        // game's recording flag.
        Assert.False(settings.replayKitPanel.activeSelf);
        settings.ToggleRecording();
        Assert.False(settings.replayKitPopup.activeSelf || game.recording);
    }
}
