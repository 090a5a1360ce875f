/*
 * Broadcasts a tap as a world point through the main camera, or zero without one.
 */
using UnityEngine;

public class MapGesturesHandler : MonoBehaviour {

    private void OnTap(TapGesture gesture)
    {
        Messenger.Broadcast<Vector3>("Tap", Camera.main != null ? Camera.main.ScreenToWorldPoint(gesture.Position) : Vector3.zero);
    }
}
