/*
 * Shows the special offer saved under the PlayerPrefs key "CurrentSpecialOffer", finds the
 * matching entry in the configured in-app list, and builds one item row per offer element. Buy
 * works only after Show has found a matching in-app. The buying flag blocks repeated purchase
 * requests until one of the purchase callbacks clears it. On success the elements are added to the
 * user's properties and the offer is stored as purchased. Closing updates the map menu's offer
 * button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpecialOffersPopover : Popover 
{
	public SpecialOfferItem specialOfferItem;
	public Transform itemsParent;
	public Text price;
	public Text title;
	public Text discount;
	public GameObject limitedTime;

	private SpecialOffer specialOffer;
	private int inAppToBuy = -1;
	private bool buying;
	private bool showing;
    private bool connectionErrorPopupShowed;
    
	protected override void Update() 
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
		{
            // Buy sets this flag, so the first Escape after a purchase attempt only clears the
            // flag and does not close the popover.
            if (!connectionErrorPopupShowed)
			    Close(true);
            else
                connectionErrorPopupShowed = false;
		}
	}
	
	public override void Show()
	{
		// This guard stops the popover from being rebuilt while it is open. Close clears it, and
		// so does the early return when no in-app matches.
		if (showing)
			return;
		showing = true;
		
		specialOffer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
		if (!String.IsNullOrEmpty(specialOffer.name) && Localization.Instance.ExistsKey(specialOffer.name))
			title.text = Localization.Instance.Get(specialOffer.name) + "!";
		else
			title.text = Localization.Instance.Get("special_offer") + "!";
		
		inAppToBuy = -1;
		// The loop runs from the end and ignores case, so if ids repeat, the last matching entry
		// is used.
		for(int i = AppConfig.Instance.InApps.Count - 1; i >= 0; --i)
		{
			if(String.Compare(AppConfig.Instance.InApps[i].id, specialOffer.inapp, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				inAppToBuy = i;
				break;
			}
		}
		
		// With no matching in-app, base.Show is never called, so nothing is displayed and Buy
		// returns at once.
		if(inAppToBuy < 0)
        {
            showing = false;
            return;
        }
        
		price.text = AppConfig.Instance.InApps[inAppToBuy].formattedPrice;
		discount.text = specialOffer.discount + "% " + Localization.Instance.Get("off").ToLower();
		// Only old SpecialOfferItem rows are destroyed, so showing the popover again does not
		// duplicate rows. Other children are kept.
		foreach (Transform child in itemsParent)
		{
			if (child.GetComponent<SpecialOfferItem>() != null)
				GameObject.Destroy(child.gameObject);
		}
		foreach (KeyValuePair<SpecialOfferElements, int> pair in specialOffer.elements)
		{
			SpecialOfferItem item = GameObject.Instantiate(specialOfferItem);
			Transform itemT = item.transform;
			itemT.SetParent(itemsParent);
			
			// SetParent keeps the world position by default, so the local transform is reset to
			// fit the parent.
			itemT.localPosition = Vector3.zero;
			itemT.localRotation = Quaternion.identity;
			itemT.localScale = Vector3.one;
			
			item.Customize(pair.Key, pair.Value);
		}
		
		// This only hides limitedTime. Nothing in this class shows it again.
		if (specialOffer.GetEndTime() == null)
			limitedTime.SetActive(false);
		
		base.Show();
	}
	
	public void Buy()
	{
		if (inAppToBuy == -1)
			return;

		if (buying)
			return;
		buying = true;
		
		SoundManager.Instance.PlayClickSound();
		
		connectionErrorPopupShowed = true;
        Singleton<InAppsManager>.Instance.BuyWithRealMoney(inAppToBuy, new Action(PurchaseDone), new Action(PurchasePending), new Action(PurchaseFailed), false);
	}
	
	private void GiveItemsOnPurchaseDone()
	{
		int amount = 0;
		foreach (KeyValuePair<SpecialOfferElements, int> pair in specialOffer.elements)
		{
			// With InfiniteLives, a value of 30 is added as 1800.
			amount = pair.Value;
			if (pair.Key == SpecialOfferElements.InfiniteLives)
				amount *= 60; // Se mide en segundos.
			
			SaveManager.Instance.User.IncreaseProperty(pair.Key.ToString(), amount, false);
			amount = 0;
		}
	}
	
	private void PurchaseDone()
	{
		GiveItemsOnPurchaseDone();
        SpecialOffer.SavePurchasedSpecialOffer(specialOffer);
        SpecialOffer.DeleteCurrentSpecialOffer (specialOffer.id);
        // With an end offset, offers are paused until the server time plus that offset. Without
        // one, any pause is removed.
        if (specialOffer.endOffset != null)
            PlayerPrefs.SetString("TimeWithoutSpecialOffers", AppConfig.Instance.NowDateFromServer.Add(specialOffer.endOffset.Value).ToString());
        else
            PlayerPrefs.DeleteKey("TimeWithoutSpecialOffers");
        Close(false);
		buying = false;
	}
	
	private void PurchasePending()
	{
		buying = false;
	}
	
	private void PurchaseFailed()
	{
		buying = false;
	}

	public void GoToCoinsShop()
	{
		Close(true);
	}
	
	public void Close(bool playSound)
	{
		showing = false;
		
		UIController.PopoverAction(false, Hide, playSound ? UISound.CLICK : UISound.NONE);
		
		if (AppConfig.Instance.SpecialOffersActive)
		{
			if(PlayerPrefs.HasKey("CurrentSpecialOffer"))
			{
				// If the stored offer is still valid, the menu button keeps showing it. Otherwise
				// the offer is deleted and the button is hidden.
				if(!specialOffer.ContinueBeingValid())
				{
					SpecialOffer.DeleteCurrentSpecialOffer (specialOffer.id);
					((MapUIController)UIController.Instance).menuController.ShowSpecialOfferButton (false, null);
				}
				else
				{
					((MapUIController)UIController.Instance).menuController.ShowSpecialOfferButton (true, specialOffer);
				}
			}
			else
				((MapUIController)UIController.Instance).menuController.ShowSpecialOfferButton (false, null);
		}
		else
			((MapUIController)UIController.Instance).menuController.ShowSpecialOfferButton (false, null);
	}
}
