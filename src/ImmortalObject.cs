/*
 * A collidable object that is never destroyed: each hit only broadcasts ObjectHit and calls the
 * GetHit hook, and Explode does nothing.
 */
using UnityEngine;

public class ImmortalObject : IlluminableObject
{
    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

        GetHit();
    }

    protected virtual void GetHit()
    {
        // Nothing happens, to be overrided
    }

    public override void Explode()
    {
        // Cannot explode...
    }
}
