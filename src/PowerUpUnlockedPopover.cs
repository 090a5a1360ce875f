using UnityEngine;

// Congratulations shown on the map when the next level unlocks a power-up; continuing goes on to
// that level's summary.
public class PowerUpUnlockedPopover : Popover
{
    // One panel per power-up, in PowerUpType order; only the unlocked one is shown.
    public GameObject[] powerUpPanels;

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            ContinueButtonClicked();
        }
    }

    public void Show(PowerUpType powerUpType)
    {
        for (int i = 0; i < powerUpPanels.Length; i++)
        {
            powerUpPanels[i].SetActive(i == (int)powerUpType);
        }
        UIController.PopoverAction(true, Show, UISound.NONE);
    }

    public void ContinueButtonClicked()
    {
        UIController.PopoverAction(false, Hide, UISound.CLICK);
        MapController.instance.UnlockedPowerUpButtonClicked();
    }
}
