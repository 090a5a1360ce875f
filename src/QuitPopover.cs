using UnityEngine;

// Asks before leaving the game; the map opens it with the back key.
public class QuitPopover : Popover
{
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            Close();
        }
    }

    public void Quit()
    {
        SoundManager.Instance.PlayClickSound();
        Application.Quit();
    }

    public void Close()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
