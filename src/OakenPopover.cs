using UnityEngine;
using UnityEngine.UI;

// Oaken's wheel, opened from the map's wheel button and once on the way to level 8: a free spin
// every WheelManager.SpinWaitTime seconds gives keys and keys open the chest. When no spin is
// ready one can be bought with coins, or earned with a video where the config allows it.
public class OakenPopover : Popover
{
    public string chestKey = "gold";
    public Text keysText;
    public Text nextSpinText;
    public Text rewardText;
    public Text buySpinPriceText;
    public Text chestCostText;
    public Button spinButton;
    public Button openChestButton;
    public GameObject buySpinButton;
    public GameObject watchVideoButton;

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            Close();
            return;
        }
        Refresh();
    }

    public override void Show()
    {
        base.Show();
        rewardText.text = string.Empty;
        Refresh();
    }

    private void Refresh()
    {
        WheelManager wheel = Singleton<WheelManager>.Instance;
        bool spin = wheel.SpinAvailable;
        spinButton.interactable = spin;
        buySpinButton.SetActive(!spin);
        watchVideoButton.SetActive(!spin && wheel.WatchVideoAds);
        nextSpinText.text = spin ? Singleton<Localization>.Instance.Get("free_mayus") : wheel.SecondsForNextSpinFormatted();
        keysText.text = Singleton<SaveManager>.Instance.User.Keys.ToString();
        buySpinPriceText.text = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice("wheelSpin").ToString();
        chestCostText.text = wheel.WheelChests[chestKey].KeysCost.ToString();
        openChestButton.interactable = wheel.ChestCanBeOpened(chestKey);
    }

    public void Spin()
    {
        if (!Singleton<WheelManager>.Instance.SpinAvailable)
        {
            return;
        }
        int keys = Singleton<WheelManager>.Instance.Spin();
        if (_animator != null)
        {
            _animator.SetTrigger("Spin");
        }
        SoundManager.Instance.PlayClickSound();
        rewardText.text = "+" + keys;
        Refresh();
    }

    public void OpenChest()
    {
        WheelChestElem elem = Singleton<WheelManager>.Instance.OpenChest(chestKey);
        if (elem != null)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestOpens);
            rewardText.text = "+" + elem.Quantity + " " + elem.Elem;
        }
        Refresh();
    }

    public void BuySpin()
    {
        InAppsManager.context = "wheel_store";
        Singleton<WheelManager>.Instance.BuySpin(Refresh, Refresh);
    }

    public void WatchVideo()
    {
        Singleton<WheelManager>.Instance.WatchVideo(Refresh);
    }

    // Hiding the overlay lets MapController resume the marker's walk when it opened the wheel.
    public void Close()
    {
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
