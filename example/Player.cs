// The player's part in a level, given the way the game receives it: touches and FingerGestures' drag and tap
// messages to the gestures handler (a drag turns the cannon, a tap shoots), clicks on the popovers' buttons,
// and the events of the animations that the stand-in does not play.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
    static readonly Vector3 finger = new Vector3(0f, 8f, 0f);
    // The side (-1 left, 1 right, 0 either) the ball should leave the target for; a shot turned to the left
    // (angle under 90) glances off to the left.
    static float side;
    static int shots;

    static GameController Gc
    {
        get { return GameController.instance; }
    }

    static void Send(string message, Gesture gesture)
    {
        gesture.Position = Camera.main.WorldToScreenPoint(finger);
        Object.FindObjectOfType<GesturesHandler>().gameObject.SendMessage(message, gesture);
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
            Engine.RunFrame();
            Send("OnDrag", new DragGesture { State = GestureRecognitionState.Started, DeltaMove = new Vector2(px, 0f) });
            Engine.RunFrame();
            Send("OnDrag", new DragGesture { State = GestureRecognitionState.Ended });
            Touch(false);
            Host.RunUntil(() => Gc.cannon.RotatorAngularSpeed == 0f, 30);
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
            if ((side == 0f || (a < 90f) == (side < 0f)) && FirstHit((Vector2)pivot + dir * arm, dir * Cannon.FIREPOWER) == target)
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
        side = 0f;
        Collider2D target = null;
        foreach (Collider2D c in Physics2D.OverlapCircleAll(worldTarget, 0.1f))
        {
            target = c.isTrigger ? target : c;
        }
        return AimAt(target);
    }

    static bool AimAt(Collider2D target)
    {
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
        get { return Gc == null || Gc.GameWon || Object.FindObjectOfType<LevelPopoverLandscape>() != null; }
    }

    // Where the next shot goes: the first wanted goal that a shot can reach first, else any breakable tile.
    static Collider2D NextTarget()
    {
        List<GameObject> goals = new List<GameObject>(Gc.goals);
        foreach (Snowgie s in Object.FindObjectsOfType<Snowgie>())
        {
            goals.Add(s.gameObject);
        }
        foreach (MortalObject m in Object.FindObjectsOfType<MortalObject>())
        {
            goals.Add(m.gameObject);
        }
        foreach (GameObject goal in goals)
        {
            side = 0f;
            Collider2D c = TargetOf(goal, goals.IndexOf(goal) >= Gc.goals.Count);
            if (c != null && !float.IsNaN(AngleFor(c)))
            {
                return c;
            }
        }
        return null;
    }

    // What to hit for a goal: the goal itself while it still counts (a troll gem, to knock it off), a snowgie's
    // tile, the paint bucket on the canvas's side, the sculpture's next piece in order; with any, a plain tile.
    static Collider2D TargetOf(GameObject goal, bool any)
    {
        if (goal == null || !goal.activeInHierarchy)
        {
            return null;
        }
        CollisionableObject co = goal.GetComponent<CollisionableObject>();
        BuildingObject part = co as BuildingObject;
        if (co is Snowgie)
        {
            co = ((Snowgie)co).dead ? null : ((Snowgie)co).tile;
        }
        else if (any && (co.isGoal || co.IsCovered) || co is Troll && ((Troll)co).isIlluminated || co is TrollCrystal && ((TrollCrystal)co).GetActualHits > 0)
        {
            co = null;
        }
        else if (part != null && part.order != Object.FindObjectsOfType<BuildingObject>().Length - Gc.gameMode.GetRemainingGoals() + 1)
        {
            co = null;
        }
        else if (co is CanvasObject)
        {
            side = Mathf.Sign(co.transform.position.x);
            co = ((CanvasObject)co).IsPainted ? null : Object.FindObjectOfType<PaintBucket>();
        }
        else if (co == null)
        {
            return goal.GetComponent<Collider2D>();
        }
        MortalObject m = co as MortalObject;
        Collider2D c = co == null || !co.IsAlive || m != null && m.IsDying ? null : co.GetComponent<Collider2D>();
        return c != null && c.enabled ? c : null;
    }

    // A swipe across the screen: one drag message a frame, as the gestures arrive.
    public static void Swipe(int moves)
    {
        GesturesHandler gestures = Object.FindObjectOfType<GesturesHandler>();
        gestures.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.Started, DeltaMove = new Vector2(5f, 0f) });
        for (int i = 0; i < moves; i++)
        {
            Engine.RunFrame();
            gestures.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.InProgress, DeltaMove = new Vector2(5f, 0f) });
        }
        Engine.RunFrame();
        gestures.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.Ended });
    }

    static LandscapeTutorialsManager Guide
    {
        get { return Object.FindObjectOfType<LandscapeTutorialsManager>(); }
    }

    // The steps of the level's guide that the player has followed since the level's start.
    public static int guideSteps;

    // The step of the guide that waits for the player: its tip, else the 3D touch popover or the spiral's aim it
    // shows; null when none shows.
    static string GuideStep
    {
        get
        {
            LandscapeTutorialsManager guide = Guide;
            if (guide == null)
            {
                return null;
            }
            if (guide.tutorialUi.activeSelf && guide.tutorialInfoText.text != "")
            {
                return guide.tutorialInfoText.text;
            }
            Touch3DPopover touch = Object.FindObjectOfType<Touch3DPopover>();
            if (touch != null && touch.IsShowed)
            {
                return "3D touch";
            }
            GameObject spiral = GameObject.Find(guide.spiralTutorial + "(Clone)");
            return spiral != null && spiral.activeInHierarchy ? "spiral aim" : null;
        }
    }

    static bool GuideShows
    {
        get { return GuideStep != null; }
    }

    static bool Says(string text, string key)
    {
        return text == Localization.Instance.Get(key);
    }

    // Does what the level's guide asks while it shows, as a player follows it: the swipe that teaches aiming,
    // the aim the spiral guide shows and its shot, the power-up button it points at (with the super aim's tap
    // and shot, the sun blast's drop on the board and tap on its bomb), else a tap; it returns when the guide
    // hands the cannon back or waits for a shot. On the level's start it first waits for the guide.
    public static void FollowGuide(bool start = false)
    {
        if (start)
        {
            guideSteps = 0;
        }
        LandscapeTutorialsManager guide = Guide;
        Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        if (guide == null || start && (tutorial == Tutorials.NONE || tutorial == Tutorials.SNOWGIES) || start && !Host.RunUntil(() => GuideShows, 600))
        {
            return;
        }
        int followed = 0;
        for (; followed < 10 && GuideShows; followed++)
        {
            string text = GuideStep;
            bool waitsForShot = Says(text, "intro0_step2");
            if (start || !waitsForShot)
            {
                guideSteps++;
                Host.Log("guide: " + text);
            }
            if (waitsForShot)
            {
                return;
            }
            PowerUpsButtonsManager buttons = guide.powerUpsButtonsManager;
            if (Says(text, "intro0_step1"))
            {
                Swipe(12);
            }
            else if (text == "spiral aim")
            {
                TurnTo(143.7f);
                Engine.RunSeconds(0.5f);
                Shoot();
            }
            else if (guide.fakeBoostersPackButton.activeSelf)
            {
                Host.Click(buttons.boostersPackButton.button);
            }
            else if (guide.fakeFireballButton.activeSelf)
            {
                Host.Click(buttons.fireballButton.button);
            }
            else if (Says(text, "sunblast_1"))
            {
                Host.Click(buttons.sunBlastButton.button);
            }
            else if (Says(text, "sunblast_3"))
            {
                // A tap on the bomb, as the engine sends it to the bomb's collider.
                GameObject bomb = GameObject.FindWithTag("Bomb");
                bomb.SendMessage("OnMouseDown");
                Engine.RunFrame();
                bomb.SendMessage("OnMouseUpAsButton");
            }
            else if (guide.fakeSuperAimButton.activeSelf)
            {
                Host.Click(buttons.superAimButton.button);
                Host.RunUntil(() => GuideShows, 300);
                Engine.RunSeconds(1f);
                Shoot();
                Engine.RunSeconds(1.5f);
                Shoot();
            }
            else
            {
                Engine.RunSeconds(0.5f);
                Shoot();
            }
            Host.RunUntil(() => GuideStep != text, 300);
        }
        // The guide hands the controls back a moment after its last step.
        if (followed > 0)
        {
            Engine.RunSeconds(0.5f);
        }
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
    public static string PlayLevel(int maxShots = 10, bool aim = true)
    {
        Host.RunUntil(() => Gc != null && Gc.gameMode != null && GameObject.FindWithTag("Level") != null && Gc.transform.Find(GameObject.FindWithTag("Level").name) != null, 300);
        Engine.RunFrames(15);
        EndTransition();
        Host.RunUntil(() => Gc.cannon.RemainingBalls() > 0 && Gc.cannon.pool.GetFirstBall() != null, 300);
        Engine.RunFrames(90);
        FollowGuide(true);
        return PlayOn(maxShots, aim);
    }

    // Plays on from where the level stands until it ends, as PlayLevel does.
    public static string PlayOn(int maxShots = 10, bool aim = true)
    {
        for (shots = 0; shots < maxShots && !Ended && Gc.cannon.RemainingBalls() > 0; shots++)
        {
            FollowGuide();
            Host.RunUntil(() => Gc.numBallsAlive == 0 || Ended, 1500);
            Collider2D target = aim ? NextTarget() : null;
            if (!AimAt(target) && !aim)
            {
                TurnTo(Cannon.MIN_ANGLE_USER);
            }
            Host.RunUntil(() => Gc.numBallsAlive == 0, 600);
            // A tap while the game holds the controls back (a snowgie moving, say) is tapped again.
            for (int left = Gc.cannon.RemainingBalls(), i = 0; i < 60 && left == Gc.cannon.RemainingBalls() && !Ended; i++)
            {
                Shoot();
                Engine.RunFrames(5);
            }
            Host.RunUntil(() => Gc.numBallsAlive == 0 || Ended || GuideShows, 1500);
        }
        return Finish();
    }

    static string Finish()
    {
        if (Gc != null && Gc.GameWon)
        {
            // The "Let it roll" pop-up, shown in slow motion, ends by restoring the time scale and releasing
            // the rest of the balls.
            Host.RunUntil(() => Gc.gameWinSequence.bonusIntroAnimator.gameObject.activeSelf, 900);
            Engine.RunFrames(45);
            Gc.gameWinSequence.SendMessage("RestoreTimeScale");
            Gc.gameWinSequence.SendMessage("GameWinSequenceFinished");
        }
        else
        {
            Host.RunUntil(() => Object.FindObjectOfType<UndoScreen>() != null || Object.FindObjectOfType<LevelPopoverLandscape>() != null, 900);
            UndoScreen undo = Object.FindObjectOfType<UndoScreen>();
            if (undo != null)
            {
                Host.Click(undo.skipButton.GetComponent<Button>());
            }
            Host.RunUntil(() => Object.FindObjectOfType<LevelPopoverLandscape>() != null, 600);
            LevelPopoverLandscape offer = Object.FindObjectOfType<LevelPopoverLandscape>();
            if (offer != null && offer.closeContinueButton.gameObject.activeSelf)
            {
                Host.Click(offer.closeContinueButton);
            }
        }
        Host.RunUntil(() => Result() != null, 3000);
        Engine.RunFrames(120);
        return Result() ?? "unfinished";
    }

    static string Result()
    {
        LevelPopoverLandscape p = Object.FindObjectOfType<LevelPopoverLandscape>();
        if (p == null || !p.continueButton.gameObject.activeSelf)
        {
            return null;
        }
        return (Gc.GameWon ? "won with " + Gc.scoreManager.Score + " points, " + Level.Instance.SelectedLevel.numStars + " stars" : "lost with " + Gc.scoreManager.Score + " points") + " after " + shots + " shots";
    }
}
