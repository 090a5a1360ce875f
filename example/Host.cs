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
    public static void Setup(string dataDir)
    {
        Engine.Reset();
        Application.SetPersistentDataPath(dataDir);
        ResetStatics();
        List<string> scenes = new List<string> { "Boot", "Castle_Zone_Water", "GameLandscape", "BufferScene" };
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "LevelsData.json"));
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

    // Static state of the game that a fresh process starts with.
    static void ResetStatics()
    {
        CoverCameraAnimation.firstRun = true;
        CoverCameraAnimation.inCover = true;
        CoverCameraAnimation.printBtn = true;
        CoverCameraAnimation.transitioning = false;
        MapController.comingFromLevelZero = false;
        MapController.blockMapButtons = false;
        MapController.levelSummaryClosedWithCloseBtn = false;
        MenuController.menuShowed = false;
        LevelPopover.popUpOverlayed = false;
        SpecialOffer.currentSpecialOffer = null;
        SetStatic(typeof(SaveManager), "_frozenUser", null);
        SetStatic(typeof(Level), "instance", null);
        SetStatic(typeof(MapController), "indicatorPosition", null);
        SetStatic(typeof(MapController), "levelWon", null);
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static void Boot()
    {
        SceneManager.LoadScene(0);
    }

    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Engine.RunFrame();
        }
        return done();
    }

    public static void Click(Button button)
    {
        Log("click " + button.name);
        button.onClick.Invoke();
    }

    public static void Log(string line)
    {
        Console.WriteLine("[host] " + line);
    }

    public static GameObject Make(string name, Transform parent = null, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        if (tag != null)
        {
            go.tag = tag;
        }
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }
}
