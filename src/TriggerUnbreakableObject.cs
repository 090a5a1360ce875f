/*
 * Unbreakable object that tracks balls passing through its trigger. When a "BallConverted" message
 * replaces a tracked ball, the new ball takes its place in the list, and a ball leaving the
 * trigger is dropped from it. Hits call GetHit without broadcasting "ObjectHit".
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerUnbreakableObject : UnbreakableObject
{
    /// <summary>
    /// Created in Start, so it is null until then.
    /// </summary>
    protected List<Ball> _travellingBalls;

    protected override void Start()
    {
        base.Start();
        _travellingBalls = new List<Ball>();
        Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
    }

    protected override void OnBallConverted(Ball oldBall, Ball newBall)
    {
        // Untracked balls are ignored, so conversions elsewhere do not add entries.
        if (_travellingBalls.Contains(oldBall))
        {
            _travellingBalls.Remove(oldBall);
            _travellingBalls.Add(newBall);
        }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        GetHit();
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball != null && _travellingBalls.Contains(ball))
        {
            _travellingBalls.Remove(ball);
        }
    }
}
