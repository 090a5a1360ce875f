/*
 * Shows the life count on the attached TextMeshPro label and, based on LivesSystem's
 * infinite-lives state, swaps in an infinite symbol, hides the next-life text and toggles the plus
 * button. Awake caches the label, and Start subscribes UpdateText to OnLivesUpdate so each change
 * of Lives redraws it. OnDestroy removes that subscription.
 */
using UnityEngine;
using TMPro;

public class LivesLabel : MonoBehaviour
{
    protected TextMeshProUGUI myLabel;
    public GameObject nextLiveInText;
    public GameObject infiniteSymbol;
    public GameObject plusBtn;

    private void Awake()
    {
        myLabel = GetComponent<TextMeshProUGUI>();
    }

    // Use this for initialization
    void Start ()
    {
        Singleton<LivesSystem>.Instance.OnLivesUpdate += UpdateText;
        UpdateText();
    }

    private void UpdateText()
    {
        myLabel.text = Singleton<LivesSystem>.Instance.Lives.ToString();

        // The static permanent flag overrides the timed one, and the count is swapped for the
        // symbol only when a symbol object is assigned.
        if (LivesSystem.HasInfiteLivesForever)
        {
            if (infiniteSymbol != null)
            {
                myLabel.gameObject.SetActive(false);
                infiniteSymbol.gameObject.SetActive(true);
            }
            nextLiveInText.SetActive(false);
            if (plusBtn != null)
                plusBtn.SetActive(false);
        }
        else
        {
            if (infiniteSymbol != null)
            {
                myLabel.gameObject.SetActive(!Singleton<LivesSystem>.Instance.HasInfiteLives);
                infiniteSymbol.gameObject.SetActive(Singleton<LivesSystem>.Instance.HasInfiteLives);
            }

            if (plusBtn != null)
            {
                // Shown only without timed infinite lives and with the count different from
                // MaxLives, e.g. 3 of 5.
                plusBtn.SetActive(!Singleton<LivesSystem>.Instance.HasInfiteLives && Singleton<LivesSystem>.Instance.Lives != Singleton<LivesSystem>.Instance.MaxLives);
            }
        }
    }

    private void OnDestroy()
    {
        if (Singleton<LivesSystem>.Instance != null)
        {
            Singleton<LivesSystem>.Instance.OnLivesUpdate -= UpdateText;            
        }
    }
}
