/*
 * Loads two localized logo sprites from Resources once, choosing the path suffix from the system
 * language. The main logo has its own suffix for nine languages and falls back to English
 * otherwise. The secondary logo is localized only for Italian, Korean and Russian and uses English
 * for every other language. If an Image reference is missing, an error is logged and that sprite
 * is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPromo : MonoBehaviour
{
	private bool _initialized;
	
	public Image frozenImage;
	public Image titleImage;
	
	// Use this for initialization
	void Start ()
	{
		// The guard lets the body run at most once per component.
		if (!_initialized) 
		{
			string mainLogo = "OnDemand/Sprites/XPromo/logo_main_";
			string secondaryLogo = "OnDemand/Sprites/XPromo/logo_second_";
			
			switch (Application.systemLanguage)
			{
			case SystemLanguage.English:
				mainLogo += "en";
			secondaryLogo += "en";
				break;
           
			case SystemLanguage.French:
				mainLogo += "fr";
			secondaryLogo += "en";
				break;
           
			case SystemLanguage.German:
				mainLogo += "de";
			secondaryLogo += "en";
				break;
           
			case SystemLanguage.Italian:
				mainLogo += "it";
			secondaryLogo += "it";
				break;
           
			case SystemLanguage.Japanese:
				mainLogo += "ja";
			secondaryLogo += "en";
				break;
           
			case SystemLanguage.Korean:
				mainLogo += "ko";
			secondaryLogo += "ko";
				break;
           
			case SystemLanguage.Portuguese:
				mainLogo += "pt";
			secondaryLogo += "en";
				break;
           
			case SystemLanguage.Russian:
				mainLogo += "ru";
			secondaryLogo += "ru";
				break;
           
			case SystemLanguage.Spanish:
				mainLogo += "es";
			secondaryLogo += "en";
				break;
           
			default:
				mainLogo += "en";
			secondaryLogo += "en";
				break;
			}
			
			if(frozenImage != null)
			{
				Debug.Log(mainLogo.ToString());
				// Resources.Load returns null when no sprite exists at that path, which leaves the
				// image with no sprite.
				frozenImage.sprite = Resources.Load<Sprite>(mainLogo);				
			}
			else
			{
				Debug.LogError("Castle_Zone_Water, CoverLogos component: frozenImage reference in CoverLogos prefab is null");				
			}
			
			if(titleImage != null)
			{
				Debug.Log(secondaryLogo.ToString());
				titleImage.sprite = Resources.Load<Sprite>(secondaryLogo);				
			}
			else
			{
				Debug.LogError("Castle_Zone_Water, CoverLogos component: titleImage reference in CoverLogos prefab is null");				
			}
			
			_initialized = true;
		}
	}

}
