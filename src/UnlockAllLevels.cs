/*
 * Provides debug actions that unlock levels, wipe the user's saved data, or reload the current
 * scene. Unlocking writes the top score and 3 stars for the chosen levels, saves the user and then
 * reloads. Deleting clears PlayerPrefs and every file in the persistent data folder, then asks the
 * SaveManager to delete the user before broadcasting restart messages.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System.IO;
using System;
using UnityEngine.SceneManagement;

public class UnlockAllLevels : DebugElement
{

	public Text upTo;

	public void UnlockLevels() {
		bool unlockAll = false;
		
		int upToNumber = 0;

		if (upTo != null)
		{
			// Text that is not a number gives 0, and with 0 every level is skipped.
			if(!int.TryParse(upTo.text, out upToNumber))
				upToNumber = 0;
		}
		else 
		{
			// unlock all
			unlockAll = true;
			// With no input field every level is unlocked, on every branch, and the coins are set
			// to 9999.
			Singleton<SaveManager>.Instance.User.Coins = 9999;
		}

		foreach(KeyValuePair<Level.LevelIndex, LevelData> levelData in Level.Instance.levelsData) {

			if (!unlockAll)
			{
				// ignore branches
				if (levelData.Key.Branch != 0)
				{
					continue;
				}
				
				// Only levels on branch 0 with a number below upToNumber - 1 are unlocked; an
				// input of 5 unlocks numbers up to 3.
				if (levelData.Key.Number >= upToNumber - 1)
				{
					continue;
				}
			}
		
			// set the 3 star score
			Singleton<SaveManager>.Instance.User.SetScore(levelData.Key.CodifiedIndex, levelData.Value.scores[levelData.Value.scores.Length - 1]);
			Singleton<SaveManager>.Instance.User.SetStar(levelData.Key.CodifiedIndex, 3);
		}

		Singleton<SaveManager>.Instance.SaveUser(null);
		ReloadScene();
	}

	public void DeleteUser()
	{
		PlayerPrefs.DeleteAll();
		// Directory.GetFiles lists only the top-level files, so subfolders are left in place.
		foreach (string file in Directory.GetFiles(Application.persistentDataPath)) 
		{ 
			File.Delete(file); 
		}


		Singleton<SaveManager>.Instance.DeleteUser(() => {
			Messenger.Broadcast("UserProgresUpdated");

			Messenger.Broadcast("ShowRestartApp");

		});
	}

	public void ReloadScene()
	{
		Level.Instance.ReloadLevelsInfo();
		// Level data is reloaded before the scene restarts, so the new scene reads the new
		// progress.
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}
	
	private static Action sl;
}
