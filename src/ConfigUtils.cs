/*
 * Turns a configuration dictionary decoded by MiniJSON into typed values, one top-level section at
 * a time: starting amounts, store items and offers, treasures, roadblocks, wheel settings,
 * power-up lists and version strings. It also compares two such configurations key by key. Every
 * getter takes the whole decoded root, reads one key and catches all exceptions, so a missing or
 * malformed section yields a fallback or a partly filled result instead of an error; GetTestAB is
 * the one that does this without logging. CompareConfigs drives the comparison: GetConfigDiff
 * decodes both JSON strings and asks CompareKeys about each override key. CompareKeys runs the
 * matching getter on both roots and checks the results with the generic Compare helpers. No state
 * is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using MiniJSON;

/// <summary>
/// Holds no mutable state; the constants are the fallback starting amounts, and every method works
/// only on the dictionaries and strings passed in.
/// </summary>
public static class ConfigUtils
{
	// ----------------------------------------------------------
	// Defaults
	// ----------------------------------------------------------
	public const int _defaultCoins = 100;

	public const int _defaultLives = 5;

	public const int _defaultKeys = 0;

	public const int _defaultSnowgiesPowerUps = 3;

	public const int _defaultSuperAimPowerUps = 3;

	public const int _defaultSunBlastPowerUps = 3;

	public const int _defaultBoostersPackPowerUps = 3;

	public const int _defaultUndoPowerUps = 3;

	public const int _defaultFireballPowerUps = 3;

	public const int _defaultGrowingBallPreLevelPowerUps = 1;

	public const int _defaultDoubleBallPreLevelPowerUps = 1;

	public const int _defaultFireballPreLevelPowerUps = 1;

	/// <summary>
	/// Seeds all twelve outputs from the constants, then overwrites each one whose key appears
	/// under "defaults"; unrecognised keys are ignored. Values are assigned as the loop goes, so if
	/// one value fails to cast, outputs visited earlier keep their parsed numbers while the rest
	/// keep their constants. A missing "defaults" section throws KeyNotFoundException, which is
	/// caught, leaving all twelve at their constants.
	/// </summary>
	public static void GetDefaults(Dictionary<string, object> responseData, out int defaultCoins, out int defaultLives, out int defaultKeys, out int defaultSnowgies, out int defaultSuperAims, out int defaultSunBlasts, out int defaultBoostersPacks, out int defaultUndos, out int defaultFireballs, out int defaultGrowingBallsPreLevel, out int defaultDoubleBallsPreLevel, out int defaultFireballsPreLevel)
	{
		defaultCoins = _defaultCoins;
		defaultLives = _defaultLives;
		defaultKeys = _defaultKeys;
		defaultSnowgies = _defaultSnowgiesPowerUps;
		defaultSuperAims = _defaultSuperAimPowerUps;
		defaultSunBlasts = _defaultSunBlastPowerUps;
		defaultBoostersPacks = _defaultBoostersPackPowerUps;
		defaultUndos = _defaultUndoPowerUps;
		defaultFireballs = _defaultFireballPowerUps;
		defaultGrowingBallsPreLevel = _defaultGrowingBallPreLevelPowerUps;
		defaultDoubleBallsPreLevel = _defaultDoubleBallPreLevelPowerUps;
		defaultFireballsPreLevel = _defaultFireballPreLevelPowerUps;
		
		try
		{
			// A non-object "defaults" value becomes null through as; the foreach then throws
			// NullReferenceException and the constants stay.
			Dictionary<string, object> defaultConfig = responseData["defaults"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> kvPair in defaultConfig)
    		{
				if (kvPair.Key == "coins")
				{
					// MiniJSON boxes whole numbers as long, and C# can only unbox to the exact
					// boxed type, so each value is unboxed to long before narrowing to int; a
					// fractional value (boxed double) or a string fails here.
					defaultCoins = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "lives")
				{
					defaultLives = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "keys")
				{
					defaultKeys = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "snowgiesPowerUps")
				{
					defaultSnowgies = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "superAimPowerUps")
				{
					defaultSuperAims = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "sunBlastPowerUps")
				{
					defaultSunBlasts = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "boostersPackPowerUps")
				{
					defaultBoostersPacks = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "undoPowerUps")
				{
					defaultUndos = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "fireballPowerUps")
				{
					defaultFireballs = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "growingBallPreLevelPowerUps")
				{
					defaultGrowingBallsPreLevel = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "doubleBallPreLevelPowerUps")
				{
					defaultDoubleBallsPreLevel = (int)(long)kvPair.Value;
				}
				else if (kvPair.Key == "fireballPreLevelPowerUps")
				{
					defaultFireballsPreLevel = (int)(long)kvPair.Value;
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
	}
	
	/// <summary>
	/// Returns true unless the root holds a boolean "forceNetworkToSpendCoins"; a missing key or a
	/// non-boolean value such as the number 1 throws on lookup or unbox, and the true fallback is
	/// returned.
	/// </summary>
	public static bool GetForceNetworkToSpendCoins(Dictionary<string, object> responseData)
	{
		bool forceNetworkToSpendCoins = true;
		
		try
		{
			forceNetworkToSpendCoins = (bool) responseData["forceNetworkToSpendCoins"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return forceNetworkToSpendCoins;
	}

	// ----------------------------------------------------------
	// Snowgies
	// ----------------------------------------------------------
	public static bool GetSnowgies(Dictionary<string, object> responseData)
	{
		// Same pattern as GetForceNetworkToSpendCoins: true unless "snowgies" holds a boolean.
		bool snowgies = true;
		
		try
		{
			snowgies = (bool) responseData["snowgies"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return snowgies;
		
	}
	
	// ----------------------------------------------------------
	// InApps
	// ----------------------------------------------------------
	public static Dictionary<string, List<InAppConfig>> GetInAppsAllPlatforms(Dictionary<string, object> responseData)
	{
		// Always holds exactly these three platform keys; a platform that is absent or malformed
		// maps to an empty or shortened list rather than being left out, so CompareComplexDict
		// sees equal counts on both sides.
		Dictionary<string, List<InAppConfig>> inAppsAllPlatforms = new Dictionary<string, List<InAppConfig>>();
		inAppsAllPlatforms["iOS"] = GetInApps(responseData, "iOS");
		inAppsAllPlatforms["Android"] = GetInApps(responseData, "Android");
		inAppsAllPlatforms["Amazon"] = GetInApps(responseData, "Amazon");
		
		return inAppsAllPlatforms;
		
	}
	/// <summary>
	/// Builds one InAppConfig per element of inApps[platform], in array order. All elements share
	/// one try, so the first element missing a required key such as "coins", "price" or
	/// "unlimitedLivesTime" stops the loop: the list keeps the items already added and drops that
	/// one and all after it.
	/// </summary>
	public static List<InAppConfig> GetInApps(Dictionary<string, object> responseData, string platform = null)
	{
		List<InAppConfig> inAppConfigs = new List<InAppConfig>();

		try
		{
			Dictionary<string, object> inAppsData = responseData["inApps"] as Dictionary<string, object>;
			if (string.IsNullOrEmpty(platform))
			{
				platform = "iOS";
				platform = "Android";
			}
			// A platform key absent from "inApps" throws here, and the result is an empty list.
			List<object> inAppsDataPlatform = inAppsData[platform] as List<object>;
			foreach (object inAppsDataObject in inAppsDataPlatform)
			{
				Dictionary<string, object> inAppsDataElement = inAppsDataObject as Dictionary<string, object>;
				InAppConfig config = new InAppConfig();
				config.id = inAppsDataElement["id"] as string;
				config.icon = inAppsDataElement["icon"] as string;
				config.coins = (int)(long)inAppsDataElement["coins"];
				config.freeCoins = inAppsDataElement.ContainsKey("freeCoins") ? (string) inAppsDataElement["freeCoins"] : string.Empty; 
				// Price must be a fractional JSON number: MiniJSON boxes a literal with a decimal
				// point as double, so a whole price such as 2 (boxed long) fails this unbox and
				// stops the list, while 2.0 works.
				config.price = (float)(double)inAppsDataElement["price"];
				// Float concatenation uses the current culture's number format, so 0.99 becomes
				// "$0.99" where the decimal separator is a dot.
				config.formattedPrice = "$" + config.price;
				// These flags depend only on whether the key is present: "mostPopular": false
				// still yields true, and the same holds for "bestValue" and "noconsumable".
				config.mostPopular = inAppsDataElement.ContainsKey("mostPopular");
				config.bestValue = inAppsDataElement.ContainsKey("bestValue");
				config.notForChildren = false;
				config.unlimitedLivesTime = (int)(long)inAppsDataElement["unlimitedLivesTime"];
				config.noConsumable = inAppsDataElement.ContainsKey("noconsumable");
				if (inAppsDataElement.ContainsKey("offer"))
				{
					// All five offer keys are required, and a missing one throws and ends the list
					// at this item. The offer's old price and old formatted price are copied from
					// this item's own values, while oldId comes from the offer data.
					Dictionary<string, object> offerData = inAppsDataElement["offer"] as Dictionary<string, object>;
					InAppConfigOffer offer = new InAppConfigOffer();
					offer.upText = offerData["upText"] as string;
					offer.downText = offerData["downText"] as string;
					offer.oldId = offerData["oldId"] as string;
					offer.oldPrice = config.price;
					offer.oldFormattedPrice = config.formattedPrice;
					// ParseExact demands exactly this pattern, including two-digit seconds, with
					// invariant digits; any other shape throws FormatException, and a non-string
					// value arrives as null and throws too, ending the whole platform list.
					offer.initTime = DateTime.ParseExact(offerData["initTime"] as string, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					offer.endTime = DateTime.ParseExact(offerData["endTime"] as string, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					config.offer = offer;
				}
				
				inAppConfigs.Add(config);
			}
			
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return inAppConfigs;
	}

	// ----------------------------------------------------------
	// PromoInApps
	// ----------------------------------------------------------
	public static List<PromoInAppConfig> GetPromoInApps(Dictionary<string, object> responseData)
	{
		// Unlike "inApps", "promoInApps" is an object keyed by product id, and each key becomes
		// config.id. Entries come out in dictionary enumeration order, which CompareLists treats
		// as significant. "coins" must be a whole number and "name" a string, or the loop stops
		// with earlier entries kept.
		List<PromoInAppConfig> inAppConfigs = new List<PromoInAppConfig>();
		
		try
		{
			Dictionary<string, object> promoInAppsData = responseData["promoInApps"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> kvPair in promoInAppsData)
    		{
				Dictionary<string, object> promoInAppsRowData = kvPair.Value as Dictionary<string, object>;
				PromoInAppConfig config = new PromoInAppConfig();
				config.id = kvPair.Key;
				config.coins = (int)(long)promoInAppsRowData["coins"];
				config.name = (string)promoInAppsRowData["name"];
				config.noConsumable = promoInAppsRowData.ContainsKey("noconsumable");
				inAppConfigs.Add(config);
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return inAppConfigs;
		
	}

	public static Dictionary<string, int> GetVirtualInApps(Dictionary<string, object> responseData)
	{
		// Maps each key under "virtualInAppsPrices" to a whole-number price; a fractional or
		// string value stops the loop, and entries copied before it are kept.
		Dictionary<string, int> virtualInAppsPricesData = new Dictionary<string, int>();
		
		try
		{
			Dictionary<string, object> virtualInAppsData = responseData["virtualInAppsPrices"] as Dictionary<string, object>;

			foreach (KeyValuePair<string, object> kvPair in virtualInAppsData)
			{
				virtualInAppsPricesData[kvPair.Key] = (int)(long)kvPair.Value;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return virtualInAppsPricesData;

	}

	public static Dictionary<string, VirtualInAppOffer> GetVirtualInAppsOffers(Dictionary<string, object> responseData)
	{
		Dictionary<string,VirtualInAppOffer> virtualInAppsOffers = new Dictionary<string,VirtualInAppOffer>();
		
		try
		{
			Dictionary<string, object> virtualInAppsData = responseData["virtualInAppsPricesOffers"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> kvPair in virtualInAppsData)
			{
				VirtualInAppOffer offer = new VirtualInAppOffer();
				offer.id = kvPair.Key;
				// Each value is either a bare whole number or a two-element array [price,
				// condition]. For example, 50 unboxes directly to price 50 with no condition. [40,
				// "x"] makes the first unbox throw InvalidCastException, and the inner catch reads
				// price 40 and condition "x" from the list. A value that is neither fails again
				// inside the catch, and the outer catch keeps only the offers stored before it.
				try
				{
					offer.price = (int)(long)kvPair.Value;
				}
				catch
				{
					offer.price = (int)(long)(kvPair.Value as List<object>)[0];
					// A one-element list throws here on index 1, and a non-string second element
					// gives a null condition through as.
					offer.condition = (kvPair.Value as List<object>)[1] as string;
				}
				virtualInAppsOffers[kvPair.Key] = offer;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return virtualInAppsOffers;
		
	}

	// ----------------------------------------------------------
	// Boosters
	// ----------------------------------------------------------
	public static Dictionary<string, List<BallType>> GetContinuesBoosters(Dictionary<string, object> responseData)
	{
		// Maps each key under "continuesBoosters" to its array of BallType names. Enum.Parse is
		// case-sensitive and also accepts numeric strings. An unknown name throws and stops
		// everything: the list is stored before filling, so the current key keeps the boosters
		// parsed so far and later keys are absent.
		Dictionary<string, List<BallType>> continuesBoostersDict = new Dictionary<string, List<BallType>>();
		
		try
		{
			Dictionary<string,object> continuesBoostersDictResponse = responseData["continuesBoosters"] as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> kvPair in continuesBoostersDictResponse)
			{
				continuesBoostersDict[kvPair.Key] = new List<BallType>();
				foreach (object boosterName in (kvPair.Value as List<object>))
				{
					continuesBoostersDict[kvPair.Key].Add((BallType)Enum.Parse(typeof(BallType),boosterName as string));
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return continuesBoostersDict;
	}
	
	// ----------------------------------------------------------
	// Special Offers
	// ----------------------------------------------------------
	public static bool GetSpecialOffersActiveStatus(Dictionary<string, object> responseData)
	{
		// False unless "specialOffers" holds a boolean; this is a single switch, while the offers
		// themselves are read from "specialOffersData".
		bool specialOffersActive = false;
		
		try
		{
			specialOffersActive = (bool)responseData["specialOffers"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return specialOffersActive;
	}
	
	public static Dictionary<string, List<SpecialOffer>> GetSpecialOffersAllPlatforms(Dictionary<string, object> responseData)
	{
		// Same three fixed platform keys as GetInAppsAllPlatforms, so both sides of a comparison
		// always have matching keys.
		Dictionary<string, List<SpecialOffer>> specialOffersAllPlatforms = new Dictionary<string, List<SpecialOffer>>();
		specialOffersAllPlatforms["iOS"] = GetSpecialOffers(responseData, "iOS");
		specialOffersAllPlatforms["Android"] = GetSpecialOffers(responseData, "Android");
		specialOffersAllPlatforms["Amazon"] = GetSpecialOffers(responseData, "Amazon");
		
		return specialOffersAllPlatforms;
	}
	/// <summary>
	/// Reads specialOffersData[platform] and keeps only offers that pass three gates in order: a
	/// non-empty "id", a non-empty "inapp", and at least one entry under "elems". An offer that
	/// fails a gate is skipped, with a log only in debug builds, and the loop continues. A missing
	/// required key ("id", "inapp", "price", "elems") or an unparsable value throws instead, which
	/// abandons the rest of the platform list but keeps offers already added.
	/// </summary>
	public static List<SpecialOffer> GetSpecialOffers(Dictionary<string, object> responseData, string platform = null)
	{
		List<SpecialOffer> specialOffersData = new List<SpecialOffer>();
		
		try
		{
			Dictionary<string, object> specialOffersObject = responseData["specialOffersData"] as Dictionary<string, object>;
			if (string.IsNullOrEmpty(platform))
			{
				platform = "iOS";
				platform = "Android";
			}
			List<object> specialOffersList = specialOffersObject[platform] as List<object>;
			
			foreach (object specialOfferObject in specialOffersList)
			{
				Dictionary<string, object> specialOfferData = specialOfferObject as Dictionary<string, object>;
				SpecialOffer specialOffer = new SpecialOffer(string.Empty);
				specialOffer.id = specialOfferData["id"] as string;
				if (string.IsNullOrEmpty(specialOffer.id))
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log("A special offer has an invalid id");
					}
				}
				else
				{
					// "priority", "name", "conditions" and the time fields are optional; when
					// absent, they keep whatever the SpecialOffer constructor set.
					if (specialOfferData.ContainsKey("priority"))
					{
						specialOffer.priority = (int)(long)specialOfferData["priority"];
					}
					specialOffer.inapp = specialOfferData["inapp"] as string;
					if (string.IsNullOrEmpty(specialOffer.inapp))
					{
						if (Debug.isDebugBuild)
						{
							Debug.Log("Special offer " + specialOffer.id + " has an invalid in-app id");
						}
					}
					else
					{
						if (specialOfferData.ContainsKey("name"))
						{
							specialOffer.name = specialOfferData["name"] as string;
						}
						// As with in-app prices, price must be a fractional JSON number (boxed
						// double), or the rest of the list is lost.
						specialOffer.price = (float)(double)specialOfferData["price"];
						if (specialOfferData.ContainsKey("discount"))
						{
							// A non-string discount becomes null through as, while a missing key
							// gets the text "55" below.
							specialOffer.discount = specialOfferData["discount"] as string;
						}
						else
						{
							specialOffer.discount = "55";
						}
						if (specialOfferData.ContainsKey("initTime"))
						{
							string initTime = specialOfferData["initTime"] as string;
							if (!string.IsNullOrEmpty(initTime))
							{
								// Same exact pattern as in-app offer times; an empty string skips
								// parsing, and a malformed one throws FormatException.
								specialOffer.initTime = DateTime.ParseExact(initTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
							}
						}
						if (specialOfferData.ContainsKey("duration"))
						{
							string duration = specialOfferData["duration"] as string;
							if (!string.IsNullOrEmpty(duration))
							{
								// TimeSpan.Parse reads forms such as "1.02:30:00"
								// (days.hours:minutes:seconds) or "02:30" (two hours thirty
								// minutes); a malformed string throws and ends the list.
								specialOffer.duration = TimeSpan.Parse(specialOfferData["duration"] as string);
							}
						}
						
						if (specialOffer.duration != null)
						{
							// Repetitions is read only here, and "offset" is read only when
							// repetitions is above zero, so an offset given with zero or absent
							// repetitions is ignored.
							if (specialOfferData.ContainsKey("repetitions"))
							{
								specialOffer.repetitions = (int)(long)specialOfferData["repetitions"];
							}
							
							if (specialOffer.repetitions > 0 && specialOfferData.ContainsKey("offset"))
							{
								string repetitionsOffset = specialOfferData["offset"] as string;
								if (!string.IsNullOrEmpty(repetitionsOffset))
								{
									specialOffer.offset = TimeSpan.Parse(repetitionsOffset);
								}
							}
						}
						
						// The lower-case "endoffset" key is parsed independently of duration and
						// repetitions.
						if (specialOfferData.ContainsKey("endoffset"))
						{
							string endOffset = specialOfferData["endoffset"] as string;
							if (!string.IsNullOrEmpty(endOffset))
							{
								specialOffer.endOffset = TimeSpan.Parse(specialOfferData["endoffset"] as string);
							}
						}
						
						if (specialOfferData.ContainsKey("conditions"))
						{
							specialOffer.conditions = specialOfferData["conditions"] as string;
						}
						
						// "elems" is required: a missing key throws KeyNotFoundException, and a
						// non-object value becomes null, so the foreach throws.
						Dictionary<string, object> elements = specialOfferData["elems"] as Dictionary<string, object>;
						Dictionary<SpecialOfferElements, int> specialOfferElements = new Dictionary<SpecialOfferElements, int>();
						foreach (KeyValuePair<string, object> element in elements)
						{
							// Each key must name a SpecialOfferElements member exactly, because
							// Enum.Parse is case-sensitive, and each value must be a whole number;
							// otherwise the throw ends the platform list.
							specialOfferElements.Add((SpecialOfferElements)Enum.Parse(typeof(SpecialOfferElements), element.Key), (int)(long)element.Value);
						}
						// The offer is added only here, after all its fields are set, so none of
						// the skip paths above adds a half-built offer.
						if (specialOfferElements.Count > 0)
						{
							specialOffer.elements = specialOfferElements;
							specialOffersData.Add(specialOffer);
						}
						else
						{
							if (Debug.isDebugBuild)
							{
								Debug.LogError("Special offer " + specialOffer.id + " doesn't contain any element");
							}
						}
					}
				}
			}
			
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return specialOffersData;
	}

	// ----------------------------------------------------------
	// Treasures
	// ----------------------------------------------------------
	public static Dictionary<string, Treasure> GetTreasures(Dictionary<string, object> responseData)
	{
		Dictionary<string, Treasure> treasuresData = new Dictionary<string, Treasure>();
		
		try
		{
			// Each treasure id maps to an object; the hard cast on the next line throws
			// InvalidCastException for a non-object entry and stops the loop.
			Dictionary<string, object> treasuresObject = responseData["treasures"] as Dictionary<string, object>;

			foreach (string id in treasuresObject.Keys)
			{
				Dictionary<string, object> treasureData = (Dictionary<string, object>)treasuresObject[id];
				// TryGetValue leaves the object null when a key is absent. A missing "branch" or
				// "level" then fails the long unbox with NullReferenceException and stops the
				// loop. A missing "message" passes as a null string, and a missing "elements"
				// passes null to the Treasure constructor.
				object branchData = null;
				treasureData.TryGetValue("branch", out branchData);
				object levelData = null;
				treasureData.TryGetValue("level", out levelData);
				object elemsData = null;
				treasureData.TryGetValue("elements", out elemsData);
				object msgData = null;
				treasureData.TryGetValue("message", out msgData);

				Treasure treasureObject = new Treasure(id, (int)(long)branchData, (int)(long)levelData, elemsData, (string)msgData);

				treasuresData[id] = treasureObject;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return treasuresData;
	}

	// ----------------------------------------------------------
	// Roadblocks
	// ----------------------------------------------------------
	public static Dictionary<string, Roadblock> GetRoadblocks(Dictionary<string, object> responseData)
	{
		Dictionary<string, Roadblock> roadblocksData = new Dictionary<string, Roadblock>();
		
		try
		{
			List<object> rawRoadblocksList = responseData["roadblocks"] as List<object>;
			
			foreach (object rawRoadblock in rawRoadblocksList)
			{
				Dictionary<string, object> dictRoadblock = rawRoadblock as Dictionary<string, object>;
				// Entries lacking any of the three keys are skipped without a log, whereas type
				// errors stop the loop. The id goes through ToString, so a numeric id 7 is stored
				// under "7", and when two entries share an id the later one replaces the earlier.
				if ((dictRoadblock.ContainsKey("roadblock_id")) && (dictRoadblock.ContainsKey("level")) && (dictRoadblock.ContainsKey("hours")))
				{
					string roadblockId = dictRoadblock["roadblock_id"].ToString();
					int roadblockLevel = (int)(long)dictRoadblock["level"];
					int roadblockHours = (int)(long)dictRoadblock["hours"];
					
					roadblocksData[roadblockId] = new Roadblock(roadblockId, roadblockLevel, roadblockHours);
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return roadblocksData;
	}
	
	// ----------------------------------------------------------
	// Rate
	// ----------------------------------------------------------
	public static List<int> GetRatePopoverLevels(Dictionary<string, object> responseData)
	{
		List<int> ratePopoverLevels = new List<int>();
		
		try
		{
			List<object> ratePopoverLevelsRawList = responseData["ratePopoverLevels"] as List<object>;
			
			foreach (object level in ratePopoverLevelsRawList)
			{
				// Convert.ToInt32 accepts both MiniJSON number types and numeric strings; a double
				// is rounded to the nearest integer with halves going to the even one (2.5 becomes
				// 2, 3.5 becomes 4). Order and duplicates are kept, and CompareLists compares them
				// in that order.
				ratePopoverLevels.Add(Convert.ToInt32(level));
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return ratePopoverLevels;
	}
	
	public static int GetRateCoinsReward(Dictionary<string, object> responseData)
	{
		// Returns 0 when "rateCoinsReward" is missing or not a whole number.
		int rateCoinsReward = 0;
		
		try
		{
			rateCoinsReward = (int)(long)responseData["rateCoinsReward"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return rateCoinsReward;
	}

	public static UndoConfig GetUndoConfiguration(Dictionary<string, object> responseData)
	{
		UndoConfig undo;

		undo = new UndoConfig();
		// The three fields are set one by one, so a failure on a later key leaves the earlier
		// fields parsed and the rest as new UndoConfig() left them. "afterExtraBalls" must be a
		// JSON boolean, and "conditions" a string or null, for the casts.
		try
		{
			Dictionary<string, object> undoConfig = responseData["undo"] as Dictionary<string, object>;
			undo.surfacingTimes = (int)(long)undoConfig["surfacingTimes"];
			undo.afterExtraBalls = (bool)undoConfig["afterExtraBalls"];
			undo.conditions = (string)undoConfig["conditions"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return undo;
	}
	public static PowerUpType[] GetPowerUpsAvailable(Dictionary<string, object> responseData)
	{
		// This fallback list of three types is returned only when reading "powerups" throws.
		List<PowerUpType> powerUpsAvailable = new List<PowerUpType>() 
			{PowerUpType.SUPER_AIM, 
			 PowerUpType.FIREBALL,
			 PowerUpType.BOOSTERS_PACK };
		
		try
		{
			// Results are parsed into a separate list and swapped in only after the whole loop
			// finishes, so a failure mid-array returns the full fallback rather than a partial
			// list. Names outside the four cases are skipped silently, and an empty array yields
			// an empty result, not the fallback.
			List<PowerUpType> powerUpsTypes = new List<PowerUpType>();
			List<object> powerUpsObjects = responseData["powerups"] as List<object>;
			foreach (object powerUpObject in powerUpsObjects)
			{
				// ToString on each element: a JSON string matches by its text, while a number
				// becomes its digits and matches no case.
				switch (powerUpObject.ToString())
				{
					case "SUPER_AIM":
					{
						powerUpsTypes.Add(PowerUpType.SUPER_AIM);
						break;
					}
					case "SUN_BLAST":
					{
						powerUpsTypes.Add(PowerUpType.SUN_BLAST);
						break;
					}
					case "BOOSTERS_PACK":
					{
						powerUpsTypes.Add(PowerUpType.BOOSTERS_PACK);
						break;
					}
					case "FIREBALL":
					{
						powerUpsTypes.Add(PowerUpType.FIREBALL);
						break;
					}
				}
			}
			powerUpsAvailable = powerUpsTypes;
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return powerUpsAvailable.ToArray();
	}
	public static PowerUpType[] GetPreLevelPowerUpsAvailable(Dictionary<string, object> responseData)
	{
		List<PowerUpType> preLevelPowerUpsAvailable = new List<PowerUpType>() 
		{
				PowerUpType.SNOWGIES,
				PowerUpType.GROWING_BALL_PRE_LEVEL,
				PowerUpType.FIREBALL_PRE_LEVEL,
				PowerUpType.DOUBLE_BALL_PRE_LEVEL
		};
		
		try
		{
			// Same swap-in pattern as GetPowerUpsAvailable, with its own four-entry fallback; five
			// names are recognised, the four in the fallback plus SUPER_AIM.
			List<PowerUpType> powerUpsTypes = new List<PowerUpType>();
			List<object> powerUpsObjects = responseData["preLevelPowerups"] as List<object>;
			foreach (object powerUpObject in powerUpsObjects)
			{
				switch (powerUpObject.ToString())
				{
				case "SUPER_AIM":
				{
					powerUpsTypes.Add(PowerUpType.SUPER_AIM);
					break;
				}
				case "SNOWGIES":
				{
					powerUpsTypes.Add(PowerUpType.SNOWGIES);
					break;
				}
				case "FIREBALL_PRE_LEVEL":
				{
					powerUpsTypes.Add(PowerUpType.FIREBALL_PRE_LEVEL);
					break;
				}
				case "GROWING_BALL_PRE_LEVEL":
				{
					powerUpsTypes.Add(PowerUpType.GROWING_BALL_PRE_LEVEL);
					break;
				}
				case "DOUBLE_BALL_PRE_LEVEL":
				{
					powerUpsTypes.Add(PowerUpType.DOUBLE_BALL_PRE_LEVEL);
					break;
				}
				}
			}
			preLevelPowerUpsAvailable = powerUpsTypes;
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return preLevelPowerUpsAvailable.ToArray();
	}

	// ----------------------------------------------------------
	// Client Config
	// ----------------------------------------------------------
	public static string GetLocalizationVersion(Dictionary<string, object> responseData)
	{
		// Returns "0" only when the lookup throws; a present non-string value, such as a JSON
		// number, makes as return null instead.
		string localizationVersion = "0";
		
		try
		{
			localizationVersion = responseData["localizationVersion"] as string;
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return localizationVersion;
	}

	public static int GetMaxFTUELevel(Dictionary<string, object> responseData)
	{
		// Returns -1 when "maxFTUELevel" is missing or not a whole number.
		int maxFTUELevel = -1;
		
		try
		{
			maxFTUELevel = (int)(long)responseData["maxFTUELevel"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return maxFTUELevel;
	}

	public static string GetTestAB(Dictionary<string, object> responseData)
	{
		// Exceptions here are swallowed without logging, so a config without "testAB" quietly
		// keeps the initial value.
		string testAB = string.Empty;

		try
		{
			testAB = responseData["testAB"] as string;
		}
		catch(Exception)
		{
		}
		
		return testAB;
	}

	public static bool GetVerticalControl(Dictionary<string, object> responseData)
	{
		// True unless "verticalControl" holds a boolean.
		bool verticalControl = true;
		
		try
		{
			verticalControl = (bool)responseData["verticalControl"];
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return verticalControl;
	}

	public static bool GetWheelConfig(Dictionary<string, object> responseData, out bool active, out int spinWaitTime, out bool watchVideos)
	{
		// Outputs start at fallbacks (active true, spinWaitTime 10*60*60 = 36000, watchVideos
		// false) and are overwritten in order, so on failure some outputs may already hold config
		// values. For example, with "active": false and no "spinWaitTime", active is false,
		// spinWaitTime stays 36000 and the method returns false.
		bool success = false;
		active = true;
		spinWaitTime = 10 * 60 * 60;
		watchVideos = false;
		
		try
		{
			Dictionary<string, object> wheelConfig = responseData["wheelConfig"] as Dictionary<string, object>;
		
			active = (bool)wheelConfig["active"];
			spinWaitTime = (int)(long)wheelConfig["spinWaitTime"];
			// The JSON key is "watchVideoAds", feeding the watchVideos output; success is set only
			// after all three reads pass.
			watchVideos = (bool)wheelConfig["watchVideoAds"];
			
			success = true;
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}

		return success;
	}

	public static Dictionary<string, WheelTier> GetWheelTiers(Dictionary<string, object> responseData)
	{
		Dictionary<string, WheelTier> wheelTiers = new Dictionary<string, WheelTier>();
		
		try
		{
			Dictionary<string, object> wheelTiersData = responseData["wheelTiers"] as Dictionary<string, object>;
			foreach (string wheelTier in wheelTiersData.Keys)
			{
				Dictionary<string, object> wheelTierData = wheelTiersData[wheelTier] as Dictionary<string, object>;
				
				WheelTier w = new WheelTier();
				// The tier's name is its key under "wheelTiers".
				w.Tier = wheelTier;
				
				int totalCombinations = (int)(long)wheelTierData["totalCombinations"];
				
				// Parse chances
				List<object> chancesData = wheelTierData["chances"] as List<object>;
				foreach (object chanceData in chancesData)
				{
					List<object> chances = chanceData as List<object>;
					WheelTierChance wheelChance = new WheelTierChance();
					wheelChance.NumKeys = (int)(long)chances[0];
					// Each chance entry is a [numKeys, count] pair, and Chance is count divided by
					// the tier's totalCombinations. With totalCombinations 200, [3, 50] gives
					// NumKeys 3 and Chance 0.25. The division is done in float, so a
					// totalCombinations of 0 does not throw but yields Infinity, or NaN for a zero
					// count.
					wheelChance.Chance = (float)((int)(long)chances[1]) / (float)(totalCombinations);
					w.Chances.Add(wheelChance);
				}
				
				wheelTiers[wheelTier] = w;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return wheelTiers;
	}

	public static Dictionary<string, WheelChest> GetWheelChests(Dictionary<string, object> responseData)
	{
		Dictionary<string, WheelChest> wheelChests = new Dictionary<string, WheelChest>();
		 
		try
		{
			Dictionary<string, object> wheelChestsData = responseData["wheelChests"] as Dictionary<string, object>;
			foreach (string wheelChest in wheelChestsData.Keys)
			{
				WheelChest w = new WheelChest();
				Dictionary<string, object> wheelChestData = wheelChestsData[wheelChest] as Dictionary<string, object>;
				w.KeysCost = (int)(long)wheelChestData["keysCost"];
				int totalCombinations = (int)(long)wheelChestData["totalCombinations"];
				
				// Parse elems
				List<object> chestElemsData = wheelChestData["elems"] as List<object>;
				// The foreach casts each element to a dictionary, so a non-object element throws
				// InvalidCastException. That stops the whole chest list; chests finished earlier
				// are kept, and the current one is never stored.
				foreach (Dictionary<string, object> chestElemData in chestElemsData)
				{
					WheelChestElem chestElem = new WheelChestElem();
					chestElem.Elem = chestElemData["elem"] as string;
					// Same proportion rule as wheel tiers: chance 30 with totalCombinations 120
					// gives 0.25, while quantity is a separate whole count.
					chestElem.Chance = (float)((int)(long)chestElemData["chance"]) / (float)(totalCombinations);
					chestElem.Quantity = (int)(long)chestElemData["quantity"];
					w.Elems.Add(chestElem);
				}
				
				wheelChests[wheelChest] = w;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return wheelChests;
	}
	
	// ----------------------------------------------------------
	// Server Config
	// ----------------------------------------------------------
	public static string GetLevelsVersion(Dictionary<string, object> responseData)
	{
		// Same rule as GetLocalizationVersion: "0" only when the lookup throws, and null for a
		// non-string value.
		string levelsVersion = "0";
		
		try
		{
			levelsVersion = responseData["levelsVersion"] as string;
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return levelsVersion;
	}
	
	public static Dictionary<string, string> GetResources(Dictionary<string, object> responseData)
	{
		// Copies every key under "resources"; non-string values are stored as null entries rather
		// than dropped.
		Dictionary<string, string> resources = new Dictionary<string, string>();
		
		try
		{
			Dictionary<string, object> rawResources = responseData["resources"] as Dictionary<string, object>;
			foreach (string resourcesKey in rawResources.Keys)
			{
				resources[resourcesKey] = rawResources[resourcesKey] as string;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("[ConfigUtils] Error parsing JSON: " + e);
		}
		
		return resources;
	}
	
	// ----------------------------------------------------------
	// Static config reader
	// ----------------------------------------------------------
	public static Dictionary<string, object> GetConfigDiff(string defaultConfig, string overrideConfig, out string error)
	{
		// Returns null with error set when either string is not a JSON object or the override
		// object is empty. Otherwise error stays null, and the result maps each override key that
		// is new or differs to the override's raw value. Example: default
		// {"snowgies":true,"rateCoinsReward":50} and override
		// {"snowgies":true,"rateCoinsReward":80,"extra":1} give {"rateCoinsReward":80,"extra":1}.
		// Keys only in the default never appear.
		Dictionary<string, object> responseSingleConfig = null;
		Dictionary<string, object> responseDivergentConfig = null;
		error = null;
		
		try
		{
			responseSingleConfig = Json.Deserialize(defaultConfig) as Dictionary<string, object>;
		}
		catch (Exception)
		{
			error = "[ConfigEditor] Invalid default JSON.";
			return null;
		}
		
		// A top-level array or scalar becomes null through as and is rejected here, the same as
		// unparsable text.
		if (responseSingleConfig == null)
		{
			error = "[ConfigEditor] Invalid default JSON.";
			return null;
		}
		
		try
		{
			responseDivergentConfig = Json.Deserialize(overrideConfig) as Dictionary<string, object>;
		}
		catch (Exception)
		{
			error = "[ConfigEditor] Invalid override JSON.";
			return null;
		}
		
		if (responseDivergentConfig == null || responseDivergentConfig.Count == 0)
		{
			error = "[ConfigEditor] Override JSON is empty.";
			return null;
		}
		
		Dictionary<string, object> configDiff = new Dictionary<string, object>();
		
		// Because of short-circuit evaluation, CompareKeys runs only for keys present in both
		// configs. So backendUrl and backendRequestsTimeout, which it always reports equal, are
		// left out whenever the default has them, and keys it does not know report unequal and
		// always enter the diff.
		foreach (string key in responseDivergentConfig.Keys)
		{
			if (!responseSingleConfig.ContainsKey(key) || !CompareKeys(key, responseSingleConfig, responseDivergentConfig))
			{
				configDiff[key] = responseDivergentConfig[key];
			}
		}
		
		return configDiff;
	}

	/// <summary>
	/// Returns true only when the override changes nothing. On any GetConfigDiff error, it returns
	/// false with resultConfig set to string.Empty. Otherwise the default is decoded a second time
	/// so the merge writes into a fresh dictionary, each diff key overwrites or adds its override
	/// value, and the merged object is serialized back to JSON. Keys that compared equal keep the
	/// default's value, so an override's backendUrl is not carried over.
	/// </summary>
	public static bool CompareConfigs(string defaultConfig, string overrideConfig, out string resultConfig, out string error)
	{
		Dictionary<string, object> configDiff = GetConfigDiff(defaultConfig, overrideConfig, out error);
		if (error != null)
		{
			resultConfig = string.Empty;
			return false;
		}
		Dictionary<string, object> defaultConfigDictionary = Json.Deserialize(defaultConfig) as Dictionary<string, object>;

		foreach (string key in configDiff.Keys)
		{
			defaultConfigDictionary[key] = configDiff[key];
		}

		resultConfig = Json.Serialize(defaultConfigDictionary);

		return configDiff.Count <= 0;
	}
	
	// ----------------------------------------------------------
	// Comparators
	// ----------------------------------------------------------
	public static bool CompareKeys(string key, Dictionary<string, object> defaultDict, Dictionary<string, object> overrideDict)
	{
		// A true result means equal. Each case parses the key on both roots with the same getter
		// and compares the parsed values, not the raw JSON. Because getters fall back on failure,
		// two values that both fail to parse compare equal: "snowgies" set to the string "yes" on
		// both sides gives true and true. Differences in fields a getter does not read go unseen,
		// and unknown keys log a warning and return false.
		bool result = false;
		
		switch (key)
		{
			// These two keys are always reported equal, so they never reach the diff when the
			// default also has them.
			case "backendUrl":
			{
				result = true;
				break;
			}
			case "backendRequestsTimeout":
			{
				result = true;
				break;
			}
			case "defaults":
			{
				int defaultDefaultCoins;	 
				int defaultDefaultLives;	
				int defaultDefaultKeys;		
				int defaultDefaultSnowgies;	
				int defaultDefaultSuperAims;
				int defaultDefaultSunBlasts;
				int defaultDefaultBoostersPacks;
				int defaultDefaultUndos;
				int defaultDefaultFireballs;
				int defaultDefaultGrowingBallsPreLevel;
				int defaultDefaultDoubleBallsPreLevel;
				int defaultDefaultFireballsPreLevel;
				GetDefaults(defaultDict, out defaultDefaultCoins, out defaultDefaultLives, out defaultDefaultKeys, out defaultDefaultSnowgies, out defaultDefaultSuperAims, out defaultDefaultSunBlasts, out defaultDefaultBoostersPacks, out defaultDefaultUndos, out defaultDefaultFireballs, out defaultDefaultGrowingBallsPreLevel, out defaultDefaultDoubleBallsPreLevel, out defaultDefaultFireballsPreLevel);
				
				int overrideDefaultCoins;	 
				int overrideDefaultLives;	
				int overrideDefaultKeys;		
				int overrideDefaultSnowgies;	
				int overrideDefaultSuperAims;
				int overrideDefaultSunBlasts;
				int overrideDefaultBoostersPacks;
				int overrideDefaultUndos;
				int overrideDefaultFireballs;
				int overrideDefaultGrowingBallsPreLevel;
				int overrideDefaultDoubleBallsPreLevel;
				int overrideDefaultFireballsPreLevel;
				GetDefaults(overrideDict, out overrideDefaultCoins, out overrideDefaultLives, out overrideDefaultKeys, out overrideDefaultSnowgies, out overrideDefaultSuperAims, out overrideDefaultSunBlasts, out overrideDefaultBoostersPacks, out overrideDefaultUndos, out overrideDefaultFireballs, out overrideDefaultGrowingBallsPreLevel, out overrideDefaultDoubleBallsPreLevel, out overrideDefaultFireballsPreLevel);
				
				// Only the twelve recognised amounts are compared; an extra sub-key under
				// "defaults" makes no difference.
				result = 
					(defaultDefaultCoins == overrideDefaultCoins) &&
					(defaultDefaultLives == overrideDefaultLives) &&
					(defaultDefaultKeys == overrideDefaultKeys) &&
					(defaultDefaultSnowgies == overrideDefaultSnowgies) &&
					(defaultDefaultSuperAims == overrideDefaultSuperAims) &&
					(defaultDefaultSunBlasts == overrideDefaultSunBlasts) &&
					(defaultDefaultBoostersPacks == overrideDefaultBoostersPacks) &&
					(defaultDefaultUndos == overrideDefaultUndos) &&
					(defaultDefaultFireballs == overrideDefaultFireballs) &&
					(defaultDefaultGrowingBallsPreLevel == overrideDefaultGrowingBallsPreLevel) &&
					(defaultDefaultDoubleBallsPreLevel == overrideDefaultDoubleBallsPreLevel) &&
					(defaultDefaultFireballsPreLevel == overrideDefaultFireballsPreLevel);
				
				break;
			}
			case "forceNetworkToSpendCoins":
			{
				bool defaultForceNetworkToSpendCoins = GetForceNetworkToSpendCoins(defaultDict);
				bool overrideForceNetworkToSpendCoins = GetForceNetworkToSpendCoins(overrideDict);
				result = defaultForceNetworkToSpendCoins.Equals(overrideForceNetworkToSpendCoins);
				
				break;
			}
			case "snowgies":
			{
				bool defaultSnowgies = GetSnowgies(defaultDict);
				bool overrideSnowgies = GetSnowgies(overrideDict);
				result = defaultSnowgies.Equals(overrideSnowgies);
				
				break;
			}
			case "inApps":
			{
				Dictionary<string, List<InAppConfig>> defaultInApps = GetInAppsAllPlatforms(defaultDict);
				Dictionary<string, List<InAppConfig>> overrideInApps = GetInAppsAllPlatforms(overrideDict);
				// Compares per platform, list against list in order, using each InAppConfig's
				// Equals.
				result = CompareComplexDict<List<InAppConfig>>(defaultInApps, overrideInApps, CompareLists<InAppConfig>);
				
				break;
			}
			case "promoInApps":
			{
				List<PromoInAppConfig> defaultPromoInApps = GetPromoInApps(defaultDict);
				List<PromoInAppConfig> overridePromoInApps = GetPromoInApps(overrideDict);
				result = CompareLists<PromoInAppConfig>(defaultPromoInApps, overridePromoInApps);
				
				break;
			}
			case "virtualInAppsPrices":
			{
				Dictionary<string, int> defaultVirtualInApps = GetVirtualInApps(defaultDict);
				Dictionary<string, int> overrideVirtualInApps = GetVirtualInApps(overrideDict);
				result = CompareSimpleDict<int>(defaultVirtualInApps, overrideVirtualInApps);
				
				break;
			}
			case "virtualInAppsPricesOffers":
			{
				Dictionary<string, VirtualInAppOffer> defaultVirtualInAppsOffer = GetVirtualInAppsOffers(defaultDict);
				Dictionary<string, VirtualInAppOffer> overrideVirtualInAppsOffer = GetVirtualInAppsOffers(overrideDict);
				result = CompareSimpleDict<VirtualInAppOffer>(defaultVirtualInAppsOffer, overrideVirtualInAppsOffer);
				
				break;
			}
			case "specialOffers":
			{
				bool defaultSpecialOffer = GetSpecialOffersActiveStatus(defaultDict);
				bool overrideSpecialOffer = GetSpecialOffersActiveStatus(overrideDict);
				result = defaultSpecialOffer.Equals(overrideSpecialOffer);

				break;
			}
			case "specialOffersData":
			{
				Dictionary<string, List<SpecialOffer>> defaultSpecialOffers = GetSpecialOffersAllPlatforms(defaultDict);
				Dictionary<string, List<SpecialOffer>> overrideSpecialOffers = GetSpecialOffersAllPlatforms(overrideDict);
				result = CompareComplexDict<List<SpecialOffer>>(defaultSpecialOffers, overrideSpecialOffers, CompareLists<SpecialOffer>);
				
				break;
			}
			case "treasures":
			{
				Dictionary<string, Treasure> defaultTreasures = GetTreasures(defaultDict);
				Dictionary<string, Treasure> overrideTreasures = GetTreasures(overrideDict);
				result = CompareSimpleDict<Treasure>(defaultTreasures, overrideTreasures);
				
				break;
			}
			case "roadblocks":
			{
				Dictionary<string, Roadblock> defaultRoadblocks = GetRoadblocks(defaultDict);
				Dictionary<string, Roadblock> overrideRoadblocks = GetRoadblocks(overrideDict);
				result = CompareSimpleDict<Roadblock>(defaultRoadblocks, overrideRoadblocks);
				
				break;
			}
			case "ratePopoverLevels":
			{
				List<int> defaultRatePopoverLevels = GetRatePopoverLevels(defaultDict);
				List<int> overrideRatePopoverLevels = GetRatePopoverLevels(overrideDict);
				result = CompareLists<int>(defaultRatePopoverLevels, overrideRatePopoverLevels);
				
				break;
			}
			case "rateCoinsReward":
			{
				int defaultRateCoins = GetRateCoinsReward(defaultDict);
				int overrideRateCoins = GetRateCoinsReward(overrideDict);
				result = defaultRateCoins.Equals(overrideRateCoins);
				
				break;
			}
			case "undo":
			{
				UndoConfig defaultUndoConfiguration = GetUndoConfiguration(defaultDict);
				UndoConfig overrideUndoConfiguration = GetUndoConfiguration(overrideDict);
				// What counts as equal here is whatever UndoConfig.Equals defines.
				result = defaultUndoConfiguration.Equals(overrideUndoConfiguration);
				
				break;
			}
			case "powerups":
			{
				PowerUpType[] defaultPowerUpsAvailable = GetPowerUpsAvailable(defaultDict);
				PowerUpType[] overridePowerUpsAvailable = GetPowerUpsAvailable(overrideDict);
				// Order matters: the same power-ups listed in another order compare unequal.
				result = CompareArrays<PowerUpType>(defaultPowerUpsAvailable, overridePowerUpsAvailable);
				break;
			}
			case "preLevelPowerups":
			{
				PowerUpType[] defaultPowerUpsAvailable = GetPreLevelPowerUpsAvailable(defaultDict);
				PowerUpType[] overridePowerUpsAvailable = GetPreLevelPowerUpsAvailable(overrideDict);
				result = CompareArrays<PowerUpType>(defaultPowerUpsAvailable, overridePowerUpsAvailable);
				break;
			}
			case "localizationVersion":
			{
				string defaultLocalizationVersion = GetLocalizationVersion(defaultDict);
				string overrideLocalizationVersion = GetLocalizationVersion(overrideDict);
				result = string.Equals(defaultLocalizationVersion, overrideLocalizationVersion);
				break;
			}
			case "maxFTUELevel":
			{
				int defaultMaxFTUELevel = GetMaxFTUELevel(defaultDict);
				int overrideMaxFTUELevel = GetMaxFTUELevel(overrideDict);
				result = defaultMaxFTUELevel.Equals(overrideMaxFTUELevel);
				break;
			}
			case "testAB":
			{
				string defaultTestAB = GetTestAB(defaultDict);
				string overrideTestAB = GetTestAB(overrideDict);
				result = string.Equals(defaultTestAB, overrideTestAB);
				break;
			}
			case "verticalControl":
			{
				bool defaultVerticalControl = GetVerticalControl(defaultDict);
				bool overrideVerticalControl = GetVerticalControl(overrideDict);
				result = defaultVerticalControl.Equals(overrideVerticalControl);
				break;
			}
			case "wheelConfig":
			{
				bool defaultWheelActive;
				int defaultWheelSpinWaitTime;
				bool defaultWheelWatchVideos;
				bool success = GetWheelConfig(defaultDict, out defaultWheelActive, out defaultWheelSpinWaitTime, out defaultWheelWatchVideos);
				
				bool overrideWheelActive;
				int overrideWheelSpinWaitTime;
				bool overrideWheelWatchVideos;
				// If the default wheelConfig fails to parse, the override is not read and the key
				// counts as different; an override that fails to parse gives the same result.
				result = success && GetWheelConfig(overrideDict, out overrideWheelActive, out overrideWheelSpinWaitTime, out overrideWheelWatchVideos) &&
					(defaultWheelActive == overrideWheelActive) &&
					(defaultWheelSpinWaitTime == overrideWheelSpinWaitTime) &&
					(defaultWheelWatchVideos == overrideWheelWatchVideos);
				
				break;
			}
			case "wheelTiers":
			{
				Dictionary<string, WheelTier> defaultWheelTiers = GetWheelTiers(defaultDict);
				Dictionary<string, WheelTier> overrideWheelTiers = GetWheelTiers(overrideDict);
				result = CompareSimpleDict<WheelTier>(defaultWheelTiers, overrideWheelTiers);
				break;
			}
			case "wheelChests":
			{
				Dictionary<string, WheelChest> defaultWheelChests = GetWheelChests(defaultDict);
				Dictionary<string, WheelChest> overrideWheelChests = GetWheelChests(overrideDict);
				result = CompareSimpleDict<WheelChest>(defaultWheelChests, overrideWheelChests);
				break;
			}
			case "levelsVersion":
			{
				string defaultLevelsVersion = GetLevelsVersion(defaultDict);
				string overrideLevelsVersion = GetLevelsVersion(overrideDict);
				result = string.Equals(defaultLevelsVersion, overrideLevelsVersion);
				break;
			}
			case "resources":
			{
				Dictionary<string, string> defaultResources = GetResources(defaultDict);
				Dictionary<string, string> overrideResources = GetResources(overrideDict);
				result = CompareSimpleDict<string>(defaultResources, overrideResources);
				break;
			}
			default:
			{
				Debug.LogWarning("[ConfigUtils] Error comparing configs. There is no information about the key " + key + ".");
				break;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns true when both lists have the same count and each pair at the same index is Equal,
	/// so [1,2] against [2,1] is false and two empty lists are equal. Once finalCheck is false, the
	/// &amp;&amp; stops calling Equals, but the loop still runs to the end. A null list throws on
	/// Count.
	/// </summary>
	public static bool CompareLists<T>(List<T> l1, List<T> l2)
	{
		bool result = false;
		
		if (l1.Count == l2.Count)
		{
			bool finalCheck = true;
  			for (int i=0; i<l1.Count; i++)
			{
				finalCheck = finalCheck && l1[i].Equals(l2[i]);
			}
			result = finalCheck;
		}
  		
		return result;
	}
	
	/// <summary>
	/// Same rule as CompareLists, applied to arrays by Length and index.
	/// </summary>
	public static bool CompareArrays<T>(T[] l1, T[] l2)
	{
		bool result = false;
		
		if (l1.Length == l2.Length)
		{
			bool finalCheck = true;
			for (int i=0; i<l1.Length; i++)
			{
				finalCheck = finalCheck && l1[i].Equals(l2[i]);
			}
			result = finalCheck;
		}
		
		return result;
	}
	
	/// <summary>
	/// Equal counts plus every d1 key present in d2 with an Equal value means d2 has no extra keys,
	/// so key order does not matter. For example, {a:1,b:2} against {b:2,a:1} is true, while {a:1}
	/// against {a:1,b:2} fails at the count check.
	/// </summary>
	public static bool CompareSimpleDict<T>(Dictionary<string, T> d1, Dictionary<string, T> d2)
	{
		bool result = false;

		if (d1.Count == d2.Count)
		{
			bool finalCheck = true;
			foreach (KeyValuePair<string, T> kv in d1)
			{
				finalCheck = finalCheck && d2.ContainsKey(kv.Key) && d1[kv.Key].Equals(d2[kv.Key]);
			}
			result = finalCheck;
		}

		return result;
	}
	
	/// <summary>
	/// Works like CompareSimpleDict, but values go through valueComparer, so dictionaries of lists
	/// are compared element by element (for example with CompareLists) instead of by the lists' own
	/// Equals.
	/// </summary>
	public static bool CompareComplexDict<T>(Dictionary<string, T> d1, Dictionary<string, T> d2, Func<T, T, bool> valueComparer)
	{
		bool result = false;

		if (d1.Count == d2.Count)
		{
			bool finalCheck = true;
			foreach (KeyValuePair<string, T> kv in d1)
			{
				finalCheck = finalCheck && d2.ContainsKey(kv.Key) && valueComparer(d1[kv.Key], d2[kv.Key]);
			}
			result = finalCheck;
		}

		return result;
	}
}
