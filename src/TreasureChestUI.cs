/*
 * Lets the Escape key collect the treasure chest once, unless the alerts loading popover is
 * showing.
 */
using UnityEngine;

public class TreasureChestUI : MonoBehaviour
{
	public TreasureChestController treasureChestController;

	private bool collected;

	protected void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !this.collected && !UIController.Instance.alertsLoadingPopover.IsShowed)
		{
			this.collected = true;
			this.treasureChestController.Collect();
		}
	}
}
