/*
 * Passes each trigger contact to the linked fireball, along with this detector's heat.
 */
using UnityEngine;

public class FireballIceDetector : MonoBehaviour {

    public Fireball fireball;
    public int heat;
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (fireball != null) {
            fireball.GoingThroughObject(other.gameObject, heat);
        }
    }

}
