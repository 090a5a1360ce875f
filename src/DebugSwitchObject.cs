/*
 * Debug button that toggles the active state of a scene object found by name, showing that name on
 * its child label.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;
using UnityEngine.UI;

public class DebugSwitchObject: MonoBehaviour
{
	public string objectName;

	private Text myText;
	private GameObject targetObject;

	// Use this for initialization
	void Start () {
		myText = GetComponentInChildren<Text> ();
		myText.text = objectName;
		targetObject = GameObject.Find (objectName);
	}
	
	public void Switch ()
	{
		if (targetObject != null) {
			targetObject.SetActive (!targetObject.activeSelf);
		} else {
			targetObject = GameObject.Find (objectName);
			if (targetObject != null) {
				targetObject.SetActive (!targetObject.activeSelf);
			}

		}
	}
}
