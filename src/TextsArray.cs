/*
 * Serializable wrapper around a Text array; ToArray returns that same array rather than a copy.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TextsArray
{
	public Text[] texts = new Text[0];

	public Text this[int index] 
	{
		get
		{
			return texts[index];
		}
		set
		{
			texts[index] = value;
		}
	}
	public int Length { get { return texts.Length; } }

	public Text[] ToArray()
	{
		return texts;
	}
}
