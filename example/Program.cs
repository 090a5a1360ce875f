// The start: boots a fresh install from scene 0, plays the first level to its end and goes back to the map.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.Setup(Directory.CreateTempSubdirectory("game").FullName);
        Host.Boot();
        Host.RunUntil(() => GameController.instance != null || MapController.instance != null, 900);
        Host.Log("scene " + SceneManager.GetActiveScene().name + ", level " + Level.Instance.SelectedLevel.name);
        Host.Log(Player.PlayLevel(10));
        // A win continues to the map; after a loss, continue would retry, so the result screen is closed.
        LevelPopoverLandscape result = Object.FindObjectOfType<LevelPopoverLandscape>();
        if (result == null)
        {
            return 1;
        }
        Host.Click(GameMode.GameWon() ? result.continueButton : result.closeButton.GetComponent<Button>());
        bool map = Host.RunUntil(() => SceneManager.GetActiveScene().name == "Castle_Zone_Water" && MenuController.menuShowed, 900);
        Host.Log("scene " + SceneManager.GetActiveScene().name + ", coins " + SaveManager.Instance.User.Coins + ", lives " + LivesSystem.Instance.Lives);
        // The map opens with its intro, which ends on the next level's summary.
        map = map && Host.RunUntil(() => UIController.Instance.levelPopover.IsShowed, 600);
        Host.Log("next: " + ((LevelPopoverMap)UIController.Instance.levelPopover).levelName.text + ", exceptions " + Engine.exceptions.Count);
        return map && Engine.exceptions.Count == 0 ? 0 : 1;
    }
}
