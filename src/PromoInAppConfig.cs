/*
 * Describes a promotional in-app product by id, coin amount and name, with equality and hashing
 * over those three fields.
 */
using UnityEngine;

public class PromoInAppConfig
{
	public string id;
	public int coins;
	public string name;
	public bool noConsumable;

	public PromoInAppConfig()
	{
	}
	
	public override bool Equals (object obj)
	{
		// noConsumable is not compared, so two promos that differ only there are equal.
		return (obj is PromoInAppConfig && ((PromoInAppConfig)obj).id == id && ((PromoInAppConfig)obj).coins == coins && ((PromoInAppConfig)obj).name == name);
	}
	
	public override int GetHashCode ()
	{
		return (id.GetHashCode() * 3 + coins * 27 + name.GetHashCode() * 13) << 26;
	}
	
	public override string ToString ()
	{
		return string.Format ("PromoInAppConfig id: {0} coins: {1} name: {2} noConsumable: {3}", id, coins, name, noConsumable);
	}
}
