using UnityEngine;

// The magnifying glass over the aim: while it is on screen the cannon turns slower, for fine
// aiming (Cannon divides the drag by its zoomingGlassFactor).
public class ZoomingGlass : MonoBehaviour
{
    public static bool visible;

    void OnEnable()
    {
        visible = true;
    }

    void OnDisable()
    {
        visible = false;
    }
}
