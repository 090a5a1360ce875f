/*
 * Base class for debug-only objects: each one hides itself in Start unless the static debugEnabled
 * flag is set.
 */
using UnityEngine;

public class DebugElement : MonoBehaviour
{
	public static bool showDebugButton;
	public static bool debugEnabled = false;

	public virtual  void Start ()
	{
		gameObject.SetActive (debugEnabled);
	}

}
