/*
 * Decides whether a ball contact on a cover should rebound and, if so, computes the bounce
 * velocity and triggers the hit. Bounce runs the range test through BounceVelocityModifier, then
 * calls GetHit and stamps the ball's collision time, while subclasses supply scoring and the hit
 * reaction.
 */
using UnityEngine;

public abstract class Cover : Originator, IScoreObject
{
  public string category = "default";
    //determines which rows of the score file is used to read scores.
  public Vector2[] rangePoints = new Vector2[4]{
        new Vector2(-0.291435f, 0.2621326f),
        new Vector2(0.3080205f, 0.2621326f),
        new Vector2(0.3080205f, 0.03884125f),
        new Vector2(-0.291435f, 0.03884125f)
    };

    #region Components

    public CollisionableObject collisionableObject;
    public PhysicsMaterial2D material;

    #endregion

    #region Prefabs

    public GameObject deathParticles;
    public GameObject appearParticles;
    public Sprite curvedSprite;

    #endregion

    #region Properties

    public string Category { get { return category; } }

    public abstract int GetScore(int rebounds);

    protected bool isActive = true;

    /// <summary>
    /// Active only while the flag is set, the GameObject is active in the hierarchy and the linked
    /// collisionable object is still alive.
    /// </summary>
    public bool IsActive { get { return this.isActive && this.gameObject.activeInHierarchy && collisionableObject.IsAlive; } }

    #endregion

    #region Methods

    public virtual bool Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 velocityResult)
    {
        bool didBounce = BounceVelocityModifier(ball,  collisionNormal, incomingVelocity, contactPoint, out velocityResult);
        if (didBounce)
        {
			GetHit(ball, contactPoint);
			// Stores the current time under this collisionable object, so a repeated contact
			// overwrites its earlier entry instead of adding one.
			if (ball != null) ball.keepCheckingCollisionsWith[collisionableObject] = Time.time;

		}
        return didBounce;
    }

    public abstract void GetHit(Ball ball, Vector2 contactPoint);

    public virtual bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 velocityResult)
    {
        bool isInRange = HitInRange(contactPoint);

        if (isInRange)
        {
            velocityResult = PhysicsSimulation.CalculateBounceVelocity(collisionNormal, incomingVelocity, material);
        }
        else
        {
            // A contact outside the range yields a zero vector and false, so Bounce skips GetHit.
            velocityResult = new Vector2();
        }

        return isInRange;
    }

    public virtual bool HitInRange(Vector2 contactPoint)
    {
        if (collisionableObject.Curve == null)
        {
            // Straight covers test in local space against the box spanned by corners 0 and 2 of
            // rangePoints, and the other two corners are not read here.
            contactPoint = (Vector2)transform.InverseTransformPoint(contactPoint);

            return  contactPoint.x > rangePoints[0].x &&
                    contactPoint.x < rangePoints[2].x &&
                    contactPoint.y < rangePoints[0].y &&
                    contactPoint.y > rangePoints[2].y;
        }
        else
        {
            bool inRange = SplineUtils.GetSide(contactPoint, collisionableObject.Curve.piecePoints[collisionableObject.Index.Value]) == 1;
            // A local z rotation strictly between 90 and 270 degrees turns the cover over, so the
            // side that counts as a hit is inverted.
            if (transform.localRotation.eulerAngles.z > 90 && transform.localRotation.eulerAngles.z < 270) inRange = !inRange;
            return inRange;
        }
    }
    #endregion

}
