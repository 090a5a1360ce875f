/*
 * Booster that multiplies score. It maps the ball's current type to the type passed to
 * BoostersManager, then broadcasts a BoosterHit message; BoosterObject.Hit runs its effect at
 * once, even without a ball.
 */
using UnityEngine;

public class ScoreMultiplierObject : BoosterObject
{
    public override void BoosterEffect(Ball ball) {
        BallType scoreBallType = BallType.NORMAL;
        if (ball != null) {
            // Fire, growing-fire, growing-score and gummy keep their type, growing becomes
            // GROWING_SCORE, normal and score-multiplier become SCORE_MULTIPLIER, and any other
            // type or a null ball stays NORMAL.
            if (ball.type == BallType.FIRE || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GROWING_SCORE || ball.type == BallType.GUMMY) {
                scoreBallType = ball.type;
            } else if (ball.type == BallType.GROWING) {
                scoreBallType = BallType.GROWING_SCORE;
            } else if (ball.type == BallType.NORMAL || ball.type == BallType.SCORE_MULTIPLIER) {
                scoreBallType = BallType.SCORE_MULTIPLIER;
            }
        }

        BoostersManager.ScoreMultiply(transform.position, ball, scoreBallType);
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        base.Hit(ball, contactPoint, incomingVelocity, hitPower);
        Messenger.Broadcast<Booster>("BoosterHit", Booster.scoreMultBall);
    }
}
