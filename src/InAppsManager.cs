/*
 * Runs the game's purchases. Real-money packs go through Billing.Purchase; on success the pack's
 * coins are added, the user is marked a payer, the caller's callback runs and the user is saved.
 * Virtual-coin items are priced from AppConfig, with an optional offer price, and deducted from
 * the saved user's Coins, then reported to analytics. Every coin change goes through UpdateCoins.
 * BuyWithVirtualCoin records the last request in fields, and CheckLastPurchaseWithVirtualCoin
 * reads them to repeat that deduction after gold has been bought.
 */
using System;
using UnityEngine;

public class InAppsManager : Singleton<InAppsManager> {

	// MEMBERS

	public const string CONTINUE_NUM_BALLS = "3";

	[NonSerialized] public string currencyCode;
	[NonSerialized] public string countryCode;

	private int lastRealMoneyInApp;
	private Action lastOnSuccessCallback;

	private string lastVirtualCoinInApp;
	private Action<string> lastVirtualCoinInAppPurchaseDone;
	private Action lastVirtualCoinInAppPurchaseFailed;

	private bool simulatePayments;
	[NonSerialized] public bool purchaseInProgress;

	public static string context = "main_map_store";

	/// <summary>
	/// Read live from the saved user on each access, not cached.
	/// </summary>
	public int PendingPayments { get { return Singleton<SaveManager>.Instance.User.GetPendingTransactionsCount(); }}

	/// <summary>
	/// Holds the deal flag of the latest BuyWithVirtualCoin, so a repeat in
	/// CheckLastPurchaseWithVirtualCoin charges the same price.
	/// </summary>
	private bool checkDealAfterBuy = true;

	// MONOBEHAVIOUR METHODS

	private void Awake() {
		DontDestroyOnLoad(gameObject);
		// Assigns the shared _instance to this component, which DontDestroyOnLoad keeps across
		// scene loads.
		_instance = this;
	}

	void Start() {
	}

	// METHODS

	public void BuyWithRealMoney(string inAppBundle, Action onSuccessCallback, Action onPendingCallback = null, Action onFailCallback = null, bool oldOffer = false) {
		// Stays -1 when no entry matches, and then nothing is bought and no callback runs.
		int index = -1;

		for (int i=0; i<Singleton<AppConfig>.Instance.InApps.Count; i++) {
			InAppConfig inApp = Singleton<AppConfig>.Instance.InApps[i];

			// && binds tighter than ||, so this matches on id in normal mode, or on offer.oldId in
			// oldOffer mode when an offer exists. The first match wins.
			if (!oldOffer && inApp.id == inAppBundle || oldOffer && inApp.offer != null && inApp.offer.oldId == inAppBundle) {
				index = i;
				break;
			}
		}

		if (index != -1) {
			BuyWithRealMoney(index, onSuccessCallback, onPendingCallback, onFailCallback, oldOffer);
		}
	}

	// realMoneyInApp is the index of the bundle to buy within AppConfig.cs.InApps
	public void BuyWithRealMoney(int realMoneyInApp, Action onSuccessCallback, Action onPendingCallback = null, Action onFailCallback = null, bool oldOffer = false) {
		InAppConfig inApp = Singleton<AppConfig>.Instance.InApps[realMoneyInApp];
		// The store always receives inApp.id, even when the entry was found by its old offer id.
		Billing.Purchase(inApp.id, paid => {
			if (!paid) {
				onFailCallback?.Invoke();
				return;
			}
			// The pack's coins; the callback then grants the caller's gifts, and all is saved.
			UpdateCoins(inApp.coins);
			Singleton<SaveManager>.Instance.User.IsPayer = true;
			// Called without a null check, so callers must pass a non-null action.
			onSuccessCallback();
			Singleton<SaveManager>.Instance.SaveUser(null);
		});
	}

