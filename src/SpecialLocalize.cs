/*
 * Builds the text for a localized label: the key is lowercased and looked up, then an optional
 * prefix and suffix are added, the result may be uppercased, and it may be wrapped in a rich-text
 * color tag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialLocalize : Localize {

	public bool platformDependant;
	public string keyCursor;
	public bool addPrefix;
	public string prefix;
	public bool addSufix;
	public string sufix;
	public bool capitalize;
	public string colorrgbaInHex;
	public bool changeColor;

	public override string GetTranslation(string key)
	{
		string translation = string.Empty;
		if(platformDependant)
			translation = Singleton<Localization>.Instance.Get(key.ToLowerInvariant());
		else
			translation = Singleton<Localization>.Instance.Get(key.ToLowerInvariant());
		
		if(addPrefix && !string.IsNullOrEmpty(prefix))
			translation = prefix + translation;
		
		if(addSufix && !string.IsNullOrEmpty(sufix))
			translation = translation + sufix;
		
		// This runs after the prefix and suffix are attached, so they are uppercased too: prefix
		// "- " with text "play" gives "- PLAY".
		if(capitalize)
			translation = translation.ToUpperInvariant();
		
		if(changeColor)
		{
			if(this.myText != null)
				this.myText.supportRichText = true;
			translation = "<color=#"+colorrgbaInHex+">" + translation + "</color>" ;
		}
		
		return translation;
	}
}
