/*
 * Sends a ball entering through one transform out of another at the same speed, after a delay.
 */
using UnityEngine;

public class Horn : UnbreakableObject
{
	public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		velocityResult = this.exitPosition.up * incomingVelocity.magnitude;
		recalculatePrediction = true;
		Vector2 enterDirection = this.enterPosition.up;
		// Accepted only when the ball heads into the entry: a ball moving straight against the
		// entry's up direction gives 0 degrees, under the default 60.
		return Vector2.Angle(enterDirection, -incomingVelocity) < this.maxEnterAngle;
	}

	public override bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult)
	{
		positionResult = this.exitPosition.position;
		Vector2 enterDirection = this.enterPosition.up;
		return Vector2.Angle(enterDirection, -incomingVelocity) < this.maxEnterAngle;
	}

	public override float BounceDelay()
	{
		return this.bounceDelay;
	}

	public Transform enterPosition;

	public Transform exitPosition;

	public float maxEnterAngle = 60f;

	public float bounceDelay = 0.5f;
}
