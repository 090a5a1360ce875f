/*
 * Each Switch call flips one shared flag and applies it to every listed object, so the first call
 * deactivates them all.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;

public class DeactivateObjects : DebugElement
{
	
	public GameObject[] toDeactivate;

	private bool active = true;

	public void Switch ()
	{
		active = !active;

		foreach (GameObject gm in toDeactivate) {
			gm.SetActive (active);
		}

	}



}
