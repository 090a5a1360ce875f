using UnityEngine;
using UnityEngine.UI;

// The wait at a roadblock on the map: it counts down the roadblock's hours from the stored start,
// lists the friends who sent flowers, and lets the player through once the time is over or
// flowers have arrived.
public class RoadblockPopover : Popover
{
    public Text timeText;
    public Text flowersSendersText;
    public GameObject waitingPanel;
    public GameObject unlockButton;

    private string[] flowersSenders;

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            Close();
            return;
        }
        Refresh();
    }

    public void ShowWithFlowersSenders(string[] flowersSenders)
    {
        this.flowersSenders = flowersSenders;
        Show();
        Refresh();
    }

    // Seconds left of the roadblock's wait, counted from the stamp RoadblockPedestal stores.
    private int RemainingSeconds()
    {
        int stamp = Singleton<SaveManager>.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1);
        if (stamp < 0)
        {
            return MapController.NextRoadblock.hours * 3600;
        }
        return Mathf.Max(0, MapController.NextRoadblock.hours * 3600 - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - stamp));
    }

    private bool CanUnlock()
    {
        return MapController.IsUserInRoadblock && (RemainingSeconds() == 0 || (flowersSenders != null && flowersSenders.Length > 0));
    }

    private void Refresh()
    {
        bool canUnlock = CanUnlock();
        unlockButton.SetActive(canUnlock);
        waitingPanel.SetActive(!canUnlock);
        int seconds = MapController.NextRoadblock != null ? RemainingSeconds() : 0;
        timeText.text = string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        flowersSendersText.text = flowersSenders != null ? string.Join(", ", flowersSenders) : string.Empty;
    }

    // Marks the roadblock passed and clears its wait before MapController swaps the pedestal.
    public void Unlock()
    {
        if (!CanUnlock())
        {
            return;
        }
        Singleton<SaveManager>.Instance.User.SetIntProgressPref("roadblock_unlocked_" + MapController.NextRoadblock.id, 1);
        Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", -1);
        Singleton<SaveManager>.Instance.SaveUser(null);
        flowersSenders = null;
        UIController.PopoverAction(false, Hide, UISound.CLICK);
        Messenger.Broadcast("RoadblockUnlocked");
    }

    public void Close()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
