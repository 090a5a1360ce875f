/*
 * Booster that sets off a shockwave from a bomb prefab at its position and broadcasts a BoosterHit
 * message. In the editor it draws the bomb's radius as a yellow wire sphere.
 */
using UnityEngine;

public class ShockWaveObject : BoosterObject
{
    public GameObject bombPrefab;

    private void OnDrawGizmos() {

        Gizmos.color = Color.yellow;
        // The gizmo reads the radius from the Bomb component on bombPrefab.
        Gizmos.DrawWireSphere(transform.position, bombPrefab.GetComponent<Bomb>().radius);
    }

    public override void BoosterEffect(Ball ball) {
        BoostersManager.Shockwave(ball, bombPrefab, transform.position);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        base.Hit(ball, contactPoint, incomingVelocity, hitPower);
        Messenger.Broadcast<Booster>("BoosterHit", Booster.shockWaveBall);
    }
}
