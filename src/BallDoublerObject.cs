/*
 * Booster that splits a ball. When hit, it picks one of its exit angles at random, asks
 * BoostersManager to double the ball from its own position in that direction, plays a sound panned
 * by where the ball touched it, and broadcasts a BoosterHit message.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallDoublerObject : BoosterObject
{
    public List<float> exitAngles;

    public override void BoosterEffect(Ball ball) {
        // exitAngles needs at least one entry, because Random.Range with int bounds excludes the
        // upper bound.
        float selectedAngle = exitAngles[Random.Range(0, exitAngles.Count)];
        Vector2 direction = Quaternion.Euler(0, 0, selectedAngle) * Vector2.right;
        BoostersManager.DoubleBall(ball, transform.position, direction.normalized);
    }

    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity) {
        if (SoundManager.Instance.GameSounds == null)
            return;
        // Pan maps the contact x from the level limits onto -0.5..0.5, so the midpoint pans 0.
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.doubleBallEffect, 1f, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f), null);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        base.Hit(ball, contactPoint, incomingVelocity, hitPower);
        Messenger.Broadcast<Booster>("BoosterHit", Booster.doubleBall);
    }
}
