/*
 * Picks language-specific cover sprites: Config builds two Resources paths from a base path plus a
 * language suffix and loads them into the frozen and title images. Awake runs it once. In test
 * mode the inspector language replaces the device language, and pressing A reruns Config so each
 * suffix can be checked without changing the device.
 */
using UnityEngine;



using UnityEngine.UI;

public class CoverLogos: MonoBehaviour
{
	public Image frozenImage;
	public Image titleImage;
	
	public SystemLanguage systemLanguage;
	public bool test;

	// Use this for initialization
	void Awake () {
		
		Config();
	}

	private void Config() {
		
		string frozenImageName = "OnDemand/Sprites/Cover/Frozen_";
		string titleImageName = "OnDemand/Sprites/Cover/Title_";
		SystemLanguage lang = test ? systemLanguage : Application.systemLanguage;
		
		Debug.Log("Config "+lang);
		
		// The two suffixes are chosen separately; French, for example, gives Frozen_fr with
		// Title_en. Chinese and ChineseTraditional share cht, and any language not listed falls to
		// en for both images.
		switch (lang) {
			case SystemLanguage.French: 
				frozenImageName += "fr";
				titleImageName += "en"; 
				break;
			case SystemLanguage.Italian:
				frozenImageName += "en";
				titleImageName += "it"; 
				break;
			case SystemLanguage.ChineseSimplified:
				frozenImageName += "chs";
				titleImageName += "chs";
				break;
			case SystemLanguage.ChineseTraditional:
			case SystemLanguage.Chinese:
				frozenImageName += "cht";
				titleImageName += "cht";
				break;
			case SystemLanguage.Japanese:
				frozenImageName += "jp";
				titleImageName += "en";
				break;
			case SystemLanguage.Korean:
				frozenImageName += "kr";
				titleImageName += "kr";
				break;			
			case SystemLanguage.Russian:
				frozenImageName += "ru"; 
				titleImageName += "ru"; 
				break;
			case SystemLanguage.German:
				frozenImageName += "ge";
				titleImageName += "en";
				break;
			default:
				frozenImageName += "en";
				titleImageName += "en";
				break;
		}
		
		// A missing image reference is logged as an error and skipped, so the other image still
		// loads.
		if(frozenImage != null) {
			Debug.Log(frozenImageName.ToString());
			frozenImage.sprite = Resources.Load<Sprite>(frozenImageName);
		} else {
			Debug.LogError("Castle_Zone_Water, CoverLogos component: frozenImage reference in CoverLogos prefab is null");
		}
		
		if(titleImage != null) {
			Debug.Log(titleImageName.ToString());
			titleImage.sprite = Resources.Load<Sprite>(titleImageName);
		} else {
			Debug.LogError("Castle_Zone_Water, CoverLogos component: titleImage reference in CoverLogos prefab is null");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (test && Input.GetKeyDown(KeyCode.A))
		{
			Config();
		}
	}
}
