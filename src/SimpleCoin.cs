/*
 * Shows the current user's coin count, setting it on enable and then polling it every second. The
 * text is rewritten only when the value changes, and nothing happens while there is no user.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleCoin : MonoBehaviour
{
    private Text _text;
    private int coinsShowed;

    private void Awake()
    {
        _text = GetComponent<Text>();
    }

    private void Start()
    {
        // The first poll comes one second after Start.
        InvokeRepeating("UpdateCoins", 1f, 1f);
    }

    private void OnEnable()
    {
        if (SaveManager.Instance.User != null)
        {
            coinsShowed = SaveManager.Instance.User.Coins;
            _text.text = coinsShowed.ToString();
        }
    }

    private void UpdateCoins()
    {
        if (SaveManager.Instance.User != null)
        {
            if (coinsShowed != SaveManager.Instance.User.Coins)
            {
                coinsShowed = SaveManager.Instance.User.Coins;
                _text.text = coinsShowed.ToString();
            }
        }
    }
}
