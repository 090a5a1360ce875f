/*
 * Base for single-use boosters. Hit latches _used so that only the first hit counts until
 * RestoreFromMemento clears it. ShockWaveObject and ScoreMultiplierObject apply their effect and
 * delayed death at once, even with no ball, and only they keep the inherited trigger handling.
 * Other boosters need a ball. They record the hit position, rotation and angle that
 * ShowDeathParticles later reads, then apply the effect, schedule death and play the bounce sound.
 */
using UnityEngine;

public abstract class BoosterObject : MortalObject {
    public GameObject hitParticles;
    public GameObject trail;

    private Quaternion _hitRotation;
    private float _hitAngle;
    private Vector3 _hitPosition;
    private bool _used = false;

    protected override void Start() {
        base.Start();
        // Set after base.Start so this value replaces any value the base assigns.
        canBeCovered = false;
    }

    public bool IsActive {
        get {
            return gameObject.activeSelf && gameObject.activeInHierarchy;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {

        if (_used)
            return;

        // Set before any effect runs, so every later Hit returns at once until a memento restore.
        _used = true;

        if (this is ShockWaveObject || this is ScoreMultiplierObject) {
            BoosterEffect(ball);
            DelayedDeath();
        } else {

            if (ball != null) {
                Vector3 ballPosition = ball.transform.position;

                Vector3 position = transform.position;
                // z is copied from the ball so the rotation and angle are computed in the ball's
                // plane.
                position.z = ballPosition.z;

                _hitPosition = new Vector3(contactPoint.x, contactPoint.y);
                _hitRotation = BoostersManager.CalculateHitRotation(ballPosition, position);
                _hitAngle = BoostersManager.CalculateHitAngle(ballPosition, position);


                BoosterEffect(ball);
                DelayedDeath();
                BounceSoundEffect(contactPoint, incomingVelocity);
            }
        }
    }

    public abstract void BoosterEffect(Ball ball);

    protected override void ShowDeathParticles() {
        // Both particle prefabs must be set; if either is missing, nothing is shown.
        if (deathParticles != null && hitParticles != null)
            BoostersManager.ShowDeathParticles(deathParticles, hitParticles, transform.position, _hitPosition, _hitRotation, _hitAngle);
    }

    protected override void OnTriggerEnter2D(Collider2D other) {
        if (this is ShockWaveObject || this is ScoreMultiplierObject)
            base.OnTriggerEnter2D(other);
    }

    public override void RestoreFromMemento(Memento memento) {
        base.RestoreFromMemento(memento);
        _used = false;
    }
}
