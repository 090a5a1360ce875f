/*
 * Destroys its own GameObject 1.9 seconds after it starts.
 */
using UnityEngine;

public class BombParticles : MonoBehaviour
{
    void Start()
    {
        Destroy(gameObject, 1.9f);
    }
}
