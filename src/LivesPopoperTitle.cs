/*
 * Sets a Text's content once, on first enable, from one of two localization keys chosen by whether
 * the player has lives, lowercasing the key before lookup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivesPopoperTitle : MonoBehaviour
{
	private bool mTranslated;

	public string keyWithLives;
	public string keyWithoutLives;

    private Text myText;

    private void OnEnable()
	{
        Translate();
    }

	public virtual void Translate()
	{
		// mTranslated is set before the checks, so missing keys or a missing Text are not retried,
		// and later changes in lives do not update the title.
		if (!mTranslated)
		{
			mTranslated = true;

			if (!string.IsNullOrEmpty(keyWithLives) && !string.IsNullOrEmpty(keyWithoutLives))
			{
				if (myText == null)
				{
					myText = GetComponent<Text>();
				}

                if (myText != null)
                {
					if (Singleton<LivesSystem>.Instance.Lives > 0)
					{
						myText.text = Singleton<Localization>.Instance.Get(keyWithLives.ToLowerInvariant());
					}
					else
					{
						myText.text = Singleton<Localization>.Instance.Get(keyWithoutLives.ToLowerInvariant());
					}
                }
            }
        }
    }
}
