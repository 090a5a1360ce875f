/*
 * Map button that is always made interactable and opens the Oaken popover only when the base click
 * succeeds and the player has reached level 7.
 */
using UnityEngine;

public class OakenKioskButton : MapButton {
	#region MONOBEHAVIOUR_METHODS
	protected override void Start () {
		base.Start ();
		interactable = true;
	}
	#endregion

	#region PUBLIC_METHODS
	public override bool OnClick(bool ignoreBlock = false) {
		if (base.OnClick(ignoreBlock) && Singleton<SaveManager>.Instance.User.MaxLevel >= 7) {
			((MapUIController)UIController.Instance).ShowOakenPopover();
			return true;
		}

		return false;
	}
	#endregion
}
