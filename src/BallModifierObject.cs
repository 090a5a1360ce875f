/*
 * Booster that turns the hit ball into its configured BallType through BoostersManager. Hit first
 * checks whether the ball already has that effect, or is gummy against a fire, growing or gummy
 * booster. In that case the booster is not used up: it only plays its sound and a "rebound"
 * animation scaled by impact speed. Otherwise the shared BoosterObject hit logic runs and a
 * BoosterHit message is broadcast for each effect granted.
 */
using UnityEngine;

public class BallModifierObject : BoosterObject {
    public BallType ballType;
    Animator _animator;

    protected override void Start() {
        base.Start();
        // _animator stays null until Start runs, and the rebound branch of Hit relies on it.
        _animator = GetComponent<Animator>();
    }

    public override void BoosterEffect(Ball ball) {
        BoostersManager.ModifyBall(ball, ballType);
    }

    protected override void BounceSoundEffect(Vector2 contactPoint, Vector2 incomingVelocity) {

        if (SoundManager.Instance.GameSounds == null)
            return;
        // GROWING and GROWING_SCORE share the growing sound, GROWING_FIRE falls back to the base
        // sound, and any other type plays nothing.
        switch (ballType) {

            case BallType.FIRE:
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.fireBallEffect, 1f, 0f, null);
                break;
            case BallType.GROWING:
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.growingBallEffect, 1f, 0f, null);
                break;
            case BallType.GROWING_SCORE:
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.growingBallEffect, 1f, 0f, null);
                break;
            case BallType.GROWING_FIRE:
                base.BounceSoundEffect(contactPoint, incomingVelocity);
                break;
            default:
                break;
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        // A GROWING_FIRE ball rebounds off both a FIRE and a GROWING booster, since it already has
        // both effects.
        if ((ball.type == BallType.FIRE || ball.type == BallType.GROWING_FIRE) && ballType == BallType.FIRE ||
            (ball.type == BallType.GROWING || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GROWING_SCORE) && ballType == BallType.GROWING ||
            (ball.type == BallType.GUMMY && (ballType == BallType.GROWING || ballType == BallType.FIRE || ballType == BallType.GUMMY))) {
            BounceSoundEffect(contactPoint, incomingVelocity);
            // Blend is the impact speed divided by 5, so a speed of 10 gives 2.
            _animator.SetFloat("Blend", incomingVelocity.magnitude /5);
            _animator.Play("rebound");
        } else {
            base.Hit(ball, contactPoint, incomingVelocity, hitPower);
            switch (ballType) {
                case BallType.FIRE:
                    Messenger.Broadcast<Booster>("BoosterHit", Booster.fireBall);
                    break;
                case BallType.GROWING:
                    Messenger.Broadcast<Booster>("BoosterHit", Booster.growingBall);
                    break;
                // GROWING_FIRE grants both effects, so both messages are sent.
                case BallType.GROWING_FIRE:
                    Messenger.Broadcast<Booster>("BoosterHit", Booster.growingBall);
                    Messenger.Broadcast<Booster>("BoosterHit", Booster.fireBall);
                    break;
                default:
                    break;
            }
        }
    }
}
