/*
 * Handles a ball that carries a booster. When it hits a non-scenario object or the floor, it runs
 * the base Ball collision first, then applies its booster through BoostersManager and shows hit
 * particles. Booster objects it hits, such as modifiers, doublers, score multipliers and shockwave
 * objects, change which effect fires, because those objects make their own change to the ball. The
 * _used flag is set here for double balls or from outside through SetUsed. It blocks repeat
 * boosters and steers InstantiateNewBall.
 */
using UnityEngine;

public class BoosterBall : Ball
{
    public GameObject deathParticles;
    public GameObject hitParticles;
    public GameObject bombPrefab;

    /// <summary>
    /// Once set, later hits skip the booster switch unless the type is DOUBLE_BALL. For a double
    /// ball it makes InstantiateNewBall build from a prefab instead of cloning.
    /// </summary>
    protected bool _used = false;

    public override void BaseCollision(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject collisionableObject)
    {
        // Scenario-layer objects other than the floor go straight to the base collision with no
        // booster effect. Bouncers, portals and unbreakable triggers are handled the same way
        // below.
        if (objectCollided.layer != LayerMask.NameToLayer("Scenario") || objectCollided.CompareTag("Floor"))
        {
            if (objectCollided.GetComponent<BouncerObject>() == null && 
                objectCollided.GetComponent<PortalObject>() == null && 
                objectCollided.GetComponent<TriggerUnbreakableObject>() == null)
            {
                BoosterObject boosterObject = objectCollided.GetComponent<BoosterObject>();
                // When a fire or growing ball hits a doubler, its current type is re-applied
                // before the base collision handles the doubler.
                if (boosterObject != null && boosterObject is BallDoublerObject) {
                    if (type == BallType.FIRE || type == BallType.GROWING) {
                        SetBallType(type);
                    }
                }
                base.BaseCollision(objectCollided, collisionNormal, incomingVelocity, contactPoint, collisionableObject);
                // The base collision may deactivate this ball, and then nothing else runs for it.
                if (!gameObject.activeSelf) {
                    return;
                }
                // && binds before ||, so this returns in two cases. One is a used booster on a
                // ball that is not a double ball. The other is any hit on an object that is itself
                // a booster ball.
                if (_used && type != BallType.DOUBLE_BALL || objectCollided.GetComponent<BoosterBall>()) {
                    return; //Double ball doesn't modifies the next one. 
                }
                switch (type)
                {
                    case BallType.FIRE:
                        if (boosterObject != null && ((boosterObject is BallModifierObject) || (boosterObject is BallDoublerObject))) {
                            //Change done by ball modifier object.
                        } else {
                            BoostersManager.ModifyBall(this, type);
                        }
                        break;
                    case BallType.GROWING:
                        if (boosterObject != null && (boosterObject is BallModifierObject || boosterObject is BallDoublerObject)) {
                            //Change done by ball modifier object.
                        } else if (boosterObject != null && boosterObject is ScoreMultiplierObject) {
                            BoostersManager.ModifyBall(this, BallType.GROWING_SCORE);
                        } else {
                            BoostersManager.ModifyBall(this, type);
                        }
                        break;
                    case BallType.SCORE_MULTIPLIER:
                        // The score multiplication always fires; only the ball's next type depends
                        // on what was hit.
                        BoostersManager.ScoreMultiply(transform.position, this, type);
                        if (boosterObject != null && boosterObject is BallDoublerObject) {
                            //Change done by ball doubler object.
                        } else {
                            BallType newType = type;
                            // A modifier set to GROWING turns this ball into GROWING_SCORE, and
                            // one set to FIRE turns it into FIRE. Any other modifier type leaves
                            // it as SCORE_MULTIPLIER.
                            if (boosterObject != null && boosterObject is BallModifierObject) {
                                if ((boosterObject as BallModifierObject).ballType == BallType.GROWING) {
                                    newType = BallType.GROWING_SCORE;
                                } else if ((boosterObject as BallModifierObject).ballType == BallType.FIRE) {
                                    newType = BallType.FIRE;
                                }
                            }
                            BoostersManager.ModifyBall(this, newType);
                        }
                        break;
                    case BallType.DOUBLE_BALL:
                        if (boosterObject != null && boosterObject is BallDoublerObject) {
                            //Change done by ball doubler object.
                        } else {
                            // Marking the ball used makes InstantiateNewBall take the prefab path.
                            // The ball reverts to NORMAL unless a modifier sets its type. The
                            // second ball goes back along the incoming path: an incoming velocity
                            // of (3, -4) gives the direction (-0.6, 0.8).
                            _used = true;
                            if (!(boosterObject != null && boosterObject is BallModifierObject)) {
                                SetBallType(BallType.NORMAL);
                            }
                            BoostersManager.DoubleBall(this, transform.position, -incomingVelocity.normalized);
                        }
                        break;
                    case BallType.SHOCKWAVE:
                        if (boosterObject != null && boosterObject is BallDoublerObject) {
                            //Change done by ball doubler object.
                        } else {
                            if (!(boosterObject != null && boosterObject is BallModifierObject)) {
                                SetBallType(BallType.NORMAL);
                            }
                            // Hitting a shockwave object fires no extra shockwave from this ball.
                            if (!(boosterObject != null && boosterObject is ShockWaveObject)) {
                                BoostersManager.Shockwave(this, bombPrefab, transform.position);
                            }
                        }
                        break;
                    case BallType.GUMMY:
                        if (boosterObject != null && (boosterObject is BallModifierObject || boosterObject is BallDoublerObject)) {
                            //Change done by ball modifier object.
                        } else {
                            BoostersManager.ModifyBall(this, type);
                        }
                        break;
                    default:
                        // Any other type, NORMAL included, is set to NORMAL.
                        SetBallType(BallType.NORMAL);
                        break;
                }
                Vector3 collisionPoint = new Vector3(contactPoint.x, contactPoint.y);
                Quaternion rotation = BoostersManager.CalculateHitRotation(transform.position, collisionPoint);
                // The hit angle is turned by 180 degrees before it is passed, with the rotation,
                // to the particle display.
                float hitAngle = BoostersManager.CalculateHitAngle(transform.position, collisionPoint) + 180;
                BoostersManager.ShowDeathParticles(deathParticles, hitParticles, transform.position, collisionPoint, rotation, hitAngle);
            } else {
                base.BaseCollision(objectCollided, collisionNormal, incomingVelocity, contactPoint, collisionableObject);
            }
        } else {
            base.BaseCollision(objectCollided, collisionNormal, incomingVelocity, contactPoint, collisionableObject);
        }
    }

