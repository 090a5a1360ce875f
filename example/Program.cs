// The start: plays the host's part (data folder, scene list and scene builders, prefabs, input) and runs frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        Run(args); Run(args);
    }
    static void Run(string[] args)
    {
        Host.Setup(Directory.CreateTempSubdirectory("game").FullName);
        if (args.Length > 0) PlayerPrefs.SetInt("LevelZeroCompleted", 1);
        Host.Boot();
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "Castle_Zone_Water", 600);
        Host.Log("scene " + SceneManager.GetActiveScene().name);
        if (args.Length > 1)
        {
            MapController.comingFromLevelZero = true;
            CoverCameraAnimation.firstRun = false;
            Level.Instance.SelectedLevel = Level.Instance.GetLevel(1, -2);
            Overlay.Instance.LoadLevel("Castle_Zone_Water", GameObject.Find("MapUI"));
            Host.RunUntil(() => SceneManager.GetActiveScene().name == "BufferScene", 600);
            Host.Log("scene " + SceneManager.GetActiveScene().name);
            Host.RunUntil(() => SceneManager.GetActiveScene().name == "Castle_Zone_Water", 600);
            Host.Log("scene " + SceneManager.GetActiveScene().name);
        }
        if (args.Length == 1) { Engine.RunSeconds(1); Host.Click(GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>()); }
        Engine.RunSeconds(8);
        Host.Log("menu " + MenuController.menuShowed + " overlay " + Overlay.Instance.IsShowed);
        LevelPopoverMap pop = UIController.Instance.levelPopover as LevelPopoverMap; if (pop != null) Host.Log("popover " + pop.gameObject.activeSelf + " " + pop.levelName.text + " / " + pop.objetiveMessage.text);
        foreach (LevelButton b in UnityEngine.Object.FindObjectsOfType<LevelButton>()) Host.Log(b.number + "/" + b.branch + " " + b.activeObject.activeSelf);
        Host.Log("exceptions " + Engine.exceptions.Count);
    }
}
