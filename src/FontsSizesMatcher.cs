/*
 * Makes groups of best-fit UI texts share one font size: it reads the size each text's generator
 * actually used for best fit, takes the smallest positive one and caps every text's best-fit
 * maximum to it. Inspector groups are matched one frame after Start, while MatchSizesOnDemand runs
 * the same step immediately for any array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FontsSizesMatcher : MonoBehaviour
{
	const int MINIMUN_FONT_SIZE = 14;

	public TextsArray[] textsGroups;

	void Start()
	{
		if(textsGroups != null && textsGroups.Length > 0)
			StartCoroutine(MatchSizes());
	}

	IEnumerator MatchSizes()
	{
		// Waits one frame so the text generators have laid out and fontSizeUsedForBestFit holds a
		// real value.
		yield return null;

		for(int i = 0; i < textsGroups.Length; i++)
		{
			if(textsGroups[i] != null && textsGroups[i].Length > 1)
			{
				MatchSizesOperation(textsGroups[i].ToArray());
			}
		}
	}

	public static void MatchSizesOnDemand(Text[] texts)
	{
		if(texts != null && texts.Length > 1)
		{
			MatchSizesOperation(texts);
		}
	}

	private static void MatchSizesOperation(Text[] texts)
	{
		int minorSize = int.MaxValue;
		int length = texts.Length;

		for(int i = 0; i < length; i++)
		{
			if(texts[i].cachedTextGenerator.fontSizeUsedForBestFit < minorSize && texts[i].cachedTextGenerator.fontSizeUsedForBestFit > 0)
			{
				minorSize = texts[i].cachedTextGenerator.fontSizeUsedForBestFit;
			}
		}

		// Nothing changes if the smallest size is below 14 or no text reported a positive size,
		// e.g. sizes 18, 0, 16 cap all three at 16.
		if(minorSize >= MINIMUN_FONT_SIZE && minorSize != int.MaxValue)
		{
			for(int i = 0; i < length; i++)
			{
				texts[i].resizeTextMaxSize = minorSize;
			}
		}
	}
}
