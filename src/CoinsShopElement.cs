/*
 * Shows one coin pack in the shop and starts its purchase. Assigning inApp runs ConfigElements,
 * which sets the rim, flags, bonus badges, icon, price and offer panel from that config. An offer
 * that exists but is no longer active changes both what is shown and what is bought: the old price
 * is displayed and Buy asks coinsPopover for the offer's old id. Buy attaches a callback that
 * grants unlimited lives when the pack includes them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class CoinsShopElement : MonoBehaviour {

	private InAppConfig _inApp;

	public InAppConfig inApp {
		get {return _inApp;}
		// Every assignment redraws the element, so the serialized references below must already be
		// wired when inApp is set.
		set {_inApp = value; ConfigElements();}
	}
	public CoinsShopElementBackground backgroundOptions;
	public CoinsShopElementIcon icons;
	public CoinsShopOfferElement offer1,offer2_5,offer3,offer4,offer6;

	public Image rim;
	public GameObject bestValueFlag, bestValueParticles, mostPopularFlag, offerFlag;
	public Text coinsText;
	public GameObject highlight;

	public Image freeCoins; public Text freeCoinsText;
	public Image unlimitedLives; public Text unlimitedLivesText;
	public Image coinsAndLives; public Text coinsAndLivesCoinsText, coinsAndLivesText;

	public Image icon;
	public Text priceText;

	
	private void ConfigElements () {
		// UpdateTimer_c calls ConfigElements itself, so any running timer is stopped before the
		// element is redrawn.
		if (_updateTime_c != null) StopCoroutine (_updateTime_c);
		
		// Best value takes precedence over an active offer when choosing the rim sprite.
		if (inApp.bestValue) {
			rim.enabled = true;
			rim.sprite = backgroundOptions.bestValueBGSprite;
			bestValueParticles.SetActive(true);
		} else if (inApp.offer != null && inApp.offer.IsOfferActive) {
			rim.enabled = true;
			rim.sprite = backgroundOptions.offerBGSprite;
		} else {
			rim.enabled = false;
		}

		coinsText.text = inApp.coins.ToString();
		mostPopularFlag.SetActive (inApp.mostPopular);
		bestValueFlag.SetActive (inApp.bestValue);
		// The highlight appears only for a best-value pack that has no offer object at all.
		highlight.SetActive (inApp.bestValue && inApp.offer == null);


		freeCoins.enabled 			= !inApp.bestValue;
		// The three badges exclude one another. Coins only: freeCoins is set and there are 0 hours
		// of lives. Lives only: freeCoins is empty and the hours are above 0. Both: freeCoins is
		// set and the hours are above 0. For example, freeCoins "+50 free" with 2 hours activates
		// only coinsAndLives.
		freeCoins.gameObject.SetActive 		(!string.IsNullOrEmpty (inApp.freeCoins) && inApp.unlimitedLivesTime == 0);
		// The literal word "free" in the config string is replaced with the lower-cased localized
		// word.
		freeCoinsText.text 			= string.IsNullOrEmpty (inApp.freeCoins) ? "" : inApp.freeCoins.Replace ("free", Singleton<Localization>.Instance.Get ("free").ToLower());
		
		unlimitedLives.enabled 		= !inApp.bestValue;
		unlimitedLives.gameObject.SetActive 	(string.IsNullOrEmpty (inApp.freeCoins) && inApp.unlimitedLivesTime > 0);
		unlimitedLivesText.text 	= "+" + inApp.unlimitedLivesTime.ToString() + Singleton<Localization>.Instance.Get ("hour_abbr");
		
		coinsAndLives.enabled 		= !inApp.bestValue;
		coinsAndLives.gameObject.SetActive 		(!string.IsNullOrEmpty (inApp.freeCoins) && inApp.unlimitedLivesTime > 0);
		// The combined badge copies texts that were set just above, so these lines must stay after
		// them.
		coinsAndLivesCoinsText.text = freeCoinsText.text;
		coinsAndLivesText.text 		= unlimitedLivesText.text;

		try {
			// inApp.icon names a public field on icons. A missing field makes GetField return
			// null, GetValue then throws, and the catch falls back to icon1. A field that is not a
			// Sprite yields null through the as cast.
			icon.sprite = (icons.GetType ().GetField (inApp.icon).GetValue (icons)) as Sprite;
		} catch {
			icon.sprite = icons.icon1;
		}

		bool offerIsActive 		= (inApp.offer != null) && (inApp.offer.IsOfferActive);


		// With no offer, or with an active offer, the current price is shown. An expired offer
		// shows oldFormattedPrice.
		priceText.text = (inApp.offer == null || offerIsActive) ? inApp.formattedPrice : inApp.offer.oldFormattedPrice;

		if (offerIsActive) {
			offerFlag.SetActive (true);
			// The icon is raised by 20 units to make room for the offer panel.
			icon.transform.localPosition += Vector3.up * 20f;
			CoinsShopOfferElement offer = offer1;

			// The offer panel is picked by the icon sprite. icon2 and icon5 share a panel, and any
			// other sprite keeps offer1.
			if (icon.sprite == icons.icon1)
				offer = offer1;
			else if (icon.sprite == icons.icon2 || icon.sprite == icons.icon5)
				offer = offer2_5;
			else if (icon.sprite == icons.icon3)
				offer = offer3;
			else if (icon.sprite == icons.icon4)
				offer = offer4;
			else if (icon.sprite == icons.icon6)
				offer = offer6;
		
			offer.parent.SetActive (true);
			offer.upText.text = inApp.offer.upText;
			offer.downText.text = Singleton<Localization>.Instance.Get (inApp.offer.downText);
			offer.oldPrice.text = inApp.offer.oldFormattedPrice;
		}
	}

	Coroutine _updateTime_c;
	/// <summary>
	/// Refreshes the countdown once per second. More than a day left shows "+N" and the localized
	/// "days"; otherwise it shows hh:mm:ss, so 1h 5m 9s becomes "01:05:09". Once the end time
	/// passes, it lowers the icon and redraws, and the loop keeps running.
	/// </summary>
	private IEnumerator UpdateTimer_c (Text timerText) {
		while(true) {
			TimeSpan diff = inApp.offer.endTime.Subtract(DateTime.Now);
			if (diff.TotalSeconds > 0) { //still offer time
				if (diff.Days > 0) {
					timerText.text = "+" + diff.Days.ToString() + " " + Singleton<Localization>.Instance.Get ("days");
				} else {
					timerText.text = diff.Hours.ToString("00") + ":" + diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00");
				}
			} else { //it's over, reconfigure
				icon.transform.localPosition -= Vector3.up * 30f;
				ConfigElements();
			}
			yield return new WaitForSeconds(1f);
		}
	}
	
	public void Buy () {
		//when bought
		Action callback = null;
		
		if (inApp.unlimitedLivesTime > 0) {
			// The callback adds unlimitedLivesTime multiplied by 60 to the InfiniteLives property;
			// for example, 2 hours adds 120.
			callback = delegate {
				Singleton<SaveManager>.Instance.User.IncreaseProperty("InfiniteLives", inApp.unlimitedLivesTime * 60, true);
			};
		}

		// No offer, or an active offer, buys inApp.id with false. An expired offer buys
		// offer.oldId with true, matching the old price shown.
		if (inApp.offer == null || inApp.offer.IsOfferActive)
			UIController.Instance.coinsPopover.Buy (inApp.id, false, callback);
		else 
			UIController.Instance.coinsPopover.Buy (inApp.offer.oldId, true, callback);
	}

}