	public void BuyWithVirtualCoin(string virtualCoinInApp, Action<string> purchaseDone, Action purchaseFailed, bool saveUser = true, bool checkDeal = true) {
		// Stored before the balance check, so a later CheckLastPurchaseWithVirtualCoin can repeat
		// this exact request.
		checkDealAfterBuy = checkDeal;
		lastVirtualCoinInApp = virtualCoinInApp;
		lastVirtualCoinInAppPurchaseDone = purchaseDone;
		lastVirtualCoinInAppPurchaseFailed = purchaseFailed;

		// Example: price 40 and 100 coins leaves 60. purchaseDone runs, and analytics logs -40
		// with a balance of 60.
		int purchaseCost = GetVirtualInAppPrice(virtualCoinInApp, checkDeal);

		// A cost equal to the balance is allowed and leaves 0.
		if (purchaseCost <= Singleton<SaveManager>.Instance.User.Coins) {  // Player has enough coins to perform the purchase
			UpdateCoins(-purchaseCost);
			purchaseDone(virtualCoinInApp);

			string userID = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;

			// "main_map_store" becomes "main_map".
			string sceneName = context.Replace("_store", string.Empty);
			float coins = Singleton<SaveManager>.Instance.User.Coins;

			string minigameInfo = "none";
			if (sceneName != "main_map" && sceneName != "pre_game" && GameController.instance != null && GameController.instance.gameMode != null) {
				// If GetGoalName returns "G" and 3 goals remain, this gives "G_3_remaining".
				minigameInfo = GameController.instance.gameMode.GetGoalName() + "_" + GameController.instance.gameMode.GetRemainingGoals() + "_remaining";
			}

			LevelData currentLevelData = Level.Instance.SelectedLevel;

			// The level index is 0 when no level is selected.
			Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userID, -purchaseCost, virtualCoinInApp, 1, sceneName, "use", coins, minigameInfo, currentLevelData != null ? currentLevelData.AnalyticsCodifiedIndex() : 0, "coins");

			// Passing false lets the caller save later along with its own changes.
			if (saveUser) {
				Singleton<SaveManager>.Instance.SaveUser(null);
			}
		} else { // Player doesn't have enough coins, show an alert
			// No coins are taken. The alert is broadcast first, then purchaseFailed runs if it is
			// set.
			Messenger.Broadcast<string, Action, Action>("ShowConfirmationMessage", Singleton<Localization>.Instance.Get("purchase_unsuccessful"), null, null);
			purchaseFailed?.Invoke();
		}
	}

	/// <summary>
	/// Uses the configured price, or 40 if the item is not configured. With checkDeal, an offer's
	/// price replaces that value.
	/// </summary>
	public int GetVirtualInAppPrice(string virtualInApp, bool checkDeal = false) {
		int coinPrice = 0;

		// Get the normal price of the item
		if (Singleton<AppConfig>.Instance.VirtualInApps != null && Singleton<AppConfig>.Instance.VirtualInApps.ContainsKey(virtualInApp)) {
			coinPrice = Singleton<AppConfig>.Instance.VirtualInApps[virtualInApp];
		} else { // Not available, use default
			coinPrice = 40;
		}

		// Check for offers
		if (checkDeal && Singleton<AppConfig>.Instance.VirtualInAppsOffers != null && Singleton<AppConfig>.Instance.VirtualInAppsOffers.ContainsKey((virtualInApp))) {
			coinPrice = Singleton<AppConfig>.Instance.VirtualInAppsOffers[virtualInApp].price;
		}

		return coinPrice;
	}

	public string GetVirtualInAppOfferCondition(string virtualInApp) {
		// Returns the string "True" when the item has no offer.
		return Singleton<AppConfig>.Instance.VirtualInAppsOffers.ContainsKey(virtualInApp) ? Singleton<AppConfig>.Instance.VirtualInAppsOffers[virtualInApp].condition : "True";
	}

	private void CheckLastPurchaseWithVirtualCoin(bool userHasBoughtGold) {
		// After gold is bought, the balance is checked again. A shortfall, or no gold bought, ends
		// in the stored failure callback.
		if (userHasBoughtGold) { // If the user has successfully bought gold, then pay the lastVirtualCoinInApp
			
			int purchaseCost = GetVirtualInAppPrice(lastVirtualCoinInApp, checkDealAfterBuy);

			if (purchaseCost <= Singleton<SaveManager>.Instance.User.Coins) {
				UpdateCoins(-purchaseCost);
				if (lastVirtualCoinInAppPurchaseDone != null) lastVirtualCoinInAppPurchaseDone(lastVirtualCoinInApp);

				string userID = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
				float coins = Singleton<SaveManager>.Instance.User.Coins;

				string minigameInfo = "none";
				// Compares and logs the raw context, with "_store" kept, unlike
				// BuyWithVirtualCoin.
				if (context != "main_map_store" && GameController.instance != null) {
					minigameInfo = GameController.instance.gameMode.GetGoalName() + "_" + GameController.instance.gameMode.GetRemainingGoals() + "_remaining";
				}

				LevelData currentLevelData = Level.Instance.SelectedLevel;

				Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userID, -purchaseCost, lastVirtualCoinInApp, 1, context, "use", coins, minigameInfo, currentLevelData != null ? currentLevelData.AnalyticsCodifiedIndex() : 0, "coins");

				Singleton<SaveManager>.Instance.SaveUser(null);
			} else { // If not, call the "fail" function
				if (lastVirtualCoinInAppPurchaseFailed != null) {
					lastVirtualCoinInAppPurchaseFailed();
				}
			}
		} else { // If the user didn't buy gold, call lastVirtualCoinInAppPurchaseFailed
			if (lastVirtualCoinInAppPurchaseFailed != null) {
				lastVirtualCoinInAppPurchaseFailed();
			}
		}
	}

	private void UpdateCoins(int difference) {
		// Zero changes nothing. Negative values deduct with no floor here, so callers check the
		// balance first.
		if (difference != 0) {
			Singleton<SaveManager>.Instance.User.Coins += difference;
		}
	}

	public void GetBonusPrize(int quantity) {
		UpdateCoins(quantity);
		Singleton<SaveManager>.Instance.SaveUser(null);
	}

	public void GetBonusPrize(int quantity, PowerUpType reward) {
		// Grants power-ups instead of coins, then saves at once.
		Singleton<PowerUpsManager>.Instance.AddPowerUp(reward, quantity);
		Singleton<SaveManager>.Instance.SaveUser(null);
	}
}
