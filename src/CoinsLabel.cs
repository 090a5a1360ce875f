/*
 * Shows the user's coin count and refreshes it when the "CoinsUpdated" message fires.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class CoinsLabel : MonoBehaviour {
    public TextMeshProUGUI coinsNumber;

    private void Start() {
        Messenger.AddListener("CoinsUpdated", OnCoinsUpdated);
        coinsNumber.text = Singleton<SaveManager>.Instance.User.Coins.ToString();
    }

    private void OnDestroy() {
        Messenger.RemoveListener("CoinsUpdated", OnCoinsUpdated);
    }

    void OnCoinsUpdated() {
        StopAllCoroutines();
        StartCoroutine(AnimateCoinsNumber(Singleton<SaveManager>.Instance.User.Coins));
    }

    IEnumerator AnimateCoinsNumber(int target) {
        // The label text must hold a plain integer, as the previous animation leaves it.
        int current = int.Parse(coinsNumber.text);
        // Only increases count up over 0.8 s, e.g. 100→180 shows 140 at t=0.4. Decreases jump
        // straight to the target.
        if (target - current > 0) {
            float t = 0;
            while (t < .8f) {
                coinsNumber.text = ((int)(current + (t / .8f) * (target - current))).ToString();
                t += Time.deltaTime;
                yield return null;
            }
        }
        coinsNumber.text = target.ToString();
    }
}
