// The player's part in a level, given the way the game receives it: touches and FingerGestures' drag and tap
// messages to the gestures handler (a drag turns the cannon, a tap shoots), clicks on the popovers' buttons,
// and the events of the animations that the stand-in does not play.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
    static readonly Vector3 finger = new Vector3(0f, 8f, 0f);

    static GameController Gc
    {
        get { return GameController.instance; }
    }

    static void Frames(int n)
    {
        Engine.RunFrames(n);
    }

    static bool Until(Func<bool> done, int max)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            Engine.RunFrame();
        }
        return done();
    }

    static void Send(string message, Gesture gesture)
    {
        gesture.Position = Camera.main.WorldToScreenPoint(finger);
        UnityEngine.Object.FindObjectOfType<GesturesHandler>().gameObject.SendMessage(message, gesture);
    }

    static void Touch(bool down)
    {
        Input.SetMouse(Camera.main.WorldToScreenPoint(finger), down);
        Engine.RunFrame();
    }

    static float Angle
    {
        get { return Gc.cannon.rotator.localEulerAngles.z; }
    }

    // Drags until the cannon's barrel points at the given angle: each drag is a touch that moves, and the
    // next one is sized from how far the last turned the cannon.
    public static void TurnTo(float angle)
    {
        float gain = 10f;
        for (int i = 0; i < 40; i++)
        {
            float before = Angle, error = Mathf.DeltaAngle(before, angle);
            if (Mathf.Abs(error) < 0.05f)
            {
                return;
            }
            float px = Mathf.Clamp(error * gain, -300f, 300f);
            Touch(true);
            Send("OnDrag", new DragGesture { State = GestureRecognitionState.Started, DeltaMove = new Vector2(px, 0f) });
            Engine.RunFrame();
            Send("OnDrag", new DragGesture { State = GestureRecognitionState.Ended });
            Touch(false);
            Until(() => Gc.cannon.RotatorAngularSpeed == 0f, 30);
            float turned = Mathf.DeltaAngle(before, Angle);
            if (Mathf.Abs(turned) > 0.01f && Mathf.Sign(turned) == Mathf.Sign(px))
            {
                gain = Mathf.Abs(px / turned);
            }
        }
    }

    // The cannon angle whose shot first touches the target's collider nearest its middle, found by flying
    // the ball's own path (PhysicsSimulation) through the board's colliders; NaN if no shot reaches it.
    public static float AngleFor(Collider2D target)
    {
        List<float> hits = new List<float>();
        Vector3 pivot = Gc.cannon.rotator.position;
        float arm = (Gc.cannon.spawner.position - pivot).magnitude;
        for (float a = Cannon.MIN_ANGLE_USER; a <= Cannon.MAX_ANGLE_USER; a += 0.25f)
        {
            Vector2 dir = new Vector2(-Mathf.Cos(a * Mathf.Deg2Rad), -Mathf.Sin(a * Mathf.Deg2Rad));
            if (FirstHit((Vector2)pivot + dir * arm, dir * Cannon.FIREPOWER) == target)
            {
                hits.Add(a);
            }
        }
        if (hits.Count == 0)
        {
            return float.NaN;
        }
        // The middle of the longest run of angles that reach the target.
        int best = 0, bestLen = 0;
        for (int i = 0, start = 0; i < hits.Count; i++)
        {
            if (i > 0 && hits[i] - hits[i - 1] > 0.3f)
            {
                start = i;
            }
            if (i - start + 1 > bestLen)
            {
                bestLen = i - start + 1;
                best = start;
            }
        }
        return hits[best + bestLen / 2];
    }

    static Collider2D FirstHit(Vector2 origin, Vector2 velocity)
    {
        Vector2 p = origin;
        for (int step = 1; step < 400 && p.y > GameScene.Bottom - 3f; step++)
        {
            Vector2 next = PhysicsSimulation.CalculatePosition(origin, velocity, step);
            RaycastHit2D hit = Physics2D.CircleCast(p, 0.2f, next - p, (next - p).magnitude, Gc.ballsLayerMask);
            if (hit.collider != null && !hit.collider.isTrigger)
            {
                return hit.collider;
            }
            p = next;
        }
        return null;
    }

    public static bool Aim(Vector3 worldTarget)
    {
        Collider2D target = null;
        foreach (Collider2D c in Physics2D.OverlapCircleAll(worldTarget, 0.1f))
        {
            target = c.isTrigger ? target : c;
        }
        float angle = target == null ? float.NaN : AngleFor(target);
        if (!float.IsNaN(angle))
        {
            TurnTo(angle);
        }
        return !float.IsNaN(angle);
    }

    public static void Shoot()
    {
        Send("OnTap", new TapGesture());
    }

    static bool Ended
    {
        get { return Gc == null || Gc.GameWon || UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>() != null; }
    }

    // Where the next shot goes: a live goal that a shot can reach first.
    static Vector3? NextTarget()
    {
        foreach (GameObject goal in Gc.goals)
        {
            if (goal != null && goal.activeInHierarchy)
            {
                Collider2D c = goal.GetComponentInChildren<Collider2D>();
                if (c != null && !c.isTrigger && !float.IsNaN(AngleFor(c)))
                {
                    return c.bounds.center;
                }
            }
        }
        return null;
    }

    // The transition panel's animation ends with its event, which starts the board's reveal.
    public static void EndTransition()
    {
        foreach (TransitionOutEffect t in Resources.FindObjectsOfTypeAll(typeof(TransitionOutEffect)))
        {
            t.BroadcastGenerateLevel();
            return;
        }
    }

    // Plays the level until it ends: aims at the goals and shoots, then, after a win, lets the win sequence
    // play out; after the last ball, declines the undo and the more-balls offers. Returns how it ended.
    public static string PlayLevel(int maxShots = 10)
    {
        Until(() => Gc != null && Gc.gameMode != null && GameObject.FindWithTag("Level") != null && Gc.transform.Find(GameObject.FindWithTag("Level").name) != null, 300);
        Frames(15);
        EndTransition();
        Until(() => Gc.cannon.RemainingBalls() > 0 && Gc.cannon.pool.GetFirstBall() != null, 300);
        Frames(90);
        for (int shots = 0; shots < maxShots && !Ended && Gc.cannon.RemainingBalls() > 0; shots++)
        {
            Vector3? target = NextTarget();
            if (target.HasValue)
            {
                Aim(target.Value);
            }
            Until(() => Gc.numBallsAlive == 0, 600);
            Shoot();
            Frames(5);
            Until(() => Gc.numBallsAlive == 0 || Ended, 1500);
        }
        return Finish();
    }

    static string Finish()
    {
        if (Gc != null && Gc.GameWon)
        {
            // The "Let it roll" pop-up ends by restoring the time scale and releasing the rest of the balls.
            Frames(30);
            Gc.gameWinSequence.SendMessage("RestoreTimeScale");
            Gc.gameWinSequence.SendMessage("GameWinSequenceFinished");
        }
        else
        {
            Until(() => UnityEngine.Object.FindObjectOfType<UndoScreen>() != null || UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>() != null, 900);
            UndoScreen undo = UnityEngine.Object.FindObjectOfType<UndoScreen>();
            if (undo != null)
            {
                Host.Click(undo.skipButton.GetComponent<Button>());
            }
            Until(() => UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>() != null, 600);
            LevelPopoverLandscape offer = UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>();
            if (offer != null && offer.closeContinueButton.gameObject.activeSelf)
            {
                Host.Click(offer.closeContinueButton);
            }
        }
        Until(() => Result() != null, 3000);
        Frames(120);
        return Result() ?? "unfinished";
    }

    static string Result()
    {
        LevelPopoverLandscape p = UnityEngine.Object.FindObjectOfType<LevelPopoverLandscape>();
        if (p == null || !p.continueButton.gameObject.activeSelf)
        {
            return null;
        }
        return Gc.GameWon ? "won with " + Gc.scoreManager.Score + " points, " + Level.Instance.SelectedLevel.numStars + " stars" : "lost with " + Gc.scoreManager.Score + " points";
    }
}
