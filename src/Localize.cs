/*
 * Writes a localized string into the first of a UI Text, a TextMeshProUGUI or a TextMesh found on
 * this object. OnEnable translates the key field only once, while Translate(true) forces a new
 * lookup. TranslateKey writes any given key without touching the once-only flag. GetTranslation
 * lowercases the key and can be overridden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Localize : MonoBehaviour
{
	public string key;

	protected bool mTranslated;
	protected Text myText;
    protected TextMeshProUGUI myTextMeshPro;
    protected TextMesh myTextMesh;

    private void OnEnable()
    {
        Translate();
    }

    public virtual void Translate(bool forceTranslation = false)
	{
		// mTranslated is set even when key is empty, so a key filled in later needs
		// forceTranslation.
		if (!mTranslated || forceTranslation)
		{
			mTranslated = true;

			if (!string.IsNullOrEmpty(key))
			{
				// Components are looked up on every pass; Text wins over TextMeshProUGUI, which
				// wins over TextMesh.
				myText = GetComponent<Text>();
                if (myText == null)
                {
                    myTextMeshPro = GetComponent<TextMeshProUGUI>();
                }

                if (myTextMeshPro == null)
                {
                    myTextMesh = GetComponent<TextMesh>();
                }

                if (myText != null)
				{
					myText.text = GetTranslation(key);
				}
                else if (myTextMeshPro != null)
                {
                    myTextMeshPro.text = GetTranslation(key);
                }
                else if(myTextMesh != null)
				{
					myTextMesh.text = GetTranslation(key);
				}
			}
        }
    }

    public void TranslateKey(string manualKey)
    {
        if (!string.IsNullOrEmpty(manualKey))
        {
            myText = GetComponent<Text>();
            if (myText == null)
            {
                myTextMeshPro = GetComponent<TextMeshProUGUI>();
            }

            if (myTextMeshPro == null)
            {
                myTextMesh = GetComponent<TextMesh>();
            }

            if (myText != null)
            {
                myText.text = GetTranslation(manualKey);
            }
            else if (myTextMeshPro != null)
            {
                myTextMeshPro.text = GetTranslation(manualKey);
            }
            else if (myTextMesh != null)
            {
                myTextMesh.text = GetTranslation(manualKey);
            }
        }
    }

    public virtual string GetTranslation(string key)
    {
        return Singleton<Localization>.Instance.Get(key.ToLowerInvariant());
    }
}