    public void SetUsed()
    {
        _used = true;
    }

    public override Ball InstantiateNewBall()
    {
        // Fire, growing and used double balls are rebuilt from a prefab. Fire wins over growing
        // across type and futureType. The normal prefab is used when neither is fire or growing.
        // CopyBallAttributes carries this ball's state over to the new one.
        if (type == BallType.FIRE || type == BallType.GROWING || (type == BallType.DOUBLE_BALL && _used))
        {
            GameObject ballPrefab = normalBallPrefab;
            if (type == BallType.FIRE || futureType == BallType.FIRE)
                ballPrefab = fireBallPrefab;
            else if (type == BallType.GROWING || futureType == BallType.GROWING)
                ballPrefab = growingBallPrefab;
            GameObject ballInstance = Instantiate(ballPrefab, transform.position, transform.rotation) as GameObject;
            Ball ball = ballInstance.GetComponent<Ball>();
            ball.CopyBallAttributes(this);

            return ball;
        }
        else
        {
            // Any other ball is cloned from its own GameObject, so the copy keeps the same
            // components and serialized values without CopyBallAttributes.
            GameObject ballInstance = Instantiate(gameObject, transform.position, transform.rotation) as GameObject;
            Ball ball = ballInstance.GetComponent<Ball>();

            return ball;
        }
    }
}
