/*
 * On a hit it plays the bounce animation. For a ball falling faster than 1 unit per second, it
 * sends the ball along the collision normal at its incoming speed times impulseFactor.
 */
using UnityEngine;


[RequireComponent(typeof (Animator))]
public class BranchesObject : UnbreakableObject
{
    public float impulseFactor = 1;
    public float maxVelocityMagnitude = 30;
    public Animator animator;

    protected override void GetHit()
    {
        animator.Play("Bounce",0,0);
    }

    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
    {
        recalculatePrediction = true;
        if (incomingVelocity.y < -1)
        {
            // Example: an incoming speed of 20 with impulseFactor 2 gives 40, which is capped to
            // 30.
            velocityResult = Vector2.ClampMagnitude(collisionNormal * incomingVelocity.magnitude * impulseFactor, maxVelocityMagnitude);
            return true;
        }
        else
        {
            velocityResult = new Vector2();
            return false;
        }
    }
}
