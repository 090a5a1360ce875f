/*
 * Handles the tutorial chest click by zooming out, hiding the tutorial popover and opening the
 * chest.
 */
using UnityEngine;

public class TutorialChest : MonoBehaviour
{
	public TreasureChest cofre;

	public TutorialPopover tutorialPopover;

	public void ChestClic()
	{
		CastleTutorialsManager.Instance.ZoomOutChest();
		this.tutorialPopover.Hide();
		this.cofre.OnClick(true);
	}
}
