/*
 * Runs a timed reward wheel and key-priced chests against the saved user profile. Availability is
 * the time elapsed since the saved WheelTime, measured in SpinWaitTime units. Spin checks it and
 * picks a tier from recent spin history through GetWheelTier. It then rolls a key count from that
 * tier, adds the keys, resets WheelTime to now, saves and logs. OpenChest rolls a weighted element
 * from a chest, grants it and charges the key cost. BuySpin and WatchVideo make a spin available
 * at once by setting WheelTime to 1.
 */
using System;
using MiniJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WheelManager : Singleton<WheelManager> {

	public Dictionary<string, WheelTier> WheelTiers;
	public Dictionary<string, WheelChest> WheelChests;

	public bool		Active = true;
	/// <summary>
	/// Seconds between free spins; 36000 is 10 hours.
	/// </summary>
	public int		SpinWaitTime = 36000;
	public int		BuySpinCost = 10;
	public bool		WatchVideoAds;

	string			hourLocalized;
	string			minuteLocalized;
	string			secondLocalized;
	bool			timeLocalized;

	public int SpinsAvailable()
	{
		int wheeltime = Singleton<SaveManager>.Instance.User.WheelTime;
		int secondsNow = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

		// Integer division truncates: with a 36000 wait and 80000 seconds elapsed this gives 2. A
		// clock behind WheelTime gives 0 or less, so SpinAvailable is false.
		int spinsAvailable = (secondsNow - wheeltime) / SpinWaitTime;
		return spinsAvailable;
	}

	public bool SpinAvailable
	{
		get { return SpinsAvailable() > 0; }
	}

	public int SecondsForNextSpin()
	{
		int wheeltime = Singleton<SaveManager>.Instance.User.WheelTime;
		int secondsNow = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

		// Elapsed 10000 gives 26000 seconds left. Any elapsed time past the wait gives 0, and a
		// negative elapsed time is capped at SpinWaitTime.
		int secondsForNextSpin = Mathf.Clamp(SpinWaitTime - (secondsNow - wheeltime), 0, SpinWaitTime);

		return secondsForNextSpin; 
	}

	public string SecondsForNextSpinFormatted()
	{
		int seconds = SecondsForNextSpin();
		
		// For 26000 seconds: 7 hours, then (26000 − 25200) / 60 = 13 minutes, then 800 − 780 = 20
		// seconds.
		int hours = seconds / 3600;
		int minutes = (seconds - hours * 3600) / 60;
		int secs = seconds - (hours * 3600) - (minutes * 60);

		string s = string.Empty;

		// The unit labels are looked up once and cached for the life of this instance.
		if (!timeLocalized)
		{
			hourLocalized = Singleton<Localization>.Instance.Get("hour_abbr") + " ";
			minuteLocalized = Singleton<Localization>.Instance.Get("minute_abbr") + " ";
			secondLocalized = Singleton<Localization>.Instance.Get("second_abbr");
			timeLocalized = true;
		}

		// Zero hours or minutes are left out, but seconds always appear, so 3605 shows as hours
		// and seconds only, and 0 still prints "0" with the seconds label.
		if (hours > 0)
			s += hours.ToString() + hourLocalized;

		if (minutes > 0)
			s += minutes.ToString () + minuteLocalized;

		s += secs.ToString () + secondLocalized;

		return s;
	}

	public int Spin()
	{
		// Returns 0 without touching saved state when no spin is ready.
		if (SpinAvailable == false)
			return 0;

		// GetWheelTier also appends the current time to the spin history, so each call counts as a
		// spin.
		WheelTier tier = GetWheelTier();

		bool isTutorial = false;
		int numKeys = 0;

		// The first spin is fixed: the smallest key amount strictly above the gold chest's cost,
		// so the player can open it. For example, a cost of 5 with options 2, 4, 6 and 8 gives 6.
		// If no amount exceeds the cost, numKeys stays 0.
		if (Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 0)
		{
			WheelChest tutorialChest = WheelChests["gold"];
			isTutorial = true;
			List<WheelTierChance> chances = tier.ChancesOrdered();
			foreach (WheelTierChance levelChance in chances)
			{
				if (levelChance.NumKeys > tutorialChest.KeysCost)
				{
					numKeys = levelChance.NumKeys;
					break;
				}
			}
		}
		else
		{
			// random value: 0 - 1
			float rand = UnityEngine.Random.value;

			// The factored chance of keys
			float accumChance = 0;

			// We examine each tier, factoring the chance of the tier
			foreach (WheelTierChance tierChance in tier.Chances)
			{
				// Cumulative pick in list order: with chances 0.5, 0.3, 0.2 and rand 0.65, the
				// running sums are 0.5 (miss) and then 0.8 (hit), so the second entry wins. If the
				// chances sum below rand, no keys are given.
				accumChance += tierChance.Chance;
				if (rand <= accumChance)
				{
					numKeys = tierChance.NumKeys;
					break;
				}
			}
		}

		

		Singleton<SaveManager>.Instance.User.Keys += numKeys;
		// WheelTime moves to now, so any extra spins counted by SpinsAvailable are not kept.
		Singleton<SaveManager>.Instance.User.WheelTime = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;
		Singleton<SaveManager>.Instance.User.SetIntProgressPref("WheelSpinTutorial", 1, false);
		Singleton<SaveManager>.Instance.SaveUser();

		Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty , numKeys, "wheel_spin", 1, "wheel", "earn", Singleton<SaveManager>.Instance.User.Keys, "none", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "keys");
		Singleton<AnalyticsManager>.Instance.GameAction("wheel", (isTutorial)? "spin_tutorial" : "spin", tier.Tier, numKeys.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), String.Empty);

		return numKeys;
	}

	public WheelTier GetWheelTier()
	{
		// The history is a JSON array of timestamp strings, in seconds from the same base as
		// TotalSecondsFromBaseDate.
		string spinTimes = Singleton<SaveManager>.Instance.User.GetStringUserPref("WheelSpins", "[]");
		List<object> deserialized = Json.Deserialize(spinTimes) as List<object>;
		List<string> savedTimes = new List<string>();
		foreach (object obj in deserialized)
			savedTimes.Add(obj as string);

		// The window is tier count times wait; 3 tiers and 36000 give 108000 seconds. Spins inside
		// it pick the tier: 0 recent spins gives "Tier0", 1 gives "Tier1", and 5 with 3 tiers is
		// clamped to "Tier2". Keys must follow the "Tier0".."TierN-1" pattern.
		int windowSeconds = WheelTiers.Keys.Count * SpinWaitTime;
		int previousTime = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - windowSeconds;
		
		List<string> validTimes = new List<string>();

		// We keep the times that are valid (not expired)
		foreach (string time in savedTimes)
		{
			if (Int32.Parse(time) >= previousTime)
				validTimes.Add(time);
		}

		// We get the tier key that corresponds
		WheelTier tier = WheelTiers["Tier" + Mathf.Clamp(validTimes.Count, 0, (WheelTiers.Keys.Count-1))];
		
		// We want the current time
		validTimes.Add(Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate.ToString());
		
		// We save the valid list of times
		Singleton<SaveManager>.Instance.User.SetStringUserPref("WheelSpins", Json.Serialize(validTimes.ToArray()));

		// We get the spin tier that corresponds to the number of times the player spins the wheel
		//  We return the probabilities for that player
		return tier;
	}

	/// <summary>
	/// Rolls and grants a chest element, charges its key cost, then saves and logs. It returns null
	/// when the keys fall short or nothing is chosen.
	/// </summary>
	public WheelChestElem OpenChest(string chestKey)
	{
		WheelChest chest = WheelChests[chestKey];

		bool isTutorial = false;
		// Only the first gold chest after the spin tutorial counts as tutorial. This flag is set
		// before the key check below.
		if (Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 1 && Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelChestTutorial", 0) == 0 && chestKey == "gold")
		{
			Singleton<SaveManager>.Instance.User.SetIntProgressPref("WheelChestTutorial", 1, false);
			isTutorial = true;
		}

		if (ChestCanBeOpened(chestKey))
		{
			// random value: 0 - 1
			float rand = UnityEngine.Random.value;

			// The factored chance of the elements
			float accumChance = 0;

			WheelChestElem choosenElem = null;

			// We examine each element, factoring the chance of the element
			foreach (WheelChestElem chestElem in chest.Elems)
			{
				accumChance += chestElem.Chance;
				// Strict <, unlike Spin's <=. When Snowgies is off and the roll lands on
				// SnowgiesPowerUps, continue lets the running total carry on, so the next element
				// is taken, as its sum is still above rand.
				if (rand < accumChance)
				{
					if (!Singleton<AppConfig>.Instance.Snowgies && chestElem.Elem == "SnowgiesPowerUps")
					{
						continue;
					}
					
					choosenElem = chestElem;

					Singleton<SaveManager>.Instance.User.IncreaseProperty(chestElem.Elem, chestElem.Quantity, true);
					break;
				}
			}

			// First fallback when Snowgies is off: the first element in the list that is not
			// SnowgiesPowerUps.
			if (choosenElem == null && !Singleton<AppConfig>.Instance.Snowgies)
			{
				foreach (WheelChestElem chestElem in chest.Elems)
				{
					if (chestElem.Elem != "SnowgiesPowerUps")
					{
						choosenElem = chestElem;
						Singleton<SaveManager>.Instance.User.IncreaseProperty(chestElem.Elem, chestElem.Quantity, true);
						break;
					}
				}
			}

			// Last fallback when Snowgies is off: 20 Coins. With Snowgies on, a missed roll leaves
			// choosenElem null, and no keys are charged.
			if (choosenElem == null && !Singleton<AppConfig>.Instance.Snowgies)
			{
				choosenElem = new WheelChestElem("Coins", 20);
				Singleton<SaveManager>.Instance.User.IncreaseProperty(choosenElem.Elem, choosenElem.Quantity, true);
			}

			if (choosenElem != null)
			{
				// Keys are charged after the grant, and a single SaveUser persists both.
				Singleton<SaveManager>.Instance.User.Keys -= chest.KeysCost;
				Singleton<SaveManager>.Instance.SaveUser();

				string userId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
				string name = (isTutorial) ? "openChest_tutorial" : ("openChest_" + chestKey);
				Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userId , -chest.KeysCost, "wheel_open_chest", 1, "wheel", "use", Singleton<SaveManager>.Instance.User.Keys, "none", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "keys");
				Singleton<AnalyticsManager>.Instance.GameAction("wheel", name, choosenElem.Elem + "_"+ choosenElem.Quantity.ToString(), choosenElem.Quantity.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), String.Empty);
			
				if (choosenElem.Elem == "Coins")
				{
					Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userId , choosenElem.Quantity, name, 1, name, "earn", Singleton<SaveManager>.Instance.User.Coins, chestKey, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "coins");
				}
			}

			return choosenElem;
		}

		return null;
	}

	public bool ChestCanBeOpened(string chestKey)
	{
		WheelChest chest = WheelChests[chestKey];
        return Singleton<SaveManager>.Instance.User.Keys >= chest.KeysCost;
    }

	public void BuySpin(Action success, Action error)
	{
		Singleton<InAppsManager>.Instance.BuyWithVirtualCoin("wheelSpin",
			(inApp) =>
			{
				// A WheelTime of 1 makes nearly the whole clock count as elapsed, so a spin is
				// available at once, and Spin later resets it to now.
				Singleton<SaveManager>.Instance.User.WheelTime = 1;
				Singleton<SaveManager>.Instance.SaveUser();

				success.Invoke();
			}, error, false, true);
	}

	public void WatchVideo(System.Action callback = null)
	{
		Messenger.Broadcast<string,System.Action>("ShowVideo", "WheelAttempt", () =>
		{
			Singleton<SaveManager>.Instance.User.WheelTime = 1;

			Singleton<AnalyticsManager>.Instance.GameAction("wheel", "watch_video", String.Empty, String.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), String.Empty);
	
			if(callback != null)
				callback.Invoke();
		});
	}
}

