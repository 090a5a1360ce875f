/*
 * Base for objects that cannot be broken: Hit broadcasts "ObjectHit" when a ball is given and then
 * calls the GetHit hook, and the memento methods save and restore nothing.
 */
using UnityEngine;

public class UnbreakableObject : CollisionableObject
{
    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if (ball != null)
        {
            Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);
        }
        GetHit();
    }

    /// <summary>
    /// Empty hook; subclasses put their hit reaction here, and Hit calls it even when the ball is
    /// null.
    /// </summary>
    protected virtual void GetHit()
    {
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
    }

    public override void RestoreFromMemento(Memento memento)
    {
    }
}
