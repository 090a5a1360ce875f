/*
 * Models a timed special offer, stores it in PlayerPrefs as one dash-separated string under its
 * id, and chooses which offer to show. SelectSpecialOffer starts from AppConfig's list and
 * removes, in order, excluded ids, offers the current Facebook user already bought, offers whose
 * conditions fail, offers starting before the current offer's end plus its end offset, and expired
 * ones, then picks by priority. SaveCurrentSpecialOffer persists the chosen offer and caches it in
 * the static currentSpecialOffer, which the selection compares against. End times come from the
 * start, duration, repetitions and offsets, and are judged against the server's clock.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;

public class SpecialOffer
{
	/// <summary>
	/// SelectSpecialOffer weighs candidates against this value; SaveCurrentSpecialOffer sets it and
	/// DeleteCurrentSpecialOffer clears it.
	/// </summary>
	public static SpecialOffer currentSpecialOffer = null;

	public string id;
	public int priority;
	public string inapp;
	public string name;
	public float price;
	public string discount;
	public DateTime? initTime; // Nullable se carga con valor null
	public TimeSpan? duration; // Nullable se carga con valor null
	public int repetitions;
	public TimeSpan? offset; // Nullable se carga con valor null
	public TimeSpan? endOffset; // Nullable se carga con valor null
	public string conditions;
	/// <summary>
	/// Maps each element type to an amount; it is serialized as alternating key and value tokens
	/// after the last dash.
	/// </summary>
	public Dictionary<SpecialOfferElements, int> elements;

	/// <summary>
	/// An empty or omitted id yields a blank offer with every field null or zero; any other id is
	/// read back from the PlayerPrefs entry saved under that key.
	/// </summary>
	public SpecialOffer(string idToLoad = "")
	{
		if (string.IsNullOrEmpty(idToLoad))
		{
			this.id = null;
			this.priority = 0;
			this.inapp = null;
			this.name = null;
			this.price = 0.0f;
			this.discount = null;
			this.initTime = null;
			this.duration = null;
			this.repetitions = 0;
			this.offset = null;
			this.endOffset = null;
			this.conditions = null;
			this.elements = null;
		}
		else
		{
			LoadFromPlayerPrefs(idToLoad);
		}
	}

	public string formattedPrice
	{
		get{
			// Puts a dollar sign before price's default string form, so 4.99 is shown as $4.99 in
			// a culture that uses a decimal point.
			return "$" + price;
		}
	}

	public void SaveToPlayerPrefs()
	{
		// The layout is
		// priority-inapp-name-price-discount-initTime-duration-repetitions-offset-endOffset-conditions-
		// followed by the elements. Null times become empty fields so LoadFromPlayerPrefs can
		// restore them as null, and the invariant date format uses slashes and colons, so it adds
		// no dash of its own.
		StringBuilder stringBuilder = new StringBuilder(priority + "-" + inapp + "-" + name + "-" + price + "-" + discount + "-" + (initTime != null ? ((DateTime)initTime).ToString("yyyy'/'MM'/'dd HH':'mm':'ss", CultureInfo.InvariantCulture) : string.Empty) + "-" + (duration != null ? duration.ToString() : string.Empty) + "-" + repetitions + "-" + (offset != null ? offset.ToString() : string.Empty) + "-" + (endOffset != null ? endOffset.ToString() : string.Empty) + "-" + conditions + "-");
		foreach (KeyValuePair<SpecialOfferElements, int> kvp in elements)
		{
			// Each pair appends key;value;, so the trailing semicolon leaves an empty last token
			// when the string is read back.
			stringBuilder.Append(kvp.Key + ";" + kvp.Value + ";");
		}
		// The entry is keyed by the offer's own id, the same key the constructor reads from.
		PlayerPrefs.SetString(id, stringBuilder.ToString());
	}

	void LoadFromPlayerPrefs(string idToLoad)
	{
		string infoString = PlayerPrefs.GetString(idToLoad);
		// Indexes 0 to 10 follow the layout written by SaveToPlayerPrefs, and index 11 holds all
		// the element tokens.
		string[] infoArray = infoString.Split('-');

		this.id = idToLoad;
		this.priority = int.Parse(infoArray[0]);
		this.inapp = infoArray[1];
		this.name = infoArray[2];
		this.price = float.Parse(infoArray[3]);
		this.discount = infoArray[4];
		if (!string.IsNullOrEmpty(infoArray[5]))
		{
			DateTime parsedInitTime;
			// Dates are expected in the exact invariant format that SaveToPlayerPrefs writes; any
			// other text falls back to DateTime.Parse under the current culture.
			if (!DateTime.TryParseExact(infoArray[5], "yyyy'/'MM'/'dd HH':'mm':'ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedInitTime))
			{
				parsedInitTime = DateTime.Parse(infoArray[5]);
			}
			this.initTime = parsedInitTime;
		}
		else
		{
			this.initTime = null;
		}
		if (!string.IsNullOrEmpty(infoArray[6]))
		{
			this.duration = TimeSpan.Parse(infoArray[6]);
		}
		else
		{
			this.duration = null;
		}
		this.repetitions = int.Parse(infoArray[7]);
		if (!string.IsNullOrEmpty(infoArray[8]))
		{
			this.offset = TimeSpan.Parse(infoArray[8]);
		}
		else
		{
			this.offset = null;
		}
		if (!string.IsNullOrEmpty(infoArray[9]))
		{
			this.endOffset = TimeSpan.Parse(infoArray[9]);
		}
		else
		{
			this.endOffset = null;
		}
		this.conditions = infoArray[10];
		// Splitting X;3; gives X, 3 and an empty token. Stepping by two reaches that empty token,
		// which the check below skips. An empty dictionary gives one empty token and no entries.
		string[] elementsArray = infoArray[11].Split(';');
		this.elements = new Dictionary<SpecialOfferElements, int>();
		for (int i = 0; i < elementsArray.Length; i += 2)
		{
			if (!string.IsNullOrEmpty(elementsArray[i]))
			{
				// Keys are parsed by enum member name, and a repeated key makes Dictionary.Add
				// throw.
				this.elements.Add((SpecialOfferElements)Enum.Parse(typeof(SpecialOfferElements), elementsArray[i]), int.Parse(elementsArray[i + 1]));
			}
		}
	}

	/// <summary>
	/// Returns null when there is no duration, which callers treat as an offer that never ends.
	/// Otherwise end = start + duration × (repetitions + 1), plus offset × repetitions when
	/// repetitions is positive and an offset is set. For example, duration 2 h, repetitions 2 and
	/// offset 30 min give start + 6 h + 1 h = start + 7 h.
	/// </summary>
	public DateTime? GetEndTime()
	{
		TimeSpan timeDuration = new TimeSpan();
		if (this.duration != null)
		{
			for (int i = 0; i < repetitions + 1; i++)
			{
				timeDuration = timeDuration.Add((TimeSpan)duration);
			}
		}
		else
		{
			return null;
		}

		DateTime? res = null;
		if (this.initTime != null)
		{
			res = ((DateTime)initTime).Add(timeDuration);
		}
		else
		{
			// para compatibilidad con versiones anteriores
			if (PlayerPrefs.HasKey(this.id + "InitTime"))
			{
				// This start is the server time that SaveInitTimeFromServer stored under id +
				// "InitTime".
				res = DateTime.Parse(PlayerPrefs.GetString(this.id + "InitTime")).Add(timeDuration);
			}
			else
			{
				// Si initTime es nulo, utilizamos la fecha de inicio entregada por el servidor
				res = AppConfig.Instance.NowDateFromServer.Add(timeDuration);
			}
		}

		// The offset is added once per repetition, so an offer with repetitions 0 gets no offset.
		if (this.repetitions > 0 && this.offset != null)
		{
			timeDuration = new TimeSpan();
			for (int i = 0; i < repetitions; i++)
				timeDuration = timeDuration.Add((TimeSpan)this.offset);
			res = ((DateTime)res).Add(timeDuration);
		}
		return res;
	}

	/// <summary>
	/// Adds endOffset, or zero when it is null, to GetEndTime, and stays null for offers with no
	/// end. SelectSpecialOffer uses the result as the earliest time another dated offer may start
	/// after the current one.
	/// </summary>
	public DateTime? GetEndTimePlusOffset()
	{
		// Nullable se carga con valor null
		DateTime? res = null;
		if (this.GetEndTime() != null)
		{
			res = ((DateTime)this.GetEndTime()).Add(this.endOffset != null ? (TimeSpan)this.endOffset : new TimeSpan());
		}
		return res;
	}

	public void SaveInitTimeFromServer()
	{
		// Only offers without a fixed initTime need a saved start. It is written in the current
		// culture's default format and read back by DateTime.Parse in GetEndTime.
		if (this.initTime == null)
			PlayerPrefs.SetString(this.id + "InitTime", AppConfig.Instance.NowDateFromServer.ToString());
	}

	public bool ContinueBeingValid()
	{
		bool res = true;
		// An offer with no end stays valid. Otherwise its end must be strictly later than server
		// time, so the offer lapses at the exact end instant.
		res = (this.GetEndTime() == null || (this.GetEndTime() != null && ((DateTime)this.GetEndTime()).CompareTo(AppConfig.Instance.NowDateFromServer) > 0));
		// Empty conditions pass; otherwise BusinessRules decides.
		res = res && (string.IsNullOrEmpty(this.conditions) || BusinessRules.Instance.CheckCondition(this.conditions, null));
		return res;
	}

	/// <summary>
	/// Builds a space-separated dump in which absent values print as placeholders: no_initTime,
	/// infinite, zero offsets and no_conditions. The elements are listed inside braces.
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(id + " ");
		stringBuilder.Append(priority + " ");
		stringBuilder.Append(inapp + " ");
		stringBuilder.Append(name + " ");
		stringBuilder.Append(price + " ");
		stringBuilder.Append(formattedPrice + " ");
		stringBuilder.Append(discount + " ");
		if(initTime != null)
		{
			stringBuilder.Append(initTime + " ");
		}
		else
		{
			stringBuilder.Append("no_initTime ");
		}
		if(duration != null)
		{
			stringBuilder.Append(duration + " ");
		}
		else
		{
			stringBuilder.Append("infinite ");
		}
		stringBuilder.Append(repetitions + " ");
		if(offset != null)
		{
			stringBuilder.Append(offset + " ");
		}
		else
		{
			stringBuilder.Append(TimeSpan.Zero + " ");
		}
		if(endOffset != null)
		{
			stringBuilder.Append(endOffset + " ");
		}
		else
		{
			stringBuilder.Append(TimeSpan.Zero + " ");
		}
		if (!string.IsNullOrEmpty(conditions))
		{
			stringBuilder.Append(conditions + " ");
		}
		else
		{
			stringBuilder.Append("no_conditions ");
		}
		stringBuilder.Append("{");
		foreach(var pair in elements)
		{
			stringBuilder.Append(" " + pair.Key + " " + pair.Value);
		}
		stringBuilder.Append(" }");
		return stringBuilder.ToString();
	}

	public override bool Equals(object obj)
	{
		// All scalar fields are compared with ==. For the nullable dates and spans this is true
		// when both are null or both hold equal values.
		bool res = (obj is SpecialOffer && 
		            ((SpecialOffer)obj).id == id && 
		            ((SpecialOffer)obj).priority == priority && 
		            ((SpecialOffer)obj).inapp == inapp && 
		            ((SpecialOffer)obj).name == name && 
		            ((SpecialOffer)obj).price == price && 
		            ((SpecialOffer)obj).discount == discount &&
		            ((SpecialOffer)obj).initTime == initTime &&
		            ((SpecialOffer)obj).duration == duration &&
		            ((SpecialOffer)obj).repetitions == repetitions &&
		            ((SpecialOffer)obj).offset == offset &&
		            ((SpecialOffer)obj).endOffset == endOffset &&
		            ((SpecialOffer)obj).conditions == conditions);
		
		if(res)
		{
			// Each element entry of this offer must exist in the other offer with the same amount.
			foreach(SpecialOfferElements key in elements.Keys)
			{
				if(!((SpecialOffer)obj).elements.ContainsKey(key) || ((SpecialOffer)obj).elements[key] != elements[key])
				{
					return false;
				}
			}
		}
		return res;
	}

	public override int GetHashCode()
	{
		// Hashes only the id, which Equals also compares, so equal offers hash alike.
		return id.GetHashCode();
	}

	/// <summary>
	/// Returns null as soon as the candidate list empties at any stage. It also returns null when a
	/// current offer exists and no candidate outranks it.
	/// </summary>
	public static SpecialOffer SelectSpecialOffer(string[] excludedArray = null)
	{
		if (AppConfig.Instance.SpecialOffers.Count == 0)
		{
			// This means special offers has not loaded yet from the server
			return null;
		}

		List<SpecialOffer> validSpecialOffers = new List<SpecialOffer>(AppConfig.Instance.SpecialOffers);

		if (excludedArray != null && excludedArray.Length > 0)
		{
			for (int i = 0; i < excludedArray.Length; i++)
			{
				for (int j = validSpecialOffers.Count - 1; j >= 0; j--)
				{
					// Ids are matched case-insensitively and every duplicate is removed; walking
					// backwards keeps indexes valid after RemoveAt.
					if (string.Compare(validSpecialOffers[j].id, excludedArray[i], System.StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						validSpecialOffers.RemoveAt(j);
					}
				}
			}

			if (validSpecialOffers.Count == 0)
			{
				return null;
			}
		}

		// Quitamos los Special offers que el jugador ha comprado sin mostrar la pantalla de COINS OFFER.
		var purchasedSpecialOffers = GetPurchasedSpecialOffers();
		if (purchasedSpecialOffers.Count > 0)
		{
			foreach (var item in purchasedSpecialOffers)
			{
				// Only the current Facebook user's history counts, and the break below ends the
				// scan once that entry has been processed.
				if (string.Compare(item.Key, SaveManager.Instance.User.FBUserID, System.StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					continue;
				}
				for (int i = item.Value.Count - 1; i >= 0; i--)
				{
					for (int j = validSpecialOffers.Count - 1; j >= 0; j--)
					{
						if (string.Compare(item.Value[i], validSpecialOffers[j].id, System.StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							validSpecialOffers.RemoveAt(j);
						}
						if (validSpecialOffers.Count == 0)
						{
							return null;
						}
					}
				}
				break;
			}
		}

		// Elimina los que no cumplen condiciones
		for (int j = validSpecialOffers.Count - 1; j >= 0; j--)
		{
			if (!string.IsNullOrEmpty(validSpecialOffers[j].conditions) && !BusinessRules.Instance.CheckCondition(validSpecialOffers[j].conditions, null))
			{
				validSpecialOffers.RemoveAt(j);
			}
		}
		if (validSpecialOffers.Count == 0)
		{
			return null;
		}

		// Revisa si hay una Special Offer actual activa
		if (currentSpecialOffer != null)
		{
			if (currentSpecialOffer.GetEndTimePlusOffset() != null)
			{
				DateTime currentSpecialOfferEndTimePlusOffset = (DateTime)currentSpecialOffer.GetEndTimePlusOffset();
				// elimina todas las special offers que estan de aqui a la fecha
				for (int j = validSpecialOffers.Count - 1; j >= 0; j--)
				{
					// Offers without an initTime stay here, because they have no fixed start to
					// compare with the current offer's end plus its end offset.
					if(validSpecialOffers[j].initTime != null)
					{
						if (((DateTime)validSpecialOffers[j].initTime).CompareTo(currentSpecialOfferEndTimePlusOffset) < 0)
						{
							validSpecialOffers.RemoveAt(j);
						}
					}
				}
				if (validSpecialOffers.Count == 0)
				{
					return null;
				}
			}
		}

		// Eliminamos las SO que no cumplen fechas
		DateTime now = AppConfig.Instance.NowDateFromServer;
		for (int j = validSpecialOffers.Count - 1; j >= 0; j--)
		{
			DateTime? validSpecialOfferEndTime = validSpecialOffers[j].GetEndTime();
			if(validSpecialOfferEndTime != null)
			{
				// An end equal to server time counts as expired, which matches ContinueBeingValid.
				if(((DateTime)validSpecialOfferEndTime).CompareTo(now) <= 0)
				{
					validSpecialOffers.RemoveAt(j);
				}
			}
			if (validSpecialOffers.Count == 0)
			{
				return null;
			}
		}

		// Escogemos la de mayor prioridad
		SpecialOffer highestPrioritySpecialOffer = null;
		if (validSpecialOffers.Count > 0)
		{
			// Comparisons are strict, so on a tie the earlier offer in the list wins. While a
			// current offer exists, a candidate must outrank it to become the first pick. With
			// current priority 5, candidates 3, 7, 7, 9 give the 9, and candidates 3, 4 give null.
			for (int j = 0; j < validSpecialOffers.Count; j++)
			{
				if (highestPrioritySpecialOffer != null)
				{
					if (validSpecialOffers[j].priority > highestPrioritySpecialOffer.priority)
					{
						highestPrioritySpecialOffer = validSpecialOffers[j];
					}
				}
				else if (currentSpecialOffer != null)
				{
					if (validSpecialOffers[j].priority > currentSpecialOffer.priority)
					{
						highestPrioritySpecialOffer = validSpecialOffers[j];
					}
				}
				else
				{
					highestPrioritySpecialOffer = validSpecialOffers[j];
				}
			}
		}
		return highestPrioritySpecialOffer;
	}

	public static void SaveCurrentSpecialOffer(SpecialOffer specialOffer)
	{
		// The offer's id is stored under CurrentSpecialOffer, and SaveToPlayerPrefs stores the
		// offer's body under that id.
		PlayerPrefs.SetString("CurrentSpecialOffer", specialOffer.id);
		specialOffer.SaveToPlayerPrefs();
		currentSpecialOffer = specialOffer; // pasamos el special offer en la var estatica para que no se vuelvan a leer los datos
	}

	/// <summary>
	/// Removes the current-offer key, the offer's stored body and its saved server start, then
	/// clears the cached static.
	/// </summary>
	public static void DeleteCurrentSpecialOffer(string specialOfferId)
	{
		PlayerPrefs.DeleteKey("CurrentSpecialOffer");
		PlayerPrefs.DeleteKey(specialOfferId);
		PlayerPrefs.DeleteKey(specialOfferId + "InitTime");
		currentSpecialOffer = null;
	}

	public static void ResetSpecialOffer()
	{
		if (PlayerPrefs.HasKey("CurrentSpecialOffer"))
		{
			DeleteCurrentSpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
			// The special offer button is hidden only when the Castle_Zone_Water scene is active
			// and the UI controller is a MapUIController.
			if (string.Compare("Castle_Zone_Water", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				MapUIController mapUIController = UIController.Instance as MapUIController;
				if (mapUIController != null)
				{
					mapUIController.menuController.ShowSpecialOfferButton(false, null);
				}
			}
		}
	}

	public static void SavePurchasedSpecialOffer(SpecialOffer specialOffer)
	{
		// Appends a userId-offerId; record to one growing history string, so repeated purchases
		// add repeated records.
		var purchasedSpecialOffersString = PlayerPrefs.GetString("PurchasedSpecialOffers", string.Empty) + SaveManager.Instance.User.FBUserID + "-" + specialOffer.id + ";";
		PlayerPrefs.SetString("PurchasedSpecialOffers", purchasedSpecialOffersString);
	}

	public static Dictionary<string, List<string>> GetPurchasedSpecialOffers()
	{
		Dictionary<string, List<string>> purchaseSOHistory = new Dictionary<string, List<string>>();
		string purchasedSpecialOffersString = PlayerPrefs.GetString("PurchasedSpecialOffers", string.Empty);
		if (!string.IsNullOrEmpty(purchasedSpecialOffersString)) // no mostramos ningun mensaje si no tenemos ninguna history
		{
			string[] values = purchasedSpecialOffersString.Split(';');
			if (values != null && values.Length > 0) // no mostramos ningun ERROR si values es NULL o su longitud es 0
			{
				string[] tmpArray = null;
				for (int i = 0; i < values.Length; i++)
				{
					if (!string.IsNullOrEmpty(values[i]))
					{
						// Only the first two dash-separated parts are used, so any text after a
						// further dash in a record is dropped.
						tmpArray = values[i].Split('-'); // se espera que tmpArray[0] es UserID y tmpArray[1] es InAppID
						if (tmpArray != null && tmpArray.Length >= 2 && !string.IsNullOrEmpty(tmpArray[0]) && !string.IsNullOrEmpty(tmpArray[1]))
						{
							if (!purchaseSOHistory.ContainsKey(tmpArray[0]))
							{
								// Records are grouped by user id in first-seen order, and
								// duplicates stay in the list.
								purchaseSOHistory[tmpArray[0]] = new List<string>() { tmpArray[1] };
							}
							else
							{
								purchaseSOHistory[tmpArray[0]].Add(tmpArray[1]);
							}
						}
					}
				}
			}
		}
		return purchaseSOHistory;
	}
}
