/*
 * Holds one in-app purchase product and an optional time-limited offer attached to it. Equality
 * and hashing use only the identifying and pricing fields.
 */
using UnityEngine;
using System;

public class InAppConfig
{

	public string id;
	public string icon;
	public int coins;
	public string freeCoins;
	public float price;
	public string formattedPrice;
	public bool isSpecialOffer;
	public bool mostPopular;
	public bool bestValue;
	public bool notForChildren;
	public int unlimitedLivesTime;
	public InAppConfigOffer offer;
	public bool noConsumable;

	public InAppConfig()
	{

	}
	
	/// <summary>
	/// Two configs are equal when id, coins, freeCoins, price, formattedPrice and isSpecialOffer
	/// all match; icon, the display flags, unlimitedLivesTime, noConsumable and offer are not
	/// compared.
	/// </summary>
	public override bool Equals (object obj)
	{
		return (obj is InAppConfig && ((InAppConfig)obj).id == id && ((InAppConfig)obj).coins == coins && ((InAppConfig)obj).freeCoins == freeCoins && ((InAppConfig)obj).price == price && ((InAppConfig)obj).formattedPrice == formattedPrice && ((InAppConfig)obj).isSpecialOffer == isSpecialOffer);
	}
	
	public override int GetHashCode ()
	{
		// Every field hashed here is also compared in Equals, so equal configs get equal hashes.
		return (id.GetHashCode() * 3 + coins * 27 + freeCoins.GetHashCode() * 13 + Mathf.CeilToInt(price * 191) + formattedPrice.GetHashCode() * 431) << 26;
	}
	
	public override string ToString ()
	{
		return string.Format ("InAppConfig id: {0} icon: {1} coins: {2} freeCoins: {3} price: {4} formattedPrice: {5} isSpecialOffer: {6} mostPopular: {7} bestValue: {8} notForChildren: {9} unlimitedLivesTime: {10} noConsumable: {11}", id, icon, coins, freeCoins, price, formattedPrice, isSpecialOffer, mostPopular, bestValue, notForChildren, unlimitedLivesTime, noConsumable);
	}

}

public class InAppConfigOffer
{
	public string upText;
	public string downText;
	public string oldId;
	public float oldPrice;
	public string oldFormattedPrice;
	public DateTime initTime;
	public DateTime endTime;

	public InAppConfigOffer()
	{
	}

	public bool IsOfferActive
	{
		get{
			DateTime now = DateTime.Now;
			// The offer is active from initTime up to but not including endTime, measured against
			// the device's local clock.
			if(now.CompareTo(initTime) >= 0 && now.CompareTo(endTime) < 0)
			{
				return true;
			}
			return false;
		}
	}
}
