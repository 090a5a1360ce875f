/*
 * Describes a treasure reward: an id, branch, level, message and a list of named quantities built
 * from a deserialized JSON object, with helpers that format the elements and find the coin amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class Treasure
{
	public string id;

	public int branch;

	public int level;

	public string message;

	public TreasureElement[] elements;

	/// <summary>
	/// elementsObj must be a Dictionary&lt;string, object&gt; whose values are boxed longs, as
	/// MiniJSON yields for integers, or the cast or unboxing throws; elements follow the
	/// dictionary's key order.
	/// </summary>
	public Treasure(string _id, int _branch, int _level, object elementsObj, string _message)
	{
		id = _id;
		branch = _branch;
		level = _level;
		message = _message;
		Dictionary<string, object> dictionary = (Dictionary<string, object>)elementsObj;
		elements = new TreasureElement[dictionary.Keys.Count];
		int elementIndex = 0;
		foreach (string key in dictionary.Keys)
		{
			TreasureElement treasureElement = new TreasureElement();
			treasureElement.name = key;
			treasureElement.quantity = (int)(long)dictionary[key];
			elements[elementIndex] = treasureElement;
			elementIndex++;
		}
	}

	/// <summary>
	/// Joins element names with commas in element order, for example "Coins,Lives"; the result is
	/// empty when there are no elements.
	/// </summary>
	public override string ToString()
	{
		string names = string.Empty;
		for (int i = 0; i < elements.Length; i++)
		{
			if (i != 0)
			{
				names += ",";
			}
			names += elements[i].name;
		}
		return names;
	}

	/// <summary>
	/// Quantities in the same order as ToString, for example "100,5".
	/// </summary>
	public string QuantitiesToString()
	{
		string quantities = string.Empty;
		for (int i = 0; i < elements.Length; i++)
		{
			if (i != 0)
			{
				quantities += ",";
			}
			quantities += elements[i].quantity;
		}
		return quantities;
	}

	/// <summary>
	/// Returns the quantity of the first element named exactly Coins, or -1 if there is none.
	/// </summary>
	public int GetCoins()
	{
		int result = -1;
		foreach (TreasureElement treasureElement in elements)
		{
			if (treasureElement.name == "Coins")
			{
				result = treasureElement.quantity;
				break;
			}
		}
		return result;
	}

	public override bool Equals(object obj)
	{
		return obj is Treasure && ((Treasure)obj).id == id && ((Treasure)obj).branch == branch && ((Treasure)obj).level == level && ((Treasure)obj).message == message && ConfigUtils.CompareArrays(((Treasure)obj).elements, elements);
	}

	public override int GetHashCode()
	{
		return id.GetHashCode() + branch * 27 + level * 13 + message.GetHashCode() + elements.GetHashCode() << 26;
	}
}
