using UnityEngine;

/// <summary>
/// Destroys its GameObject timeToDie seconds after it starts, for effects left behind, such as a
/// dead ball's trail.
/// </summary>
public class SelfDestroy : MonoBehaviour
{
    public float timeToDie = 1f;

    void Start()
    {
        Destroy(gameObject, timeToDie);
    }
}
