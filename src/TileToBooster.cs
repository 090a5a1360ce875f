/*
 * Turns gameplay events into boosters. It swaps candidate tiles for booster circles that scale in
 * along a curve, swaps normal balls in the cannon's pool for booster-ball prefabs, and shows
 * special-shot messages with their point values. AddSpecialShot queues special shots, and a
 * coroutine shows them one at a time, waiting timeBetweenSpecialShots between messages.
 * FindBoosterCandidate and ReplaceBall work as a pair: the first reserves a ball in
 * _ballsBeingConverted and locks the cannon, and the second releases that reservation and unlocks
 * the cannon once none are left. Start must run before any of these calls, because it creates the
 * queue and the list and loads the point values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SpecialShotsMessageConfig))]
public class TileToBooster : MonoBehaviour {
    /// <summary>
    /// One queued special shot: the world position where its message appears, which shot it was,
    /// and the booster handed on to the message.
    /// </summary>
    private struct SpecialShotInfo {
        public Vector3 position;
        public SpecialShot specialShot;
        public Booster booster;

        public SpecialShotInfo(Vector3 position, SpecialShot specialShot, Booster booster) {
            this.position = position;
            this.specialShot = specialShot;
            this.booster = booster;
        }
    }

    /// <summary>
    /// Points for each special shot, loaded by InitScoringData; ShowSpecialShotMessage passes the
    /// matching value to the message it shows.
    /// </summary>
    private int bouncyballPoints;
    private int scoreMultiplierPoints;
    private int colordashPoints;
    private int crackCeilingPoints;
    private int longshotPoints;
    private int rimshotMasterPoints;
    private int superslidePoints;
    private int wallToWallPoints;

    /// <summary>
    /// Booster circle prefabs that CreateBoosterTile instantiates in place of a tile; Start logs an
    /// error for each one left unassigned.
    /// </summary>
    [SerializeField] public GameObject growingBoosterCircle;
    [SerializeField] public GameObject fireBoosterCircle;
    [SerializeField] public GameObject shockwaveBoosterCircle;
    [SerializeField] public GameObject doubleBoosterCircle;
    [SerializeField] public GameObject scoreBoosterCircle;

	/// <summary>
	/// Message prefabs, one per SpecialShot case handled in ShowSpecialShotMessage.
	/// </summary>
	[SerializeField] public GameObject bouncyBallMessage;
	[SerializeField] public GameObject scoreMultiplierMessage;
	[SerializeField] public GameObject colorDashMessage;
	[SerializeField] public GameObject crackCeilingMessage;
	[SerializeField] public GameObject longShotMessage;
	[SerializeField] public GameObject rimshotMessage;
	[SerializeField] public GameObject superSlideMessage;
	[SerializeField] public GameObject wallToWallMessage;

    /// <summary>
    /// Effects that AppearParticle spawns at the replaced tile's position and destroys after two
    /// seconds.
    /// </summary>
    [SerializeField] public GameObject growingParticle;
    [SerializeField] public GameObject fireParticle;
    [SerializeField] public GameObject shockwaveParticle;
    [SerializeField] public GameObject doubleParticle;
    [SerializeField] public GameObject scoreParticle;

    public Cannon cannon;

    /// <summary>
    /// Ball prefabs that ReplaceBall picks by BallType.
    /// </summary>
    [SerializeField] public GameObject growingBoosterBallPrefab;
    [SerializeField] public GameObject fireBoosterBallPrefab;
    [SerializeField] public GameObject scoreBoosterBallPrefab;
    [SerializeField] public GameObject doubleBoosterBallPrefab;
    [SerializeField] public GameObject shockwaveBoosterBallPrefab;
    [SerializeField] public GameObject gummyBoosterBallPrefab;

    private SpecialShotsMessageConfig messagesConfig;

    /// <summary>
    /// Length in seconds of the scale-in in ShowBooster; the curve is sampled over the 0 to 1
    /// fraction of this time and multiplies the candidate's local scale.
    /// </summary>
    public float boosterAppearTime;
    public AnimationCurve boosterAppearCurve;

    public float timeBetweenSpecialShots;
    /// <summary>
    /// Seconds left before the next message may show. It keeps counting down after the queue
    /// empties, so a shot added just afterwards still waits for it to reach zero.
    /// </summary>
    private float queueTimer;
    /// <summary>
    /// True while the coroutine is showing queued messages; AddSpecialShot starts a new run only
    /// when this is false.
    /// </summary>
    private bool queueRunning;
    private Queue<SpecialShotInfo> specialShotQueue;

    public LayerMask canBeCreatedMask;

    private void Start() {
        messagesConfig = GetComponent<SpecialShotsMessageConfig>();

        // RequireComponent normally guarantees the component exists, so AddComponent here is only
        // a fallback.
        if (messagesConfig == null) {
            messagesConfig = gameObject.AddComponent<SpecialShotsMessageConfig>();
            if (messagesConfig == null) {
                Debug.LogError(name + ": : a SpecialShotsMessageConfig component is required.");
            }
        }

        // The queue, the point values and the conversion list must exist before AddSpecialShot,
        // ShowSpecialShotMessage or ReplaceBall are called.
        specialShotQueue = new Queue<SpecialShotInfo>();

        if (growingBoosterCircle == null) {
            Debug.LogError(name + ": growingBoosterCircle is null.");
        }

        if (fireBoosterCircle == null) {
            Debug.LogError(name + ": fireBoosterCircle is null.");
        }

        if (shockwaveBoosterCircle == null) {
            Debug.LogError(name + ": shockwaveBoosterCircle is null.");
        }

        if (doubleBoosterCircle == null) {
            Debug.LogError(name + ": doubleBoosterCircle is null.");
        }

        if (scoreBoosterCircle == null) {
            Debug.LogError(name + ": scoreBoosterCircle is null.");
        }

        InitScoringData();
        _ballsBeingConverted = new List<Ball>();
    }

    private void InitScoringData() {
        // Each key has to be present in the "specialshots" category under exactly the spelling
        // used below, and its value must unbox as an int.
        var dic = ScoreManager.GetDictionaryFromCategory("specialshots");

        bouncyballPoints = (int)dic["bouncyballPoints"];
        scoreMultiplierPoints = (int)dic["scoreMultiplierPoints"];
        colordashPoints = (int)dic["colordashPoints"];
        crackCeilingPoints = (int)dic["crackCeilingPoints"];
        longshotPoints = (int)dic["longshotPoints"];
        rimshotMasterPoints = (int)dic["rimshotMasterPoints"];
        superslidePoints = (int)dic["superslidePoints"];
        wallToWallPoints = (int)dic["walltoWallPoints"];
    }

    private void ShowSpecialShotMessage(SpecialShotInfo specialShotInfo) {
        GameObject message = null;

        int points = 0;

        // Points remain 0 for a shot that has no case here.
        switch (specialShotInfo.specialShot) {
            case SpecialShot.bouncyBall:
		    	message = Instantiate (bouncyBallMessage);
				points = bouncyballPoints;
				break;
            case SpecialShot.scoreMultiplier:
				message = Instantiate (scoreMultiplierMessage);
				points = scoreMultiplierPoints;
                break;
            case SpecialShot.colorDash:
                message = Instantiate (colorDashMessage);
				points = colordashPoints;
                break;
            case SpecialShot.crackTheCeiling:
                message = Instantiate (crackCeilingMessage);
                points = crackCeilingPoints;
                break;
            case SpecialShot.longShot:
                message = Instantiate (longShotMessage);
                points = longshotPoints;
                break;
            case SpecialShot.rimshotMaster:
                message = Instantiate (rimshotMessage);
                points = rimshotMasterPoints;
                break;
            case SpecialShot.superSlide:
                message = Instantiate (superSlideMessage);
                points = superslidePoints;
                break;
            case SpecialShot.wallToWall:
                message = Instantiate (wallToWallMessage);
                points = wallToWallPoints;
                break;
        }

        message.transform.position = specialShotInfo.position;

		// A zero point value only logs a note; the message is still shown, with zero points.
		if (points == 0) {
			Debug.Log ("Es normal que un special shot no dé puntos si se está en usando el test.");
		}

        // The count goes up once per message shown, including messages worth zero points.
        GameController.instance.earnedBoosters++;

        if (message != null) {
            message.GetComponent<SpecialShotMessage>().ShowMessage(this, messagesConfig, specialShotInfo.booster, points);
        }
    }

    /// <summary>
    /// The message appears at the ball's position, or at this object's position when no ball is
    /// given.
    /// </summary>
    public void AddSpecialShot(Ball ball, SpecialShot specialShot, Booster booster) {
        SpecialShotInfo specialShotInfo = new SpecialShotInfo(ball != null ? ball.transform.position : transform.position, specialShot, booster);

        specialShotQueue.Enqueue(specialShotInfo);

        if (!queueRunning) {
            StopCoroutine(TryShowSpecialShot());
            StartCoroutine(TryShowSpecialShot());
        }
    }

    /// <summary>
    /// Example: with timeBetweenSpecialShots = 1 and three shots queued, the first message shows at
    /// once because the timer is 0, the second about one second later and the third about two
    /// seconds later. The timer then counts down one more second after queueRunning has been
    /// cleared.
    /// </summary>
    private IEnumerator TryShowSpecialShot() {
        queueRunning = true;

        while (specialShotQueue.Count > 0) {
            while (queueTimer > 0) {
                queueTimer -= Time.deltaTime;
                yield return null;
            }

            // The timer is reset only after a message is shown, so the wait separates consecutive
            // messages rather than delaying the first one.
            ShowSpecialShotMessage(specialShotQueue.Dequeue());
            queueTimer = timeBetweenSpecialShots;
        }

        queueRunning = false;

        while (queueTimer > 0) {
            queueTimer -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Returns null for Booster.none. When there is no candidate, the circle is returned at the
    /// prefab's own placement, without the scale-in, for the caller to place.
    /// </summary>
    public Transform CreateBoosterTile(PowerupCandidate tileBoosterCandidate, Booster booster, bool particles = true) {
        if (booster != Booster.none) {
            Transform boosterTransform = null;

            switch (booster) {
            case Booster.growingBall:
                boosterTransform = Instantiate(growingBoosterCircle).transform;
                break;
            case Booster.fireBall:
                boosterTransform = Instantiate(fireBoosterCircle).transform;
                break;
            case Booster.shockWaveBall:
                boosterTransform = Instantiate(shockwaveBoosterCircle).transform;
                break;
            case Booster.doubleBall:
                boosterTransform = Instantiate(doubleBoosterCircle).transform;
                break;
            case Booster.scoreMultBall:
                boosterTransform = Instantiate(scoreBoosterCircle).transform;
                break;
            }

            // The new circle takes over the tile's parent, local position and rotation, and the
            // tile itself is hidden. Its transform is still read later by ShowBooster.
            if (tileBoosterCandidate != null) {
                tileBoosterCandidate.gameObject.SetActive(false);
                Transform oldTile = tileBoosterCandidate.transform;
                if (particles) {
                    AppearParticle(booster, oldTile);
                }
                boosterTransform.parent = oldTile.parent;
                boosterTransform.localPosition = oldTile.localPosition;
                boosterTransform.localRotation = oldTile.localRotation;
                // The circle starts at zero scale so that ShowBooster can grow it to the tile's
                // scale.
                boosterTransform.localScale = Vector3.zero;

                tileBoosterCandidate.DestroyDummyCollider();

                // Links the candidate to the booster object that replaced it.
                tileBoosterCandidate.instantiatedCandidate = boosterTransform.GetComponent<BoosterObject>();

                // Each movement component on the tile is added to the circle, with the tile's
                // component passed as the source, so the booster follows the tile's motion.
                // Movement types other than these four are not carried over.
                Movement[] movements = tileBoosterCandidate.GetComponents<Movement>();
                foreach (Movement m in movements) {
                    if (m is LinearMovement) {
                        LinearMovement lm = m as LinearMovement;
                        boosterTransform.gameObject.AddComponent<LinearMovement>(lm);
                    } else if (m is RotationMovement) {
                        RotationMovement rm = m as RotationMovement;
                        boosterTransform.gameObject.AddComponent<RotationMovement>(rm);
                    } else if (m is SwingMovement) {
                        SwingMovement sm = m as SwingMovement;
                        boosterTransform.gameObject.AddComponent<SwingMovement>(sm);
                    } else if (m is SplineMovement) {
                        SplineMovement sm = m as SplineMovement;
                        boosterTransform.gameObject.AddComponent<SplineMovement>(sm);
                    }
                }

                StartCoroutine(ShowBooster(boosterTransform, oldTile));
            }

            return boosterTransform;
        }

        return null;
    }

    private void AppearParticle(Booster booster, Transform oldTile) {

        GameObject particleObject = null;

        switch (booster) {
        case Booster.growingBall:
            particleObject = Instantiate(growingParticle);
            break;
        case Booster.fireBall:
            particleObject = Instantiate(fireParticle);
            break;
        case Booster.shockWaveBall:
            particleObject = Instantiate(shockwaveParticle);
            break;
        case Booster.doubleBall:
            particleObject = Instantiate(doubleParticle);
            break;
        case Booster.scoreMultBall:
            particleObject = Instantiate(scoreParticle);
            break;
        }
       
        particleObject.transform.position = oldTile.position;
        Destroy(particleObject, 2f);
    }

    /// <summary>
    /// Plays the appear sound only when game sounds are assigned. Then, on each frame, scale =
    /// candidate scale × curve(time / boosterAppearTime). Example: with boosterAppearTime = 0.5, a
    /// frame at time 0.25 uses curve(0.5).
    /// </summary>
    private IEnumerator ShowBooster(Transform boosterTransform, Transform candidateTransform) {
        if (SoundManager.Instance.GameSounds != null) {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.boosterAppear);
        }

        float time = 0f;
        while(time < boosterAppearTime) {
            yield return null;
            time += Time.deltaTime;
            boosterTransform.localScale = candidateTransform.localScale * boosterAppearCurve.Evaluate(time/boosterAppearTime);
        }

        // The last frame's time can pass the duration, and the curve's end value is free, so the
        // scale is snapped to the candidate's exact scale here.
        boosterTransform.localScale = candidateTransform.localScale;
    }

    /// <summary>
    /// Scans the pool in order and stops at the first NORMAL ball. A found ball is reserved and the
    /// cannon locked until ReplaceBall releases it.
    /// </summary>
    public Ball FindBoosterCandidate() {
        List<GameObject> allBalls = cannon.pool.GetBalls();
        Ball candidate = null;
        for (int i=0; i < allBalls.Count; i++) {
            if (allBalls[i] != null) {
                candidate = allBalls[i].GetComponent<Ball>();
                if (candidate != null && candidate.type == BallType.NORMAL) {
                    break;
                }
            }
        }
        
        if (candidate != null) {
            _ballsBeingConverted.Add(candidate);
            cannon.locked = true;
        }

        return candidate;
    }

    /// <summary>
    /// Balls reserved by FindBoosterCandidate; the cannon stays locked while this list is not
    /// empty.
    /// </summary>
    private List<Ball> _ballsBeingConverted;

    /// <summary>
    /// Releases the ball's reservation, unlocking the cannon once no conversions are pending. It
    /// then builds the prefab for the requested type, copies the old ball's attributes onto it, and
    /// swaps it into the pool in the old ball's place.
    /// </summary>
    public void ReplaceBall(Ball ball, BallType type, bool replaceByBoostersWhileArriving = false) {
        if (ball != null) {
            _ballsBeingConverted.Remove (ball);
            if(_ballsBeingConverted.Count == 0){
                cannon.locked = false;
            }
            GameObject newBallObject = null;
            switch (type) {
            case BallType.DOUBLE_BALL:
                newBallObject = Instantiate(doubleBoosterBallPrefab);
                break;
            case BallType.FIRE:
                newBallObject = Instantiate(fireBoosterBallPrefab);
                break;
            case BallType.GROWING:
                newBallObject = Instantiate(growingBoosterBallPrefab);
                break;
            case BallType.SCORE_MULTIPLIER:
                newBallObject = Instantiate(scoreBoosterBallPrefab);
                break;
            case BallType.SHOCKWAVE:
                newBallObject = Instantiate(shockwaveBoosterBallPrefab);
                break;
            case BallType.GUMMY:
                newBallObject = Instantiate(gummyBoosterBallPrefab);
                break;
            default:
                break;
            }
            Ball newBall = newBallObject.GetComponent<Ball>();
            newBall.CopyBallAttributes(ball);
            Vector2 velocityToCopy = Vector2.zero;
            // For a ball still in flight, the new ball's physics material is cleared and the old
            // ball's velocity is read before the pool swap, then set on the new ball after it.
            if(replaceByBoostersWhileArriving){
                newBallObject.GetComponent<Collider2D>().sharedMaterial = null;
                velocityToCopy = ball.GetComponent<Rigidbody2D> ().velocity;
            }
            cannon.pool.ReplaceBall(ball.gameObject, newBallObject);
            if(replaceByBoostersWhileArriving){
                newBallObject.GetComponent<Rigidbody2D> ().velocity = velocityToCopy;
            }
            // If the new ball is first in the pool, the drawer switches to the config for its
            // type.
            List<GameObject> allBalls = cannon.pool.GetBalls();
            int ballIndex = allBalls.IndexOf(newBallObject);
            if(ballIndex == 0){
                cannon.drawer.ChangeConfig(type);
            }
        } else{
            // With no ball given, the cannon is unlocked and a fresh candidate is looked for.
            // Finding one locks the cannon again, and the recursive call receives a ball that is
            // not null.
            Debug.LogError("TileToBooster: ball is null");
            cannon.locked = false;
            if(cannon.pool.GetBalls().Count > 0){
                Ball retryCandidate = FindBoosterCandidate();
                if(retryCandidate != null){
                    ReplaceBall(retryCandidate, type, false);
                }
            }
        }
    }
}
