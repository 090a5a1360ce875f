/*
 * Fills one special-offer entry. Customize writes the quantity label, shows the icon that matches
 * the offer element, then adjusts the layout for that element. Infinite lives swap the quantity
 * badge for a duration label and a description. Power-up elements get an "x" count such as "x3",
 * and coins and lives keep the plain number.
 */
using UnityEngine;
using ElmeNex.Core;
using UnityEngine.UI;

public class SpecialOfferItem : MonoBehaviour {
	
	public GameObject coinsIcon;
	public GameObject livesIcon;
	public GameObject infiniteLivesIcon;
	public GameObject superAimIcon;
	public GameObject boostersPackIcon;
	public GameObject snowgiesIcon;
	public GameObject fireballIcon;
	public GameObject infiniteLivesDesc;

	public GameObject quantityBg;
	public GameObject livesBg;

	public Text quantityText;
	public Text livesTime;

	public void Customize(SpecialOfferElements element, int quantity)
	{
		this.quantityText.text = quantity.ToString();
		SelectOfferIcon(element);
		switch(element)
		{
		case SpecialOfferElements.InfiniteLives:
			// Here the quantity is read as hours: 24 gives "24 " followed by the lowercased
			// localized word for hours.
			this.livesTime.text = quantity.ToString() + " " + Singleton<Localization>.Instance.Get("hours").ToLower();
			this.quantityBg.gameObject.SetActive(false);
			this.infiniteLivesDesc.SetActive(true);
			this.livesBg.gameObject.SetActive(true);
			break;
		case SpecialOfferElements.SuperAimPowerUps:
		case SpecialOfferElements.BoostersPackPowerUps:
		case SpecialOfferElements.SnowgiesPowerUps:
		case SpecialOfferElements.FireballPowerups:
			this.quantityText.text = "x" + this.quantityText.text;
			break;
		}
	}
	
	private void SelectOfferIcon(SpecialOfferElements specialOffer)
	{	
		// Each icon is active only when it matches, so at most one of the seven shows and the rest
		// are hidden.
		coinsIcon.SetActive(specialOffer == SpecialOfferElements.Coins);
		livesIcon.SetActive(specialOffer == SpecialOfferElements.Lives);
		infiniteLivesIcon.SetActive(specialOffer == SpecialOfferElements.InfiniteLives);
		superAimIcon.SetActive(specialOffer == SpecialOfferElements.SuperAimPowerUps);
		boostersPackIcon.SetActive(specialOffer == SpecialOfferElements.BoostersPackPowerUps);
		snowgiesIcon.SetActive(specialOffer == SpecialOfferElements.SnowgiesPowerUps);
		fireballIcon.SetActive(specialOffer == SpecialOfferElements.FireballPowerups);
	}
}
