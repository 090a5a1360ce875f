/*
 * Makes a box that swallows ordinary balls and later releases a random booster. While open,
 * booster, fire and growing balls bounce off it. Any other ball is killed, and the box closes.
 * Each "BallInTheHole" message then counts a turn, and once turnsToOpen turns pass it reopens. It
 * then flies a trail from itself to a ball picked by TileToBooster and converts that ball. The
 * open state and turn counter are saved to and restored from mementos.
 */
using UnityEngine;
using System.Collections;

public class SurpriseBox : UnbreakableObject
{
    /// <summary>
    /// Zero means unlimited. Otherwise the box is deactivated after this many boosters have been
    /// delivered.
    /// </summary>
    public int maxUses;
    
    /// <summary>
    /// Number of hole messages counted while closed before the box reopens.
    /// </summary>
    public int turnsToOpen = 2;

    public Animator animator;

    public SpriteRenderer stateSprite;

    public GameObject lid;

    /// <summary>
    /// True while the box is open and can accept a ball.
    /// </summary>
    public bool empty = true;

    public GameObject doubleBallTrail;
    public GameObject fireBallTrail;
    public GameObject growingBallTrail;
    public GameObject scoreBallTrail;

    TileToBooster tileToBoosterManager;

    int _uses;
    int _counter;

    /// <summary>
    /// Overrides the base Hit without broadcasting "ObjectHit", so hitting the box does not report
    /// an object hit.
    /// </summary>
    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        GetHit();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball != null && empty)
        {
            // Bounced balls are moved one unit above the box. Their new velocity points 15 to 25
            // degrees to either side of straight up at a speed of 7 to 9.
            if (ball is BoosterBall || ball.type == BallType.FIRE || ball.type == BallType.GROWING || ball.type == BallType.GROWING_FIRE || ball.type == BallType.GROWING_SCORE)
            {
                ball.SetPosition(transform.position + Vector3.up, 0);
                ball.SetVelocity(Random.value > 0.5f ? Quaternion.AngleAxis(Random.Range(-25f, -15f), Vector3.forward) * Vector3.up * Random.Range(7f, 9f) : Quaternion.AngleAxis(Random.Range(15f, 25f), Vector3.forward) * Vector3.up * Random.Range(7f, 9f));
            } else
            {
                // The ball is removed and the box closes until enough turns have passed.
                empty = false;
                ball.Die();
                lid.SetActive(true);
                stateSprite.color = Color.red;
                animator.Play("Bounce", 0, 0);
                PlayBouncerSound();
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
        tileToBoosterManager = FindObjectOfType<TileToBooster>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
    }

    protected void PlayBouncerSound()
    {
        if (SoundManager.Instance.GameSounds == null)
        {
            return;
        }
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.bouncer[0]);
    }

    protected void OnBallInTheHole(Hole hole, Ball ball)
    {
        if (!empty)
        {
            // With the default of 2, the second hole message after closing reopens the box.
            _counter++;
        }
        if (_counter >= turnsToOpen)
        {
            empty = true;
            _counter = 0;

            lid.SetActive(false);
            stateSprite.color = Color.white;
            animator.Play("Bounce", 0, 0);
            PlayBouncerSound();

            Booster[] boosters = { Booster.growingBall, Booster.fireBall, Booster.doubleBall, Booster.scoreMultBall };
            // Integer Random.Range excludes the upper bound, so each of the four boosters has
            // equal chance.
            Booster randomBooster = boosters[Random.Range(0, boosters.Length)];
            BallType boosterType = BallType.NORMAL;

            switch (randomBooster)
            {
                case Booster.doubleBall:
                    boosterType = BallType.DOUBLE_BALL;
                    break;
                case Booster.fireBall:
                    boosterType = BallType.FIRE;
                    break;
                case Booster.scoreMultBall:
                    boosterType = BallType.SCORE_MULTIPLIER;
                    break;
                case Booster.growingBall:
                    boosterType = BallType.GROWING;
                    break;
            }

            StartCoroutine(GiveBoosterBall(boosterType));
        }
    }

    IEnumerator GiveBoosterBall(BallType ballType)
    {
        // TileToBooster is looked up in Start; with no candidate ball, the delivery is dropped and
        // does not count as a use.
        Ball boosterCandidate = tileToBoosterManager.FindBoosterCandidate();
        if (boosterCandidate == null)
        {
            yield break;
        }
        _uses++;
        // With maxUses 3, the third delivery schedules the box to be hidden 1.5 seconds later,
        // while this trail still finishes.
        if (maxUses != 0 && _uses >= maxUses)
        {
            Invoke("SelfDestroy", 1.5f);
        }
        // Any type other than fire, growing or score multiplier falls through to the double-ball
        // trail.
        GameObject trail = Instantiate(ballType == BallType.FIRE ? fireBallTrail : ballType == BallType.GROWING ? growingBallTrail : ballType == BallType.SCORE_MULTIPLIER ? scoreBallTrail : doubleBallTrail);
        trail.transform.position = transform.position;
        Vector3 targetPosition = boosterCandidate.transform.position;
        float t = 0f;
        float duration = 1f;
        while (t < 1f)
        {
            // The trail lerps from its current position with a rising t. It closes in faster each
            // frame and reaches the target once t hits 1, about one duration later.
            trail.transform.position = Vector3.Lerp(trail.transform.position, targetPosition, t);
            t += Time.deltaTime / duration;
            yield return null;
        }
        Destroy(trail, 0.5f);
        // The ball is replaced only after the trail arrives.
        tileToBoosterManager.ReplaceBall(boosterCandidate, ballType, false);
    }

    void SelfDestroy()
    {
        gameObject.SetActive(false);
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Inactive boxes store no memento.
        if (gameObject.activeSelf)
        {
            SurpriseBoxMemento memento = new SurpriseBoxMemento();
            memento.empty = empty;
            memento._counter = _counter;
            caretaker.AddMemento(this, memento);
        }
    }
    
    public override void RestoreFromMemento(Memento memento)
    {
        SurpriseBoxMemento newMemento = memento as SurpriseBoxMemento;
       
        // Only the open flag and counter come back; the lid, sprite color and use count keep their
        // current state.
        empty = newMemento.empty;
        _counter = newMemento._counter;
    }
}
