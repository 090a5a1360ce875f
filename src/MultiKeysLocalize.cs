/*
 * Localizes a Text by joining the translations of several keys with the delimiter; e.g. keys a and
 * b with a slash delimiter give the translation of a, a slash, then the translation of b.
 */
using UnityEngine;
using UnityEngine.UI;
using MaterialUI;

public class MultiKeysLocalize : Localize {
	
    public string[] keys;
    public string delimiter;
	
	public override void Translate(bool forceTranslation = false) {
		if (!mTranslated || forceTranslation) {
			// Marked as translated before the checks, so an empty key list or a missing Text still
			// counts as done until forceTranslation is passed.
			mTranslated = true;
			
			if (keys.Length > 0) {
				
				if (myText == null){
					myText = GetComponent<Text>();	
				}
				
				if (myText != null){
                    string translation = string.Empty;
                    for (int i = 0; i < keys.Length; i++) {
                        translation += GetTranslation(keys[i]);
                        if (i < keys.Length - 1) {
                            translation += delimiter;
                        }
                    }
                    
					myText.text = translation;
				}
			}
		}
	}
}
