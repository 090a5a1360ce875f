/*
 * Closes this popover through UIController with the cancel sound, passing Hide.
 */
using UnityEngine;
using ElmeNex.Core;

public class Touch3DPopover : Popover
{
	public void CloseTouchPopover()
	{
		UIController.PopoverAction(false, Hide, UISound.CANCEL);
	}
}