public class WheelTier
{
	// Tier name
	public string				Tier;

	// List of chances

	public List<WheelTierChance>Chances;

	public WheelTier()
	{
		// Init the list
		Chances = new List<WheelTierChance>();
	}

	/// <summary>
	/// Returns a new list sorted by ascending NumKeys and leaves Chances in its stored order, which
	/// is the order Spin's random roll walks.
	/// </summary>
	public List<WheelTierChance> ChancesOrdered()
	{
		return Chances.OrderBy(x => x.NumKeys).ToList();
	}

	public override bool Equals(object obj)
	{
		return obj is WheelTier && ((WheelTier)obj).Tier == Tier && ConfigUtils.CompareLists(((WheelTier)obj).Chances, Chances);
	}
		
	public override int GetHashCode()
	{
		return Tier.GetHashCode() * Chances.GetHashCode();
	}
}

public class WheelTierChance
{
	public int					NumKeys;
	public float				Chance;

	public override bool Equals(object obj)
	{
		return obj is WheelTierChance && ((WheelTierChance)obj).NumKeys == NumKeys && ((WheelTierChance)obj).Chance == Chance;
	}

	public override int GetHashCode()
	{
		// + binds tighter than <<, so the whole sum is shifted. For NumKeys 2 and Chance 0.5 that
		// is (54 + 7) << 26, and only the sum's low six bits survive, at the top of the int.
		return NumKeys * 27 + Mathf.CeilToInt(Chance * 13f) << 26;
	}
}

