using UnityEngine;

// Map popover offering the pre-level power-ups for sale; nothing in the scripts opens it yet.
public class PreLevelPurchasePopover : Popover
{
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            Close();
        }
    }

    public void Close()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
