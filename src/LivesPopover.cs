/*
 * Runs the lives popup. ShowLivesPopUp stores a refill callback and a cancel callback, sizes and
 * tints the panel and calls Show, which hides the timer and refill button when lives are full. Buy
 * starts a virtual-coin purchase, and PurchaseDone refills lives and closes with livesRefilled
 * true, while Escape closes with false. Closing invokes at most one of the two callbacks and
 * clears it. The static LevelPopover.popUpOverlayed flag is set while a purchase is pending and
 * cleared when it ends.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex;
using System.Collections.Generic;
using System;

public class LivesPopover : Popover
{
    #region constants

    /// <summary>
    /// priceTexts must hold exactly this many entries; otherwise OnEnable logs an error and sets no
    /// price.
    /// </summary>
    private const int LIVES_INAPPS_NUMBER = 1;

    #endregion

    #region public variables

    public Text[] priceTexts;

    public Button refillButton;
    public GameObject timer;
    public RectTransform textTransform;

    public GameObject closeButton;
    public GameObject particleShine;


    #endregion

    #region private variables

    private Image backgroundImage;

    /// <summary>
    /// Original y of the text, read in Start and restored by Show when lives are not full.
    /// </summary>
    private float yText;

    /// <summary>
    /// Set by Buy and cleared by both purchase callbacks; while it is set, further Buy calls only
    /// log a warning.
    /// </summary>
    private bool purchaseInProgress = false;

    private bool _showDarkBackground;
    private Action onLivesRefilled;
    private Action onCancel;

    #endregion

    #region private static variables

    static Dictionary<string, int> inAppsIndexes;

    #endregion

    #region private functions

    private void Awake()
    {
        backgroundImage = GetComponent<Image>();

        // The shine particles are turned off at the lowest quality.
        if (AppConfig.Instance.Quality == QualityLevel.LOWEST)
        {
            particleShine.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();
        yText = textTransform.anchoredPosition.y;
    }

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
			CloseLivesPopUp(false);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (priceTexts.Length == LIVES_INAPPS_NUMBER)
        {
            // The displayed price is the virtual refillLives price, refreshed each time the popup
            // is enabled.
            priceTexts[0].text = InAppsManager.Instance.GetVirtualInAppPrice("refillLives", false).ToString();
        }
        else
        {
            Debug.LogError(name + "CoinsPopover component: coinsQuantities.Length tiene un valor no válido. Debe coincidir con el números de inapps de comprar vidas.");
        }
    }

    #endregion

    #region public functions

    public void ShowLivesPopUp(bool showDarkBackground, Action onLivesRefilledAction, Action onCancelAction) {

        onLivesRefilled = onLivesRefilledAction;
        onCancel = onCancelAction;

        _showDarkBackground = showDarkBackground;

        textTransform.gameObject.SetActive(false);

        // Full lives give the first child's AspectRatioFitter an aspect of 0.97, otherwise 0.79;
        // the first child must carry that component.
        if (Singleton<LivesSystem>.Instance.Lives == Singleton<LivesSystem>.Instance.MaxLives)
        {            
            base.gameObject.transform.GetChild(0).GetComponent<AspectRatioFitter>().aspectRatio = 0.97f;
        }
        else {
            base.gameObject.transform.GetChild(0).GetComponent<AspectRatioFitter>().aspectRatio = 0.79f;
        }

        if (backgroundImage != null)
        {

            // A dark background is black at two-thirds alpha; otherwise it is fully transparent
            // black.
            Color c = Color.black;

            if (_showDarkBackground)
            {
                c.a = 0.6666667f;
            }
            else
            {
                c.a = 0;
            }
          
            backgroundImage.color = c;
        }          

        Show();

    }

    public void CloseLivesPopUp(bool livesRefilled) {

        // PopoverAction gets null when a dark background was requested and false otherwise. Only
        // the callback that matches livesRefilled then runs, and it is cleared so it cannot fire
        // twice; a refill with no refill callback does nothing.
        UIController.PopoverAction(_showDarkBackground ? null : (bool?)false, Hide, UISound.CANCEL);

        if (onLivesRefilled != null && livesRefilled)
        {
            onLivesRefilled();
            onLivesRefilled = null;
        }
        else if(onCancel != null && !livesRefilled)
        {
            onCancel();
            onCancel = null;
        }

    }

    public void Buy(string inAppToBuy)
    {
        SoundManager.Instance.PlayClickSound();

        if (!purchaseInProgress)
        {
            purchaseInProgress = true;

            LevelPopover.popUpOverlayed = true;
            InAppsManager.Instance.BuyWithVirtualCoin(inAppToBuy, PurchaseDone, PurchaseCanceled, true, true);
        }
        else
        {
            Debug.LogWarning("Se está intentando comprar vidas y hay una petición anterior no resuelta.");
        }
    }

    public override void Show()
    {
        base.Show();

        if (Singleton<LivesSystem>.Instance.Lives == Singleton<LivesSystem>.Instance.MaxLives)
        {
            timer.SetActive(false);
            refillButton.gameObject.SetActive(false);
            textTransform.anchoredPosition = new Vector2(0f, 0f);
        }
        else {
            timer.SetActive(true);
            refillButton.gameObject.SetActive(true);
            textTransform.anchoredPosition = new Vector2(0f, yText);
        }
    }

    public void AskLivesButtonClicked()
    {
        UIController.Instance.AskLivesButtonClicked();
    }

    private void PurchaseDone(string virtualCoinInApp)
    {
        purchaseInProgress = false;

        // Both known ids refill lives to the normal maximum; any other id still closes the popup
        // as refilled.
        switch (virtualCoinInApp)
        {
            case "refillLives":

                Singleton<LivesSystem>.Instance.RefillLives();
                Debug.Log("<color=green>Vidas rellenadas correctamente.</color>");

                break;

            case "refillLivesPlusOne":

                Singleton<LivesSystem>.Instance.RefillLives();
                Debug.Log("<color=green>No se permite aumentar el máximo de vidas.</color>");

                break;
        }

		CloseLivesPopUp(true);
        LevelPopover.popUpOverlayed = false;
    }

    /// <summary>
    /// The popup is left open here; only the pending flags are cleared.
    /// </summary>
    private void PurchaseCanceled()
    {
        purchaseInProgress = false;
        Debug.Log("<color=yellow>Compra de vidas cancelada.</color>");
        LevelPopover.popUpOverlayed = false;
    }
    #endregion
}
