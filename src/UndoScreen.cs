/*
 * Offers an undo power-up on a popover: free the first time, and after that for virtual coins
 * priced by how many undos this screen has granted. Show looks up the price of product
 * "undoPowerUp_<attempts>" and checks whether the UNDO_EXPLAINED PlayerPrefs key exists; that
 * check chooses between the free button and the paid and skip buttons. Buy goes straight to Undo
 * for the free button, otherwise through InAppsManager.BuyWithVirtualCoin, whose PurchaseDone or
 * PurchaseCanceled callback finishes or resets the attempt. Undo and Skip both close the screen
 * and the overlay, but only Skip invokes onUndoTimeout.
 */
using System;
using ElmeNex.Core;
using UnityEngine;
using UnityEngine.UI;

public class UndoScreen : Popover
{
    public float timer = 4f;
    public event System.Action onUndoTimeout;

    const string UNDO_EXPLAINED_KEY = "UNDO_EXPLAINED";

    public Text price;

    public GameObject undoButtonWithNumber;
    public GameObject undoButtonForFree;
    public RectTransform undoUIContainer;

    // Attempts de compra y datos para calcular precio.
    int attempts = 1;

    // Internal values.
    private float _timeStamp;
    /// <summary>
    /// Set while a coin purchase is pending so Buy cannot start a second one; both purchase
    /// callbacks clear it.
    /// </summary>
    private bool _purchaseInProgress = false;

    public GameObject skipButton;

    public Image tutorialLine;
    public Text tutorialText;
    public GameObject tutorialHand;

    private bool _tutorialEnabled;

    public override void Show()
    {
        base.Show();
        enabled = true;

        buyButtonAlreadyClicked = false;

        _timeStamp = Time.time;

        // Actualiza el precio del undo a mostrar.
        price.text = (Singleton<InAppsManager>.Instance.GetVirtualInAppPrice("undoPowerUp_" + attempts.ToString(), false)).ToString();

        // Only Undo writes this key, so until the first undo is used the free button shows and the
        // paid and skip buttons stay hidden.
        bool explained = PlayerPrefs.HasKey(UNDO_EXPLAINED_KEY);
        
        undoButtonWithNumber.SetActive(explained);
        skipButton.SetActive(explained);

        if(explained){
            // Cached after the first lookup of the "FakeCoins"-tagged object's first child;
            // reactivated on each paid Show and hidden again by PurchaseDone.
            if(fakeCoins == null)
                fakeCoins = GameObject.FindWithTag("FakeCoins").transform.GetChild(0).gameObject;
            
            if(fakeCoins != null)
                fakeCoins.SetActive(true);
        }

        undoButtonForFree.SetActive(!explained);

        undoUIContainer.anchoredPosition = new Vector2(0, 0);

        tutorialLine.gameObject.SetActive(false);
        tutorialHand.SetActive(false);
        tutorialText.gameObject.SetActive(false);
        _tutorialEnabled = false;
    }

    GameObject fakeCoins = null;

    void HideSuccess()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
            _animator.Play("Unscreen");
        }
    }

    void Undo()
    {
        // Example: attempts 1 becomes 2, so the next Show prices undoPowerUp_2; at 6 the clamp
        // holds it at 6.
        attempts = Mathf.Clamp(attempts + 1, 1, 6);

        PlayerPrefs.SetInt(UNDO_EXPLAINED_KEY, 1);

        enabled = false;

        tutorialHand.SetActive(false);

        HideSuccess();

        Overlay.Instance.Hide();

        if (SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.undoPowerUp);

		Messenger.Broadcast<PowerUpType>("PowerUpSelected", PowerUpType.UNDO);

        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies",
                                                         "use_powerup",
                                                         "UNDO",
                                                         GameController.instance.gameMode.GetRemainingGoals().ToString(),
                                                         Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(),
                                                         string.Empty); 

        // Cleared so a later Skip cannot also fire the timeout handler once an undo was taken.
        onUndoTimeout = null;
    }

    protected override void Update()
    {
    }

    bool buyButtonAlreadyClicked = false;

    public void Buy()
    {
		string productId = "undoPowerUp_" + attempts.ToString();
        int price = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice(productId, false);

        // Coins are only checked for the paid button; when they are short, both confirmation
        // actions just Skip.
        if (!undoButtonForFree.activeSelf && price > Singleton<SaveManager>.Instance.User.Coins)
        {
			Messenger.Broadcast<string, Action, Action>("ShowConfirmationMessage", 
                                                        Singleton<Localization>.Instance.Get("purchase_unsuccessful"), 
                                                        () => { Skip(); }, 
                                                        () => { Skip(); });
        }
        else
        {
            // Blocks repeated clicks until Show or PurchaseCanceled resets the flag.
            if (buyButtonAlreadyClicked)
                return;

            buyButtonAlreadyClicked = true;

            if (undoButtonForFree.activeSelf)
            {
                Undo();
            }

            else if (!_purchaseInProgress)
            {
                _purchaseInProgress = true;
                InAppsManager.context = "post_game_store";

                Singleton<InAppsManager>.Instance.BuyWithVirtualCoin("undoPowerUp_" + attempts.ToString(), PurchaseDone, PurchaseCanceled, true, true);
            }
            else
            {
                Debug.LogWarning("Se está intentando comprar más bolas y hay una petición anterior no resuelta.");
            }
        }
    }

    void PurchaseDone(string virtualCoinInApp)
    {
        _timeStamp = Time.time;

        _purchaseInProgress = false;

        if (fakeCoins != null)
        {
            fakeCoins.SetActive(false);
        }

        Undo();

        Debug.Log("<color=green>Undo comprado correctamente.</color>");
    }

    void PurchaseCanceled()
    {
        _timeStamp = Time.time;

        // Unlike PurchaseDone, cancelling clears the click guard so Buy can be pressed again.
        buyButtonAlreadyClicked = false;

        _purchaseInProgress = false;

        Debug.Log("<color=yellow>Compra de continue cancelada.</color>");
    }

    public void Skip()
    {
        // Fires the handler at most once, then clears it.
        if (onUndoTimeout != null)
        {
            onUndoTimeout();
            onUndoTimeout = null;
        }

        enabled = false;

        tutorialHand.SetActive(false);

        HideSuccess();

        Overlay.Instance.Hide();
    }
}
