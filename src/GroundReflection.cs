/*
 * Keeps the ground reflection only on screens with aspect ≥ 1.77 or at high quality, and then only
 * on the PAINT tutorial level until its start animation ends. When neither condition holds, the
 * object is left as it is.
 */
using UnityEngine;

public class GroundReflection : MonoBehaviour {
    private void Start() {
        if (Camera.main.aspect >= 1.77f || Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH) {
            if (Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.PAINT) {
                Messenger.AddListener("StartAnimationEnded", OnStartAnimationEnded);
            }else {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnStartAnimationEnded() {
        // Unsubscribing first means the handler runs once.
        Messenger.RemoveListener("StartAnimationEnded", OnStartAnimationEnded);
        gameObject.SetActive(false);
    }
}
