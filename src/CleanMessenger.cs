/*
 * Clears Messenger listeners and unloads unused assets whenever enabled.
 */
using UnityEngine;

public class CleanMessenger : MonoBehaviour {

    private void OnEnable() {
        Messenger.Cleanup();
        Resources.UnloadUnusedAssets();
    }
}
