/*
 * On Awake, creates the logo prefab for the device language reported by LanguagePlugin, parents it
 * under this object and stretches it over the rect. Both Chinese and ChineseTraditional use the
 * traditional logo, and any language not listed falls back to the English one. Nothing is created
 * when no Image is found.
 */
using ElmeNex.Platform.iOS.LanguagePlugin;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LocalizedCoverLogo : MonoBehaviour 
{
	public GameObject logoEn;
	public GameObject logoFr;
	public GameObject logoIt;
	public GameObject logoChS;
	public GameObject logoChT;
	public GameObject logoJa;
	public GameObject logoKo;
	public GameObject logoRu;
    public GameObject logoGe;

	void Awake ()
	{
		Config();
	}
		
	void Config()
	{
		Image image = GetComponent<Image>();

		if (image != null)
		{
			GameObject logo = null;
		
            SystemLanguage language = LanguagePlugin.Language;
			switch (language)
			{
				case SystemLanguage.French:
					logo = Instantiate(logoFr);
					break;
					
				case SystemLanguage.Italian:
					logo = Instantiate(logoIt);
					break;
					
				case SystemLanguage.ChineseSimplified:
					logo = Instantiate(logoChS);
					break;
					
				case SystemLanguage.ChineseTraditional:
				case SystemLanguage.Chinese:
					logo = Instantiate(logoChT);
					break;
					
				case SystemLanguage.Japanese:
					logo = Instantiate(logoJa);
					break;
					
				case SystemLanguage.Korean:
					logo = Instantiate(logoKo);
					break;
					
				case SystemLanguage.Russian:
					logo = Instantiate(logoRu);
					break;

                case SystemLanguage.German:
                    logo = Instantiate(logoGe);
                    break;
					
				default:
					logo = Instantiate(logoEn); // Por defecto ingles
					break;
			}
			
			// Assigning transform.parent keeps the world pose, so local position, scale and
			// rotation are reset afterwards; zero offsets then put the logo's edges on its
			// anchors.
			logo.transform.parent = transform;
			logo.transform.localPosition = Vector3.zero;
			logo.transform.localScale = Vector3.one;
			logo.transform.localRotation = Quaternion.identity;
			
			// The prefab must have a RectTransform.
			RectTransform rect = logo.GetComponent<RectTransform>();
			rect.offsetMax = Vector2.zero;
			rect.offsetMin = Vector2.zero;
		}
	}
}
