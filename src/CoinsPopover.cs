/*
 * Runs the coin shop popover. ShowCoinsPopUp sets the backdrop and the pending-payments warning,
 * builds the shop entries once, then shows the popover. Buy starts a real-money purchase, and its
 * result arrives through PurchaseDone, PurchasePending or PurchaseFailed. The caller's callback is
 * cleared after its first call, so it fires at most once per showing. The buying flag blocks a
 * second purchase until one of the three results resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class CoinsPopover : Popover
{
    public Text paymentsWarnings;
    public Transform scrollContent;
    public GameObject coinsShopElementPrefab;
    public GameObject specialOfferButton;

    private Image backgroundImage;
    private Action<bool> inAppsManagerCallback;
    private bool textsUpdated;
    private Image _backgroundImage;
    private bool _configured;
    private bool _showDarkBackground;
    private Action<bool> _inAppsManagerCallback;
    private bool _connectionErrorPopupShowed = false;
    [NonSerialized]
    public bool buying;


    protected virtual void Awake()
    {
        _backgroundImage = GetComponent<Image>();
        if(specialOfferButton != null)
        {
			// The button shows only when special offers are on in config, an offer is stored in
			// PlayerPrefs, and the active scene has that name, ignoring case.
			specialOfferButton.SetActive(Singleton<AppConfig>.Instance.SpecialOffersActive && PlayerPrefs.HasKey("CurrentSpecialOffer") && string.Compare("Castle_Zone_Water", SceneManager.GetActiveScene().name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

	protected override void Update()
	{
		// Escape does nothing while the loading alert is up; after Buy, the first Escape only
		// clears _connectionErrorPopupShowed and does not close the shop.
		if (Input.GetKeyDown (KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) {
            if (!_connectionErrorPopupShowed)
            {
                CloseCoinsPopUp(true);
            }
            else
            {
                _connectionErrorPopupShowed = false;
            }
		}
	}

    /// <summary>
    /// Invokes the callback with true if bought something successfully, false otherwise (user exited without buying)
    /// </summary>
    public void ShowCoinsPopUp(bool showDarkBackground, Action<bool> inAppsManagerCallback)
    {
        _showDarkBackground = showDarkBackground;
        if (_backgroundImage != null)
        {
            Color c = _backgroundImage.color;
            // The dark backdrop alpha is 170/255, about 0.67; otherwise the backdrop is fully
            // transparent.
            if (_showDarkBackground)
                c.a = 170f / 255f;
            else
                c.a = 0f;
            _backgroundImage.color = c;
        }
        _inAppsManagerCallback = inAppsManagerCallback;
        if (Singleton<InAppsManager>.Instance.PendingPayments > 0)
        {
            if (paymentsWarnings != null)
            {
                paymentsWarnings.text = string.Format(Singleton<Localization>.Instance.Get("pending_payments"), Singleton<InAppsManager>.Instance.PendingPayments);
            }
        }
        else
        {
            if (paymentsWarnings != null)
                paymentsWarnings.gameObject.SetActive(false);
        }
        // Entries are built only on the first showing, so reopening does not duplicate them.
        if (!_configured)
        {
            ConfigureElements();
        }
        Show();
    }
    public void CloseCoinsPopUp(bool playSound)
    {
        // Passes null to PopoverAction when a dark backdrop was requested, false otherwise.
        UIController.PopoverAction(_showDarkBackground ? (bool?)null : false, Hide, playSound ? UISound.CANCEL : UISound.NONE);
        if (_inAppsManagerCallback != null)
        {
            _inAppsManagerCallback(false);
            _inAppsManagerCallback = null;
        }
    }
    private void ConfigureElements()
    {
        _configured = true;

        foreach (InAppConfig inAppConfig in Singleton<AppConfig>.Instance.InApps)
        {
			// Entries marked not for children, and special offers, are left out of the list.
			if (inAppConfig.notForChildren) //remove In-apps without children mode;
				continue;
			
            if (inAppConfig.isSpecialOffer)
                continue;
            GameObject inAppGO = Instantiate(coinsShopElementPrefab);
            inAppGO.transform.SetParent(scrollContent);
            inAppGO.transform.localPosition = Vector3.zero;
            inAppGO.transform.localScale = Vector3.one;
            
            CoinsShopElement shopElement = inAppGO.GetComponent<CoinsShopElement>();
            shopElement.inApp = inAppConfig;
        }
    }
	public void Buy(string inAppBundle, bool oldOffer = false, Action additionalGift = null)
    {
        if (buying)
            return;
        buying = true;
        SoundManager.Instance.PlayClickSound();
        _connectionErrorPopupShowed = true;
        _additionalGift = additionalGift;
        Singleton<InAppsManager>.Instance.BuyWithRealMoney(inAppBundle, PurchaseDone, PurchasePending, PurchaseFailed, oldOffer);
	}

    Action _additionalGift;

    private void PurchaseDone()
    {
        if (_inAppsManagerCallback != null)
        {
            // The callback is cleared before CloseCoinsPopUp runs, so a finished purchase reports
            // only true and never the false that closing would send.
            _inAppsManagerCallback(true);
            _inAppsManagerCallback = null;
        }
        if (_additionalGift != null)
        {
            _additionalGift();
            _additionalGift = null;
        }
        CloseCoinsPopUp(false);
        buying = false;
    }
    private void PurchasePending()
    {
        if (paymentsWarnings != null)
        {
            paymentsWarnings.text = Singleton<Localization>.Instance.Get("pending_payments");
            paymentsWarnings.text = string.Format(paymentsWarnings.text, Singleton<InAppsManager>.Instance.PendingPayments);
        }
        if (_additionalGift != null)
        {
            // A pending or failed purchase drops the extra gift without running it, and the
            // popover stays open.
            _additionalGift = null;
        }
        buying = false;
    }
    private void PurchaseFailed()
    {
        if (paymentsWarnings != null)
        {
            paymentsWarnings.text = "<color=#ff0000ff>" + Singleton<Localization>.Instance.Get("purchase_not_completed") + "</color>";
        }
        if (_additionalGift != null)
        {
            _additionalGift = null;
        }
        buying = false;
    }
    public void GoToSpecialOffer()
    {
        CloseCoinsPopUp(true);
        // Outside the map UI, the popover only closes.
        MapUIController mapUIController = UIController.Instance as MapUIController;
        if (mapUIController != null)
        {
			mapUIController.ShowSpecialOfferPopup();
        }
    }
}
