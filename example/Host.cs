// The host's part: data folder, build scene list, scene builders and prefabs, frames and clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Setup resets the engine, points the persistent data path at dataDir and clears the game's
    /// statics. It then fixes the build scene list, with "Boot" at index 0 and the level scenes
    /// after the four fixed ones. Finally it registers every scene builder and prefab factory. Call
    /// it before Boot, because Boot loads by build index.
    /// </summary>
    public static void Setup(string dataDir)
    {
        Engine.Reset();
        Application.SetPersistentDataPath(dataDir);
        ResetStatics();
        List<string> scenes = new List<string> { "Boot", "Castle_Zone_Water", "GameLandscape", "BufferScene" };
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "LevelsData.json"));
        // The level scene names are the top-level keys of LevelsData.json, in the order the parsed
        // dictionary gives them. If the file's top-level value is not a JSON object, the cast
        // throws and Setup stops before any builder is registered.
        scenes.AddRange(((Dictionary<string, object>)MiniJSON.Json.Deserialize(json)).Keys);
        SceneManager.SetBuildScenes(scenes.ToArray());
        SceneManager.RegisterSceneBuilder("Boot", BootScene.Build);
        SceneManager.RegisterSceneBuilder("BufferScene", BufferScene.Build);
        SceneManager.RegisterSceneBuilder("Castle_Zone_Water", MapScene.Build);
        GameScene.Register();
        LevelScenes.Register();
        MapPrefabs.Register();
        GamePrefabs.Register();
    }

    // The game's static state that a run changes, back at the value a fresh process starts with.
    static void ResetStatics()
    {
        // The listeners of the objects just destroyed; the services' permanent ones stay.
        Messenger.Cleanup();
        CoverCameraAnimation.firstRun = CoverCameraAnimation.inCover = CoverCameraAnimation.printBtn = true;
        CoverCameraAnimation.transitioning = false;
        MapController.comingFromLevelZero = MapController.levelSummaryClosedWithCloseBtn = false;
        MenuController.menuShowed = LevelPopover.popUpOverlayed = AnalyticsManager.mainLoading = false;
        AnalyticsManager.gameStartCounter = Level.lastPlayedLevelCodifiedIndex = 0;
        SpecialOffer.currentSpecialOffer = null;
        FacebookSession.SignOut();
        LevelButton.selectedLevelIndex = default(Level.LevelIndex);
        GameController.playWithSnowgies = GameController.consumeSnowgies = GameController.generateLevelWithoutWaiting = false;
        GameController.startingPowerUps.Clear();
        PowerUpButton.buttonsDeactivated = true;
        PowerUpButton.oneButtonActiveAtThisTime = false;
        SetStatic(typeof(SaveManager), "_frozenUser", null);
        SetStatic(typeof(Level), "instance", null);
        SetStatic(typeof(GameController), "attemptsNeeded", 0);
        SetStatic(typeof(GameController), "lastLevelCodifiedNumber", -1);
        SetStatic(typeof(GameMode), "_gameWon", false);
    }

    /// <summary>
    /// Sets a static field found by name, whether public or not, for fields the game keeps private.
    /// </summary>
    static void SetStatic(Type type, string field, object value)
    {
        // If the name is misspelled, GetField returns null and SetValue throws
        // NullReferenceException. A value that doesn't fit the field's type throws
        // ArgumentException instead, so "attemptsNeeded" needs an int such as 0 rather than 0L.
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static void Boot()
    {
        // Index 0 is "Boot" only after Setup has built the scene list.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Checks done before each frame and runs at most maxFrames frames, then returns done()'s final
    /// answer. With maxFrames 3 and a condition that never holds, three frames run and done is
    /// called four times. If done already holds, no frame runs.
    /// </summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Engine.RunFrame();
        }
        return done();
    }

    /// <summary>
    /// Invokes the listeners directly, without the pointer events or interactable check a real tap
    /// goes through.
    /// </summary>
    public static void Click(Button button)
    {
        Log("click " + button.name);
        button.onClick.Invoke();
    }

    public static void Log(string line)
    {
        Console.WriteLine("[host] " + line);
    }
}
