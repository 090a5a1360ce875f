/*
 * Snowflake target that is never destroyed. A hit sets _hit, exposed as IsActive, shows the shine
 * and forwards the hit to a child ForceField. AllSnowflakesHit swaps the shine for a particle
 * effect. Burst plays burst particles, with a sound 0.7 s later, only on a snowflake that was hit.
 * Saving and restoring mementos do nothing, so hit state is not rewound.
 */
using UnityEngine;

public class Snowflake : ImmortalObject
{
    public GameObject particle;
    public GameObject shine;
    public GameObject burstParticle;
    public Hole hole;
    public float delayBetweenAnimations = 0.4f;
    private ForceField waveEffect;
    private bool holeIlluminated = false;
    private bool _hit;

    public void IlluminateHole() {
        // The flag makes the hole illuminate at most once per snowflake.
        if (!holeIlluminated && hole != null) {
            holeIlluminated = true;
            hole.Illuminate();
        }
    }

    public bool IsActive {
        get {
            return _hit;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        // Hit power is always passed as 0, whatever the caller gave.
        base.Hit(ball, contactPoint, incomingVelocity, 0);

        _hit = true;

        SoundManager.Instance.PlaySnowflakeSound();
        shine.SetActive(true);

        // The child ForceField is looked up on first hit and then cached.
        if (waveEffect == null)
            waveEffect = GetComponentInChildren<ForceField>();

        if (waveEffect != null)
            waveEffect.Hit(ball, contactPoint, incomingVelocity, 0);
    }

    public void AllSnowflakesHit() {
        shine.SetActive(false);
        particle.SetActive(true);
    }


    public void Burst() {
        if (_hit) {
            // Invoke finds the method by its name string, so the name must match PlayBurstSound.
            Invoke("PlayBurstSound", 0.7f);
            burstParticle.SetActive(true);
        }
    }

    private void PlayBurstSound() {
        if (SoundManager.Instance.GameSounds == null)
            return;
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowflakeBurst, 1f, 0f, null);
    }

    protected override void OnSaveToMemento(Caretaker caretaker) {
        // Empty 
    }

    public override void RestoreFromMemento(Memento memento) {
        // Empty
    }
}
