/*
 * Shows the 3D touch popover once "StartAnimationEnded" is broadcast and offers a public way to
 * hide it, both through the game UI controller.
 */
using UnityEngine;
using ElmeNex.Core;

public class Touch3DTutorial : MonoBehaviour {
	void Start () 
	{
		Messenger.AddListener("StartAnimationEnded",ShowPopover);
	}

	void OnDestroy () 
	{
		Messenger.RemoveListener("StartAnimationEnded",ShowPopover);
	}
	
	void ShowPopover()
	{
		(UIController.Instance as GameUIController).ShowTouch3DPopover();
	}

	public void HideTouch3DPopover()
	{
		(UIController.Instance as GameUIController).HideTouch3DPopover();
	}
}
