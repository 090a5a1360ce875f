/*
 * Spins this object about its Z axis at DegreesPerSecond scaled by frame time, so 180 gives half a
 * turn per second.
 */
using UnityEngine;

public class LoadingRotation : MonoBehaviour
{
    #region public variables

    public float DegreesPerSecond = 180.0f;

    #endregion

    #region private functions

    void Update()
    {
        transform.Rotate(0f, 0f, DegreesPerSecond * Time.deltaTime);
    }

    #endregion
}
