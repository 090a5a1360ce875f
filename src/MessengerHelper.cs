/*
 * Survives scene loads and runs Messenger.Cleanup whenever this component is disabled.
 */
using UnityEngine;

public sealed class MessengerHelper : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void OnDisable()
    {
        Messenger.Cleanup();
    }

}