public class WheelChest
{
	public int					KeysCost;
	public List<WheelChestElem> Elems;

	public WheelChest()
	{
		Elems = new List<WheelChestElem>();
	}

	public override bool Equals(object obj)
	{
		return obj is WheelChest && ((WheelChest)obj).KeysCost == KeysCost && ConfigUtils.CompareLists(((WheelChest)obj).Elems, Elems);
	}

	public override int GetHashCode()
	{
		// As above, the shift applies to the whole sum, which includes the Elems list's own hash
		// code.
		return KeysCost * 27 + (Elems.GetHashCode()) << 26;
	}
}

public class WheelChestElem
{
	public string				Elem;
	public float				Chance;
	public int					Quantity;

	public WheelChestElem()
	{
		Elem = String.Empty;
		Chance = 0f;
		Quantity = 0;
	}

	/// <summary>
	/// Builds an element with zero chance, as used for the 20-Coins fallback in OpenChest.
	/// </summary>
	public WheelChestElem (string elem, int quantity)
	{
		Elem = elem;
		Chance = 0f;
		Quantity = quantity;
	}

	public override bool Equals(object obj)
	{
		return obj is WheelChestElem && ((WheelChestElem)obj).Elem == Elem && ((WheelChestElem)obj).Chance == Chance && ((WheelChestElem)obj).Quantity == Quantity;
	}

	public override int GetHashCode()
	{
		// The shift applies to the whole sum of name hash, scaled chance and scaled quantity.
		return Elem.GetHashCode() + Mathf.CeilToInt(Chance * 27f) + Quantity * 13 << 26;
	}
}
