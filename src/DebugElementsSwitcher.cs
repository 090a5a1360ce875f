/*
 * Toggles debug mode. Each click flips DebugElement.debugEnabled and applies the new value to
 * every DebugElement. When debug is turned on, it also creates a DebugConsole object if no
 * DebugScreen exists yet.
 */
using ElmeNex.Core.Console;
using UnityEngine;

public class DebugElementsSwitcher: MonoBehaviour
{
	public void Awake ()
	{
		// Hide the switcher when the debug button is not shown.
		if (DebugElement.showDebugButton == false) {
			gameObject.SetActive (false);
		}

	}

	public void EnableDebugButtonClicked ()
	{
		DebugElement.debugEnabled = !DebugElement.debugEnabled;
		// FindObjectsOfTypeAll also returns inactive objects, which is the state hidden debug
		// elements are in, so they can be switched back on.
		Object[] debugGameObjects = Resources.FindObjectsOfTypeAll (typeof(DebugElement));

		foreach (DebugElement script in debugGameObjects) {
			script.gameObject.SetActive (DebugElement.debugEnabled);
		}

		if (DebugElement.debugEnabled) {
			if (FindObjectOfType (typeof(DebugScreen)) == null) {
				GameObject debugConsole = new GameObject ();
				debugConsole.name = "DebugConsole";
				debugConsole.AddComponent<DebugScreen> ();
				// The added DebugElement makes the console hide along with the other elements when
				// debug is switched off.
				debugConsole.AddComponent<DebugElement> ();
			}
		}

	}

}
