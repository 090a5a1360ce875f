/*
 * Drives one ball in a 2D physics game. The ball moves either as an ordinary Rigidbody2D or, while
 * `simulated` is true, as a hand-stepped ballistic path that Move advances one fixed step at a
 * time through PhysicsSimulation and circle casts. Each FixedUpdate does one of three things: it
 * calls Move, hands the ball back to the rigidbody once simulatedBounces reaches zero, or records
 * the rigidbody's velocity and position. It then runs a stuck check that broadcasts
 * "BallInTheBox". Contacts from Unity callbacks and from Move all go through BaseCollision, which
 * dispatches by tag and clears the trajectory prediction. Velocity, position and type changes
 * requested while simulated are stored in fields and applied later by Move, and ConvertBall swaps
 * this object for another prefab and copies its state across.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ball : MonoBehaviour
{	
	#region properties

	/// <summary>
	/// Current kind of ball. Paint, ConvertBall, GetFutureBallPrefab and TravelToCannon all branch
	/// on it.
	/// </summary>
	public BallType type;
    /// <summary>
    /// Type that ConvertBall receives when a staged change fires. SetBallType and
    /// ForceSetFutureType set it, and CopyBallAttributes carries it into a converted ball.
    /// </summary>
    protected BallType futureType;
    public GameObject bouncingParticle;
    public GameObject dieParticle;
    public GameObject splashParticle;
    public GameObject evaporateParticle;
    public GameObject ballInBoxParticle;
    public GameObject extraBallParticle;
    public GameObject trail;
    [HideInInspector]
    public bool onScene;
    [HideInInspector]
    public Vector2 lastVelocity;
    [HideInInspector]
    public Vector2 lastPosition;
    [HideInInspector]
    public bool mustReturnToPool = true;
    [HideInInspector]
    public Dictionary<CollisionableObject, float> keepCheckingCollisionsWith = new Dictionary<CollisionableObject, float>();
    public float collisionStayTimer = 0.7f;

    /// <summary>
    /// Per-ball gravity multiplier. It is passed to PhysicsSimulation and TrajectoryPredictor and
    /// multiplied by globalGravityScale when the rigidbody takes over.
    /// </summary>
    public float gravityScale = 1f;
    public static float globalGravityScale = 1f;
    /// <summary>
    /// Seconds that the set of touched colliders must stay unchanged before FixedUpdate broadcasts
    /// "BallInTheBox".
    /// </summary>
    public float sleepTime = 2f;

    /// <summary>
    /// Settings for TravelToCannonCoroutine: rise height and duration, flight duration, and how far
    /// the ball dips below its start height early in the flight.
    /// </summary>
    public float extraBallElevation = 1f;
    public float extraBallElevationTime = 0.35f;
    public float extraBallTravelTime = 0.5f;
    public float extraBallYOffset = 0.5f;
    public AnimationCurve extraBallElevationCurve;
    public AnimationCurve extraBallTravelCurve;

    public GameObject normalBallPrefab;
    public GameObject fireBallPrefab;
    public GameObject growingBallPrefab;
    public GameObject growingFireBallPrefab;
    public GameObject scoreMultiplierBallPrefab;
    public GameObject growingScoreMultiplierBallPrefab;
    public GameObject gummyBallPrefab;

    public SpriteRenderer paintedSprite;
    public GameObject paintSplash;
    public GameObject paintSplashSlow;

    /// <summary>
    /// This getter and the next two use the component cached by Awake and fall back to GetComponent
    /// when the cache is empty.
    /// </summary>
    public CircleCollider2D Collider
    {
        get
        {
            if (_circleCollider2D == null)
            {
                _circleCollider2D = GetComponent<CircleCollider2D>();
            }

            return _circleCollider2D;
        }
    }

    public Rigidbody2D RigidBody
    {
        get
        {
            if (_rigidbody2D == null)
            {
                _rigidbody2D = GetComponent<Rigidbody2D>();
            }

            return _rigidbody2D;
        }
    }

    public Renderer Renderer
    {
        get
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }

            return _renderer;
        }
    }

    /// <summary>
    /// Seconds since startTime. Resuming from a pause shifts startTime so that paused time is
    /// excluded. Paused at timeAlive 5 and resumed at Time.time 20 gives startTime 15, so timeAlive
    /// still reads 5.
    /// </summary>
    public float timeAlive
    {
        get
        {
            return Time.time - startTime;
        }
    }
    [HideInInspector]
    public bool alreadyCollided;
	/// <summary>
	/// World-space radius used for circle casts and gizmos. FixedUpdate recomputes it as
	/// localScale.x times the collider radius, and Move swaps in the future prefab's radius when a
	/// type change is pending.
	/// </summary>
	public float radius = 0.192f;
	[HideInInspector]
	public int simulatedBounces = 3;
	
	/// <summary>
	/// Latch so the BoxBottom handling runs only once per ball. When it is set,
	/// TravelToCannonCoroutine waits half a second before lifting the ball.
	/// </summary>
	private bool _ballInTheBox = false;
    [System.NonSerialized]
    public bool lastBall;
    #endregion

    #region variables

    private CircleCollider2D _circleCollider2D;
    private Rigidbody2D _rigidbody2D;
    private Renderer _renderer;

    [HideInInspector]
    public Vector2 velocityCopy;
    [HideInInspector]
    public Vector2 positionCopy;
    [HideInInspector]
    public float gravityCopy;
    [HideInInspector]
    public bool physicsPaused;
    private float startTime;
    private float pauseTime;

    private Transform _transform;
    private Vector3 lastLocalPosition;
    private float movingShortDistanceTime = 0f;
    private Vector3 startBlockReference;

    /// <summary>
    /// Distance along a curved object's spline while the ball slides on it, advanced by Move in the
    /// direction given by incrementalSlide; -1 means the ball is not sliding. lastIndexInSpline
    /// tracks the segment index alongside it.
    /// </summary>
    private float lastDistanceInSpline = -1f;
    private bool incrementalSlide = true;
    private int lastIndexInSpline = -1;
    private Vector2 collisionNormal;
    private Vector2 contactPoint;

    /// <summary>
    /// Meaningful only once `painted` is true. PaintedColor returns null before that.
    /// </summary>
    protected PaintColor _paintColor;
    protected bool painted = false;

    /// <summary>
    /// Set on a step that had to wake the rigidbody, so that step's stuck check is skipped.
    /// </summary>
    private bool skipStopCheck;
    /// <summary>
    /// On the step the rigidbody takes over, this makes OnCollisionEnter2D ignore contact with
    /// skipIfCollidedWith. That is the object Move last collided with, so a bounce already
    /// simulated is not applied a second time. It clears on the next on-scene FixedUpdate.
    /// </summary>
    private bool skipCollision;
    private GameObject skipIfCollidedWith;

    /// <summary>
    /// Stored by PredictTrajectory and consumed in FixedUpdate when the prediction is computed.
    /// </summary>
    private int _predictionPoints;
    private float _predictionTimeStep;

    // Collider para los gemas del troll
    private Rigidbody2D splineGemsCollider;

    [HideInInspector]
	public Vector2 originSegmentPoint;
	[HideInInspector]
	public Vector2 initialVelocity;
	[HideInInspector]
	public bool simulated ;
	[HideInInspector]
	public int step = 0;
    [HideInInspector]
    public int triggerEnterStep = 0;

    // Forzar la posicion y la velocidad de la próxima fixedUpdate
    private bool fixedVelocity = false;
	private bool fixedPosition = false;

    // Forzar que se ejecute el cambio de BallType
    private bool fixedBallType = false;
    /// <summary>
    /// SetBallType sets exactly one of these two flags. In rigidbody mode the conversion happens on
    /// the next FixedUpdate; in simulated mode it happens at the end of Move's next collision.
    /// </summary>
    private bool fixedBallTypeWithoutPhysics = false;

    /// <summary>
    /// Stops OnTriggerEnter2D from firing every step while the simulated sweep keeps touching the
    /// same trigger.
    /// </summary>
    private bool sameTrigger = false;

    [HideInInspector]
    public CollisionableObject previousCurvedObject;
    private Vector2 currentPoint;
    private Vector2 nextPoint;
    private Vector2 outcomingVelocity;
    private Vector2 incomingVelocity;
    private Vector2 direction;
    private RaycastHit2D castHit;
    private CollisionableObject collisionableObject;
    private bool stopCurvedSimulation;
    /// <summary>
    /// Armed by the first on-scene BaseCollision. From then on, Move counts steps slower than 0.15
    /// and ends the simulation after more than five in a row.
    /// </summary>
    private bool cancelSimulationIfStopped;
    private int stepsStopped = 0;
    private int lastCurvedCollisionSteps;
    private bool calculateNextPositionRecursively;
    private bool curvedCollision;

    /// <summary>
    /// Last trigger hit by the sweep. When a later sweep is clear, a TriggerUnbreakableObject on it
    /// receives OnTriggerExit2D.
    /// </summary>
    private Collider2D previousTrigger;

    List<UnityEngine.Vector3> trajectory = new List<Vector3>();
    /// <summary>
    /// Points from TrajectoryPredictor. Any collision that asks for recalculation clears it, and
    /// PredictTrajectory only queues a new request while it is empty.
    /// </summary>
    List<UnityEngine.Vector3> prediction = new List<Vector3>();
    List<CollisionableObject> _checkIfClosePrediction = new List<CollisionableObject>();

    /// <summary>
    /// Objects touched on the previous and the current fixed step, compared by the stuck check and
    /// rotated at the end of each check.
    /// </summary>
    private List<GameObject> previousObjectsCollided = new List<GameObject>();
    private List<GameObject> objectsCollided = new List<GameObject>();

    [HideInInspector]
    public float timeStamp = -1f;
    #endregion
    #region Unity Methods

    /// <summary>
    /// FixedUpdate uses the private component fields directly, so they must be filled here before
    /// the first physics step.
    /// </summary>
    protected virtual void Awake()
    {
        startTime = Time.time;
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _circleCollider2D = GetComponent<CircleCollider2D>();
        _renderer = GetComponent<Renderer>();
        _transform = transform;
    }

    /// <summary>
    /// Subscribes to global events; OnDestroy removes the same four listeners.
    /// </summary>
    protected virtual void Start()
    {
        Messenger.AddListener<int, float>("GameLost", OnGameLost);
        Messenger.AddListener<float, float>("FixedDeltaTimeUpdated", OnFixedDeltaTimeUpdated);
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    protected void OnDestroy()
    {
        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.RemoveListener<float, float>("FixedDeltaTimeUpdated", OnFixedDeltaTimeUpdated);
        Messenger.RemoveListener<int, float>("GameLost", OnGameLost);
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    private void OnGameLost(int score, float remainingGoals)
    {
        // Balls in play are hidden when the game is lost; balls not on scene are left alone.
        if (onScene)
        {
            gameObject.SetActive(false);
        }
    }

    protected void OnPowerUpSelected(PowerUpType powerUp)
    {
        if (powerUp == PowerUpType.UNDO)
        {

        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (onScene)
        {
            // Skips the object whose bounce Move already simulated on the step the rigidbody took
            // over.
            if (skipCollision && skipIfCollidedWith == collision.gameObject) return;
            CollisionableObject collisionObject = collision.gameObject.GetComponent<CollisionableObject>();
            CollisionAction(collision, collisionObject);
        }       
    }

	protected virtual void OnCollisionStay2D(Collision2D collision) 
	{
        if (onScene)
        {
            CollisionableObject collisionObject = collision.gameObject.GetComponent<CollisionableObject>();
            if (collisionObject != null)
            {
                // A contact repeats the collision only if this object is being tracked and
                // collisionStayTimer has passed since its last action. Otherwise it just counts
                // toward stuck detection.
                if (keepCheckingCollisionsWith.ContainsKey(collisionObject) && Time.time - keepCheckingCollisionsWith[collisionObject] >= collisionStayTimer)
                {
                    CollisionAction(collision, collisionObject);
                }
                else
                {
                    objectsCollided.Add(collision.gameObject);
                }
            }
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        CollisionableObject collisionObject = collision.gameObject.GetComponent<CollisionableObject>();
        // Ends timed tracking, so a new contact with the same object starts fresh through
        // OnCollisionEnter2D.
        if (keepCheckingCollisionsWith != null && collisionObject != null && keepCheckingCollisionsWith.ContainsKey(collisionObject))
        {
            keepCheckingCollisionsWith.Remove(collisionObject);
        }
    }

    protected virtual void CollisionAction(Collision2D collision, CollisionableObject collisionObject)
    {
        // Uses only the first contact point. With no contacts, the normal and point stay zero.
        collisionNormal = new Vector2();
        contactPoint = new Vector2();
        if (collision.contacts.Length > 0)
        {
            collisionNormal = collision.contacts[0].normal;
            contactPoint = collision.contacts[0].point;
        }

        if (collisionObject != null)
        {
            keepCheckingCollisionsWith[collisionObject] = Time.time;
        }

        // Passes lastVelocity rather than the rigidbody's current velocity, so the bounce uses the
        // approach velocity.
        BaseCollision(collision.collider.gameObject, collisionNormal, lastVelocity, contactPoint, collisionObject);
    }

    /// <summary>
    /// Used by both rigidbody callbacks and the simulated path. Only the first matching tag is
    /// acted on. Floor kills, Spike spikes, CollisionableObject bounces, TorchWood bounces only a
    /// Fireball off its parent's CollisionableObject, Box plays a sound, and BoxBottom fires once.
    /// Every call then records the object, marks the ball collided and, unless Bounce cleared
    /// recalculatePrediction, drops the prediction and asks finalBounceEffect to rebuild it.
    /// </summary>
    public virtual void BaseCollision(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject collisionableObject = null)
    {
        bool recalculatePrediction = true;
        if(objectCollided.CompareTag("Floor"))
        {
            Die(null);
        }else if( objectCollided.CompareTag("Spike"))
        {
            Spiked(objectCollided, collisionNormal, incomingVelocity, contactPoint);
        } else if (objectCollided.CompareTag("CollisionableObject"))
        {
                Bounce(collisionableObject, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }else if (objectCollided.CompareTag("PhysicsObject")) {
               
        }else if(objectCollided.CompareTag("TorchWood") && this is Fireball)
        {
            Bounce(objectCollided.transform.parent.GetComponent<CollisionableObject>(), collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }else if(objectCollided.CompareTag("Box"))
        {
            SoundManager.Instance.PlaySnowgiesBoxImpactSound();
        }else if(objectCollided.CompareTag("BoxBottom") && !_ballInTheBox) {
            _ballInTheBox = true;
            Messenger.Broadcast<Ball>("BallInTheBox", this);
            if(SoundManager.Instance.GameSounds != null)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowgiesBoxIn);
            }

            GameObject particle = Instantiate(ballInBoxParticle);
            particle.transform.parent = objectCollided.transform;
            // Places the particle at a fixed x and z in the box's local space, and at the ball's
            // height converted into that space.
            particle.transform.localPosition = new Vector3(1.125f, objectCollided.transform.InverseTransformPoint(transform.position).y, -0.7f);
        }

		objectsCollided.Add(objectCollided);
        alreadyCollided = true;
        if (recalculatePrediction)
        {
            prediction.Clear();
            GameController.instance.finalBounceEffect.RecalculatePrediction(this);
        }

        // After the first collision in play, Move may end the simulation if the ball stalls.
        if (onScene && !cancelSimulationIfStopped)
        {
            cancelSimulationIfStopped = true;
        }
    }

    /// <summary>
    /// Called by Unity and also by Move when the simulated sweep reaches a trigger.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Hole"))
        {
            Messenger.Broadcast<Hole, Ball>("BallInTheHole", other.GetComponent<Hole>(), this);
            FallsIntoWater();
        }else if(other.gameObject.CompareTag("CollisionableObject"))
        {
            CollisionableObject hitObject = other.GetComponent<CollisionableObject>();
            if (hitObject != null)
            {
                // Only these three kinds of trigger act as collisions. They get an upward normal
                // and a zero contact point because a trigger gives no contact data.
                if (hitObject is Horn || hitObject is PortalObject || hitObject is TriggerUnbreakableObject)
                {
                    BaseCollision(other.gameObject, Vector2.up, lastVelocity, Vector2.zero, hitObject);
                }
            }
		}
    }

    protected virtual void Bounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
    {
		recalculatePrediction = true;
		// Objects that are not CollisionableObject, such as the null passed for other tags, get no
		// bounce response but still pass the checks below.
		if (objectHit != null)
        {
            OnBounce(objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }

        if (objectHit is Torch || objectHit is Steam)
        {
            Evaporate(contactPoint);
        }

        // Only objects with a Curve are remembered, which is what Move uses to tell a continued
        // slide from a new bounce.
        previousCurvedObject = objectHit != null && objectHit.Curve != null ? objectHit : null;
    }

    protected virtual void OnBounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
    {
        // Override point for subclasses. The struck object computes the response and decides
        // whether the prediction must be rebuilt.
        objectHit.Bounce(this, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
    }

    public bool IsPainted
	{
		get{return painted;}
	}

	public PaintColor? PaintedColor
	{
		get{return IsPainted ? _paintColor : default(PaintColor?);}
	}

	/// <summary>
	/// A BoosterBall only records the colour. Other balls hide the first child particle system on
	/// their first paint unless they are SCORE_MULTIPLIER, FIRE or GROWING_FIRE.
	/// </summary>
	public virtual void Paint(PaintColor color)
	{
        if (this is BoosterBall)
        {
            _paintColor = color;
            painted = true;
            return;
        }

		_paintColor = color;

		if (!painted && type != BallType.SCORE_MULTIPLIER && type != BallType.FIRE && type != BallType.GROWING_FIRE)
		{
			ParticleSystem particleSystem = GetComponentInChildren<ParticleSystem>();
			if(particleSystem != null)
			{
				particleSystem.GetComponent<ParticleSystemRenderer>().enabled = false;
				particleSystem.Stop();
			}  
		}

		painted = true; 
		// With a painted sprite, the main renderer is hidden and the sprite is tinted. The same
		// colour is pushed through a property block to the sprite's child particle renderers.
		if(paintedSprite != null)
		{
			Renderer.enabled = false;
			paintedSprite.color = PaintBucket.GetTintColor(_paintColor);
			paintedSprite.gameObject.SetActive(true);

			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			properties.SetColor("_Color", paintedSprite.color);

            foreach (ParticleSystemRenderer p in paintedSprite.GetComponentsInChildren<ParticleSystemRenderer>()) 
			{
				p.SetPropertyBlock(properties);
			}
		}
	}

	// Esta pelota cae al agua
	protected virtual void FallsIntoWater()
	{
        // Pans the sound by mapping x from the level limits onto -0.5..0.5, so x at xMin gives
        // -0.5 and the midpoint gives 0. This method does not remove the ball.
        SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f), false);
		Instantiate(splashParticle, new Vector3(transform.position.x, 4.85f, 0f), Quaternion.identity);
	}

	protected virtual void Evaporate(Vector2 contactPoint)
    {
        Die(evaporateParticle);
    }

	protected virtual void Spiked(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint)
    {
        if (SoundManager.Instance.GameSounds != null)
        {
            // Same stereo mapping as the water sound, but from the contact point.
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.spiked, 1f, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
        }
        Die();
    }

	public virtual void Die()
	{
		Die(dieParticle);
	}

	/// <summary>
	/// Spawns the particle below the ball by the collider's half height and offset in z.
	/// </summary>
	public virtual void Die(GameObject particle)
	{
        if (particle != null)
        {
            GameObject death = Instantiate(particle);
            death.transform.position = transform.position - new Vector3(0, GetComponent<Collider2D>().bounds.extents.y, 10f);
        }

        // The trail is moved to the parent so it outlives this object. It is hidden and destroyed
        // two seconds later.
        if (trail != null)
		{
			trail.transform.SetParent(transform.parent);
			trail.GetComponent<ParticleSystemRenderer>().enabled = false;
			trail.AddComponent<SelfDestroy>().timeToDie = 2f;
		}
		fixedBallType = false;
		// Deactivated before the broadcast; the object is destroyed afterwards.
		gameObject.SetActive(false);
		Messenger.Broadcast<Ball, bool> ("BallDied", this, true);

        Destroy(gameObject);
	}

    protected virtual void FixedUpdate()
    {
        if (physicsPaused)
        {
            // Re-asserted every step so nothing makes the body dynamic while paused.
            _rigidbody2D.isKinematic = true;
            return;
        }

        if (onScene)
        {
            alreadyCollided = false;
            skipCollision = false;

            // A sleeping rigidbody is woken while timed contacts are still tracked, and the stuck
            // check for that step is skipped.
            if (_rigidbody2D.IsSleeping() && keepCheckingCollisionsWith.Count > 0)
            {
                _rigidbody2D.WakeUp();
                skipStopCheck = true;
            }

            // A queued prediction request is filled here. The point budget is shared among live
            // balls, so 90 points with three balls gives 30 each, and Max(1, …) guards against a
            // count of zero. lastVelocity is used while simulated because the kinematic body's
            // velocity is not the path velocity.
            if (prediction == null || prediction.Count == 0)
            {
                if (_checkIfClosePrediction.Count > 0)
                {
                    var velocity = simulated ? lastVelocity : _rigidbody2D.velocity;
                    TrajectoryData trajectoryData = TrajectoryPredictor.GetTrajectory(gravityScale, transform.position, velocity, -1, radius, GameController.instance.predictionLayerMask, _predictionPoints / Mathf.Max(1, GameController.instance.ballsAlive.Count), _checkIfClosePrediction, IsPainted ? PaintedColor : default(PaintColor?), _predictionTimeStep);
                    prediction = trajectoryData.trajectory;
                    GameController.instance.gameMode.OnTrajectoryPredicted(this, trajectoryData);
                    _checkIfClosePrediction.Clear();
                }
            }

            if (simulated && simulatedBounces > 0 && !physicsPaused)
            {
                Move();
            }
            else if (simulated && simulatedBounces == 0)
            {
                simulated = false;
                transform.position = lastPosition;
                _rigidbody2D.isKinematic = false;
                _rigidbody2D.velocity = lastVelocity;
                _rigidbody2D.gravityScale = globalGravityScale * gravityScale;
                _circleCollider2D.enabled = true;

                skipCollision = true;

                lastDistanceInSpline = -1f;
                lastIndexInSpline = -1;
                if (splineGemsCollider != null)
                {
                    Destroy(splineGemsCollider.gameObject);
                }
            }
            else if (!simulated)
            {
                // Sampled here so CollisionAction has the pre-contact velocity. A type change
                // staged in rigidbody mode is applied at this point.
                lastVelocity = _rigidbody2D.velocity;
                lastPosition = gameObject.transform.position;
                if (fixedBallTypeWithoutPhysics)
                {
                    fixedBallTypeWithoutPhysics = false;
                    ConvertBall(futureType);
                }
            }

            lastCurvedCollisionSteps++;
            // With timeScale 1 the curved object is forgotten after 5 steps; at 0.5 it takes 10.
            if (lastCurvedCollisionSteps >= 5f / Time.timeScale)
            {
                previousCurvedObject = null;
            }

            if (!physicsPaused && !skipStopCheck)
            {
				// First stuck test: the touched set counts as the same when it has the same size
				// as last step's and every member was there before. If it stays the same for
				// sleepTime seconds, "BallInTheBox" is sent and the timer restarts, so it repeats
				// every sleepTime.
				bool sameColliders = previousObjectsCollided.Count == objectsCollided.Count;
				foreach (GameObject go in objectsCollided)
				{
					sameColliders = sameColliders && previousObjectsCollided.Contains(go);
				}

				if(sameColliders && timeStamp < 0)
				{
					timeStamp = Time.time;
				}else if(sameColliders && Time.time - timeStamp >= sleepTime)
				{
                    timeStamp = Time.time;
                    Messenger.Broadcast<Ball>("BallInTheBox", this);
				}else if(!sameColliders)
				{
					timeStamp = -1f;
				}
                
                // Second stuck test: it accumulates time while each step moves less than the
                // squared distance 0.002. After 4 seconds it broadcasts if the ball is still that
                // close to where the slow period began. The broadcast is skipped when the first
                // test already fired on this same step.
                if((lastLocalPosition - _transform.localPosition).sqrMagnitude < 0.002f)
                {
                    if(movingShortDistanceTime == 0f)
                    {
                        startBlockReference = _transform.localPosition;
                    }
                    movingShortDistanceTime += Time.deltaTime;
                }else
                {
                    startBlockReference = Vector3.zero;
                    movingShortDistanceTime = 0f;
                }

                if (movingShortDistanceTime >= 4f)
                {
                    movingShortDistanceTime = 0f;

                    if(!sameColliders || timeStamp != Time.time)
                    {
                        if((startBlockReference - _transform.localPosition).sqrMagnitude < 0.002f)
                        {
                            Messenger.Broadcast<Ball>("BallInTheBox", this);
                        }
                    }
                    startBlockReference = Vector3.zero;
                }
                lastLocalPosition = _transform.localPosition;

                // Moves this step's touched set into "previous" for the next comparison.
                previousObjectsCollided.Clear();
				previousObjectsCollided.AddRange(objectsCollided);
				objectsCollided.Clear();
            }

            skipStopCheck = false;
        }

        // Keeps radius in step with scale changes, for example on growing balls.
        radius = transform.localScale.x * _circleCollider2D.radius;

        if (splineGemsCollider != null)
        {
            // Keeps the spline gem collider on the ball.
            splineGemsCollider.MovePosition(RigidBody.position);
        }
    }

    /// <summary>
    /// Sets the velocity of next physics update
    /// </summary>
    /// <param name="newVelocity">new velocity</param>
    public virtual void SetVelocity(Vector2 newVelocity)
    {
        // While simulated, the value is kept for Move's next collision instead of being set on the
        // kinematic body.
        if (simulated)
        {
            lastVelocity = newVelocity;
            fixedVelocity = true;
        }
        else
        {
            _rigidbody2D.velocity = newVelocity;
            lastVelocity = newVelocity;
        }
    }

    /// <summary>
    /// Sets the position of next physics update
    /// </summary>
    /// <param name="newPosition">new position</param>
    public virtual void SetPosition(Vector2 newPosition, float delay = 0)
    {
        // Cancels any pending SetPositionDelayed, and any other Invoke on this component.
        CancelInvoke();
        if (delay <= 0)
        {
            if (simulated)
            {
                lastPosition = newPosition;
                fixedPosition = true;
            }
            else
            {
                transform.position = newPosition;
            }
        }else
        {
            // With a delay, the ball is hidden and SetPositionDelayed later shows it again at
            // lastPosition with lastVelocity.
            lastPosition = newPosition;
            fixedPosition = true;

            if(!simulated)
            {
                lastPosition = newPosition;
                transform.position = newPosition;
            }

            gameObject.SetActive(false);
            Invoke("SetPositionDelayed", delay);
        }
    }

    public void SetPositionDelayed()
    {
        gameObject.SetActive(true);
        transform.position = lastPosition;
        _rigidbody2D.velocity = lastVelocity;
    }

    /// <summary>
    /// Sets the type of ball for the next physics update
    /// </summary>
    /// <param name="newType">new type</param>
    public void SetBallType(BallType newType)
    {
        // Only stores the type. The conversion itself happens later in FixedUpdate or Move.
        futureType = newType;
        if(simulated)
        {
            fixedBallType = true;
        }else
        {
            fixedBallTypeWithoutPhysics = true;
        }
    }

    public void ForceSetFutureType(BallType futureType)
    {
        // Changes the target type without scheduling any conversion.
        this.futureType = futureType;
    }

    public void OnPausePhysics(bool pause)
    {
        if (onScene)
        {
            physicsPaused = pause;
            if (pause)
            {
                positionCopy = transform.position;
                velocityCopy = _rigidbody2D.velocity;
                gravityCopy = _rigidbody2D.gravityScale;
                _rigidbody2D.isKinematic = true;
                _circleCollider2D.enabled = false;
                pauseTime = timeAlive;
            }else
            {
                // The stuck timer restarts on resume so paused time does not count. The body and
                // collider return to the mode that `simulated` calls for.
                timeStamp = Time.time;
                startTime = Time.time - pauseTime;
                transform.position = positionCopy;
                _rigidbody2D.velocity = velocityCopy;
                _rigidbody2D.gravityScale = gravityCopy;
                _rigidbody2D.isKinematic = simulated;
                _circleCollider2D.enabled = !simulated;
            }
        }
    }

    /// <summary>
    /// The replacement prefab comes from GetFutureBallPrefab. Growing variants either inherit this
    /// ball's growth through SetState or start from the new prefab's scale. For example, a GROWING
    /// ball turned to FIRE becomes a growing fireball that takes over its state. The old object is
    /// destroyed, and the result is null if the prefab has no Ball.
    /// </summary>
    public Ball ConvertBall(BallType targetType)
    {
        GameObject newBall = Instantiate(GetFutureBallPrefab(targetType, this), transform.position, transform.rotation) as GameObject;

        switch (targetType)
        {
            case BallType.FIRE:
                if(type == BallType.GROWING || type == BallType.GROWING_SCORE)
                {
                    newBall.GetComponent<GrowingFireball>().SetState(this);
                }
                break;
            case BallType.GROWING:
                if(type == BallType.FIRE)
                {
                    newBall.GetComponent<GrowingFireball>().initialScale = newBall.transform.localScale;
                }else if(type == BallType.SCORE_MULTIPLIER)
                {
                    newBall.GetComponent<GrowingBall>().SetState(this);
                }else if(!(type == BallType.GROWING_FIRE && !(this is BoosterBall)))
                {
                    if(type == BallType.GROWING)
                    {
                        newBall.GetComponent<GrowingBall>().SetState(this);
                    }else
                    {
                        newBall.GetComponent<GrowingBall>().initialScale = newBall.transform.localScale;
                    }
                }
                break;
            case BallType.GROWING_SCORE:
                if (type == BallType.GROWING)
                {
                    newBall.GetComponent<GrowingBall>().SetState(this);
                }
                break;
        }


        Ball result = newBall.GetComponent<Ball>();
        if(result != null)
        {
            result.CopyBallAttributes(this);
            Messenger.Broadcast<Ball, Ball>("BallConverted", this, result);
        }

        gameObject.SetActive(false);
        Destroy(gameObject);

        return result;
    }

    /// <summary>
    /// Defaults to the normal prefab, so NORMAL and any type not listed get it. The choice depends
    /// on actualBall's current type, not on this component's.
    /// </summary>
    public GameObject GetFutureBallPrefab(BallType targetType, Ball actualBall)
    {
        GameObject ball = normalBallPrefab;

        switch (targetType)
        {
            case BallType.SCORE_MULTIPLIER:
                ball = scoreMultiplierBallPrefab;
                break;
            case BallType.FIRE:
                if(actualBall.type == BallType.GROWING || actualBall.type == BallType.GROWING_SCORE)
                {
                    ball = growingFireBallPrefab;
                }else
                {
                    ball = fireBallPrefab;
                }
                break;
            case BallType.GROWING:
                if(actualBall.type == BallType.FIRE)
                {
                    ball = growingFireBallPrefab;
                }else if(actualBall.type == BallType.SCORE_MULTIPLIER)
                {
                    ball = growingScoreMultiplierBallPrefab;
                }else if(!(actualBall.type == BallType.GROWING_FIRE && !(actualBall is BoosterBall)))
                {
                    ball = growingBallPrefab;
                }
                break;
            case BallType.GROWING_FIRE:
                ball = growingFireBallPrefab;
                break;
            case BallType.GROWING_SCORE:
                ball = growingScoreMultiplierBallPrefab;
                break;
            case BallType.GUMMY:
                ball = gummyBallPrefab;
                break;
        }

        return ball;
    }

    public void DuplicateBall(Vector2 position, Vector2 velocityDirection)
    {
        Ball newBall = InstantiateNewBall();

        // The new speed is this ball's speed times velocityDirection, so a direction that is not
        // unit length also scales the speed.
        newBall.RigidBody.velocity = lastVelocity.magnitude * velocityDirection;
        newBall.RigidBody.isKinematic = false;
        newBall.Collider.enabled = true;
        newBall.transform.position = position;

        // The clone copies the current scale, so growing balls reset it to their starting scale.
        if (this is GrowingBall)
        {
            newBall.transform.localScale = ((GrowingBall)this).initialScale;
        }else if(this is GrowingFireball)
        {
            newBall.transform.localScale = ((GrowingFireball)this).initialScale;
        }

        // The copy always starts in rigidbody mode.
        newBall.simulated = false;
        newBall.mustReturnToPool = false;

        if (IsPainted)
        {
            if (PaintedColor != null)
            {
                newBall.Paint(PaintedColor.Value);
            }
        }

        Messenger.Broadcast<GameObject>("BallInScene", newBall.gameObject);
        Messenger.Broadcast<Ball, Ball>("BallDuplicated", this, newBall);
    }

    /// <summary>
    /// Clones this whole GameObject; subclasses may override it.
    /// </summary>
    public virtual Ball InstantiateNewBall()
    {
        return (Instantiate(gameObject, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
    }

	public void CopyBallAttributes(Ball ball)
	{
        // Unity's overloaded null check also rejects destroyed objects.
        if (this != null && ball != null)
        {
            if (transform != null && ball.transform != null)
            {
                // Runs on the new ball during ConvertBall. It takes the old ball's parent, motion,
                // simulation and pause state, and pending flags so the conversion is seamless.
                transform.parent = ball.transform.parent;
            }

            lastPosition = ball.lastPosition;
            lastVelocity = ball.lastVelocity;
            onScene = ball.onScene;

            fixedPosition = ball.fixedPosition;
            fixedVelocity = ball.fixedVelocity;
            initialVelocity = ball.initialVelocity;
            originSegmentPoint = ball.originSegmentPoint;
            previousCurvedObject = ball.previousCurvedObject;
            simulated = ball.simulated;
            simulatedBounces = ball.simulatedBounces;
            step = ball.step;
            mustReturnToPool = ball.mustReturnToPool;
            physicsPaused = ball.physicsPaused;
            timeStamp = ball.timeStamp;
            velocityCopy = ball.velocityCopy;
            positionCopy = ball.positionCopy;
            gravityCopy = ball.gravityCopy;
            lastDistanceInSpline = ball.lastDistanceInSpline;
            incrementalSlide = ball.incrementalSlide;
            lastIndexInSpline = ball.lastIndexInSpline;
            futureType = ball.futureType;
            fixedBallType = ball.fixedBallType;
            fixedBallTypeWithoutPhysics = ball.fixedBallTypeWithoutPhysics;

            // The body is set to the old ball's lastVelocity, and its kinematic state, collider,
            // trail and paint are mirrored.
            if (RigidBody != null)
            {
                RigidBody.velocity = ball.lastVelocity;
            }

            if (RigidBody != null && ball.RigidBody != null)
            {
                RigidBody.isKinematic = ball.RigidBody.isKinematic;
            }


            if (Collider != null && ball.Collider != null)
            {
                Collider.enabled = ball.Collider.enabled;
            }


            if (trail != null && ball.trail != null)
            {
                trail.SetActive(ball.trail.activeSelf);
            }

            if (ball.IsPainted)
            {
                if (ball.PaintedColor != null)
                {
                    Paint(ball.PaintedColor.Value);
                }
            }
        }
	}

    public void TravelToCannon(Vector3 destination, System.Action callback)
    {
        // A non-normal ball is converted to NORMAL and returns at once, so it does not travel and
        // the callback is not invoked.
        if(type != BallType.NORMAL)
        {
            ConvertBall(BallType.NORMAL);
            return;
        }

        GameObject particles = Instantiate(extraBallParticle);
        particles.transform.parent = transform;
        particles.transform.localPosition = Vector3.zero;

        StartCoroutine(TravelToCannonCoroutine(destination, callback));
    }

    /// <summary>
    /// Rises for extraBallElevationTime, then flies to the destination over extraBallTravelTime and
    /// calls the callback once.
    /// </summary>
    IEnumerator TravelToCannonCoroutine(Vector3 destination, System.Action callback)
    {
        // Wait until the ball stops touching the box
        if (_ballInTheBox)
        {
            yield return new WaitForSeconds(.5f);
        }

        // Turns off physics so only this coroutine moves the ball.
        RigidBody.isKinematic = true;
        Collider.enabled = false;

        float time = 0;
        Vector3 originalPosition = transform.position;
        while(time < extraBallElevationTime)
        {
            yield return null;
            time += Time.deltaTime;
            transform.position = originalPosition + Vector3.up * extraBallElevationCurve.Evaluate(time / extraBallElevationTime) * extraBallElevation;
        }
        originalPosition = transform.position;

        if (SoundManager.Instance.GameSounds != null)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.multiplierTravels);
        }
        time = 0;
        Vector3 distance = destination - originalPosition;
        float y = 0;
        float maxYNormalizedTime = 0.33f;
        float normalizedTime = 0;
        while (time < extraBallTravelTime)
        {
            yield return null;
            time += Time.deltaTime;
            normalizedTime = time / extraBallTravelTime;
            Vector3 newPosition = originalPosition + distance * extraBallTravelCurve.Evaluate(normalizedTime);
            // For the first third of the flight the ball dips down by extraBallYOffset, then
            // climbs from that low point to the destination height. With a curve going from 0 to
            // 1, y is origin − offset at 0.33 and origin − offset + distance.y + offset =
            // destination.y at 1.
            if (normalizedTime <= maxYNormalizedTime)
            {
                y = originalPosition.y - extraBallTravelCurve.Evaluate(normalizedTime / maxYNormalizedTime) * extraBallYOffset;
            }else
            {
                y = originalPosition.y - extraBallYOffset + (distance.y + extraBallYOffset) * extraBallTravelCurve.Evaluate((normalizedTime - maxYNormalizedTime) / (1 - maxYNormalizedTime));
            }
            transform.position = new Vector3(newPosition.x, y, newPosition.z);
        }
        // Snaps to the exact destination because the last frame can overshoot the travel time.
        transform.position = destination;

        callback();
    }

    #endregion

    #region Physics Simulation

	/// <summary>
	/// Advances the ball one fixed step along its segment by circle-casting from the current
	/// position to the ballistic point at step+1. A clear sweep just moves the ball there. A
	/// trigger sweep moves it and fires the trigger once. A solid hit works out the bounce, runs
	/// out the rest of the step, and starts a new segment from the result.
	/// </summary>
	public void Move()
	{
		if (!simulated) 
		{
			return;
		}

        nextPoint = new Vector2();
        outcomingVelocity = new Vector2();

        // Velocity at the current step and position at the next one, both measured from the
        // segment's start.
        incomingVelocity = PhysicsSimulation.AccummulatedVelocity(initialVelocity, step, -1f, gravityScale);

        currentPoint = transform.position;
		nextPoint = PhysicsSimulation.CalculatePosition(originSegmentPoint, initialVelocity, step + 1, -1f, gravityScale);
        outcomingVelocity = incomingVelocity;
 		
		direction = new Vector2(nextPoint.x - currentPoint.x, nextPoint.y - currentPoint.y);

        castHit = Physics2D.CircleCast(currentPoint, radius, direction, Vector2.Distance(currentPoint, nextPoint), GameController.instance.ballsLayerMask);

        // While sliding with the gem collider, physics objects are ignored by casting again with
        // the other mask.
        if (castHit.collider != null && splineGemsCollider != null && castHit.collider.gameObject.CompareTag("PhysicsObject"))
        {
            castHit = Physics2D.CircleCast(currentPoint, radius, direction, Vector2.Distance(currentPoint, nextPoint), GameController.instance.ballsNoPhysicsObjectsLayerMask);
        }
                
        if (castHit.collider != null)
        {
            if (castHit.collider.isTrigger)
            {
                previousTrigger = castHit.collider;
            }

            // Triggers other than CollisionableObject do not stop the ball: the step advances and
            // the trigger is entered only once.
            if (castHit.collider.isTrigger && !castHit.collider.gameObject.CompareTag("CollisionableObject"))
            {
                step++;
                if (!sameTrigger)
                {
                    OnTriggerEnter2D(castHit.collider);
                    sameTrigger = true;
					triggerEnterStep = step;
                }
            }
            else
            {
                // Remembered so that, if this step ends the simulation, the rigidbody ignores this
                // object on takeover.
                skipIfCollidedWith = castHit.collider.gameObject;
                curvedCollision = false;

                collisionableObject = castHit.collider.GetComponent<CollisionableObject>();

                if (collisionableObject != null && collisionableObject.Curve != null)
                {
                    // A curved object that is neither the previous one nor its neighbour counts as
                    // a new bounce and ends any slide. Otherwise the ball keeps sliding, stays
                    // simulated with at least one bounce left, and gets the gem collider.
                    if (previousCurvedObject == null || (previousCurvedObject != collisionableObject.Previous && previousCurvedObject != collisionableObject.Next && previousCurvedObject != collisionableObject))
                    {
                        simulatedBounces--;
                        lastDistanceInSpline = -1f;
                        lastIndexInSpline = -1;
                        if (splineGemsCollider != null)
                        {
                            Destroy(splineGemsCollider.gameObject);
                        }

                        if (collisionableObject.joint != null)
                        {
                            collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 200f, castHit.point);
                        }
                    }
                    else
                    {
                        curvedCollision = true;

                        simulated = true;
                        simulatedBounces = Mathf.Max(1, simulatedBounces);

                        if (splineGemsCollider == null)
                        {
                            splineGemsCollider = (Instantiate(Resources.Load("OnDemand/Game/TrollGemSplineCollider"), transform.position, Quaternion.Euler(Vector3.zero)) as GameObject).GetComponent<Rigidbody2D>();
                        }

                        if (collisionableObject.joint != null)
                        {
                            collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 35f, castHit.point);
                        }
                    }
                }else
                {
                    // Jointed objects are pushed without using up a bounce.
                    // TriggerUnbreakableObject hits use none either, and every other hit uses one.
                    if(collisionableObject != null && collisionableObject.joint != null)
                    {
                        if (splineGemsCollider != null)
                        {
                            Destroy(splineGemsCollider.gameObject);
                        }
                        collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 200f, castHit.point);
                    }else if(!(collisionableObject is TriggerUnbreakableObject))
                    {
                        if (splineGemsCollider != null)
                        {
                            Destroy(splineGemsCollider.gameObject);
                        }

                        simulatedBounces--;
                        lastDistanceInSpline = -1f;
                        lastIndexInSpline = -1;
                    }
                }

                lastCurvedCollisionSteps = 0;

                if (collisionableObject != null && collisionableObject is PortalObject)
                {
                    // A portal ends the simulation after this step.
                    simulatedBounces = 0;
                }

                BaseCollision(castHit.collider.gameObject, castHit.normal, incomingVelocity, castHit.point, collisionableObject);

                if (fixedBallType)
                {
                    // A pending type change uses the future ball's radius for the bounce maths.
                    radius = GetFutureBallPrefab(futureType, this).GetComponent<Ball>().radius;
                }

                // While sliding with a known spline position, the ball follows the curve. The
                // result is pointed along the chord from the current to the new point, keeping its
                // speed.
                if (curvedCollision && lastDistanceInSpline >= 0)
                {
                    stopCurvedSimulation = PhysicsSimulation.SimulateCurvedBounce(gravityScale, fixedVelocity ? lastVelocity : incomingVelocity, transform.position, radius, lastDistanceInSpline, lastIndexInSpline, incrementalSlide, collisionableObject.Curve, out outcomingVelocity, out nextPoint, out lastDistanceInSpline, out lastIndexInSpline, out calculateNextPositionRecursively, -1f);

                    outcomingVelocity = (nextPoint - currentPoint).normalized * outcomingVelocity.magnitude;
                }else if(!(collisionableObject is TriggerUnbreakableObject))
                {
                    stopCurvedSimulation = PhysicsSimulation.SimulateBounce(gravityScale, castHit.normal, incomingVelocity, castHit.point, castHit.centroid, castHit.fraction, radius, castHit.collider.sharedMaterial, collisionableObject != null ? collisionableObject.Curve : null, collisionableObject != null && collisionableObject.Index != null ? collisionableObject.Index.Value : 0, out outcomingVelocity, out nextPoint, out lastDistanceInSpline, out lastIndexInSpline, out incrementalSlide, fixedVelocity ? lastVelocity : default(Vector2?), -1f);

                    // An ordinary bounce uses only part of the step, so the rest is run out below.
                    calculateNextPositionRecursively = true;
                }
                
				if (stopCurvedSimulation)
				{
					simulatedBounces = 0;
					lastDistanceInSpline = -1f;
					lastIndexInSpline = -1;
					stopCurvedSimulation = false;
				}

                // A staged velocity replaces the computed one, except on a curved slide.
                if (fixedVelocity)
                {
                    if(!curvedCollision)
                    {
                        outcomingVelocity = lastVelocity;
                    }
                    fixedVelocity = false;
                }

                // A staged position wins and skips the run-out.
                if (fixedPosition)
                {
                    nextPoint = lastPosition;
                    fixedPosition = false;
                    calculateNextPositionRecursively = false;
                }
                
                if(!stopCurvedSimulation && calculateNextPositionRecursively)
                {
                    calculateNextPositionRecursively = false;
                    CalculateFinalPositionRecursively(castHit.point + (castHit.centroid - castHit.point).normalized * radius, outcomingVelocity, castHit.fraction, radius, GameController.instance.ballsLayerMask, previousCurvedObject, lastDistanceInSpline, lastIndexInSpline, incrementalSlide, 0, out outcomingVelocity, out nextPoint, out lastDistanceInSpline, out lastIndexInSpline, out incrementalSlide);
                }

                // The impulse is the ball's change in momentum, reversed, and it is handed to
                // physics objects.
                Vector2 impulse = -(_rigidbody2D.mass * (outcomingVelocity - incomingVelocity));
                if (castHit.collider.gameObject.CompareTag("PhysicsObject"))
				{	
					castHit.collider.GetComponent<PhysicsObject>().Push(impulse, castHit.point);
				}

                impulse *= 16f;
                if (castHit.collider.gameObject.layer == 15)
                {
                    castHit.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(impulse, castHit.point, ForceMode2D.Force);
                }

                // Starts a new segment at the bounce result.
                initialVelocity = outcomingVelocity;
                step = 0;
                originSegmentPoint = nextPoint;
                lastVelocity = outcomingVelocity;
                lastPosition = nextPoint;
                transform.position = nextPoint;

                // Converting last lets the new ball copy the final position and velocity of this
                // step.
                if (fixedBallType)
                {
                    fixedBallType = false;
                    ConvertBall(futureType);
                }
            }
        }
        else
        {
            // The first clear sweep after a trigger tells a TriggerUnbreakableObject that the ball
            // has left it.
            if (previousTrigger != null)
            {
                TriggerUnbreakableObject objectPortal = previousTrigger.GetComponent<TriggerUnbreakableObject>();
                if(objectPortal != null)
                {
                    objectPortal.OnTriggerExit2D(Collider);
                }
                previousTrigger = null;
            }

            step++;
            // Re-arms trigger entry after 5 steps with nothing in the sweep, or once a new segment
            // has restarted the step count, so one trigger is not entered every frame.
            if (step < triggerEnterStep || step - triggerEnterStep >= 5)
            {
                sameTrigger = false;
            }

			// While sliding, the spline distance follows the distance moved this step, forwards or
			// backwards.
			if(lastDistanceInSpline >= 0)
			{
				if(incrementalSlide)
				{
					lastDistanceInSpline += Vector2.Distance(transform.position, nextPoint);
				}else
				{
					lastDistanceInSpline -= Vector2.Distance(transform.position, nextPoint);
				}
			}
        }

        lastVelocity = outcomingVelocity;
        lastPosition = nextPoint;
        transform.position = nextPoint;

        // After the first collision, more than five steps in a row below 0.15 speed end the
        // simulation.
        if (cancelSimulationIfStopped && simulated && simulatedBounces > 0 && lastVelocity.magnitude < 0.15f)
        {
            stepsStopped++;
        }else
        {
            stepsStopped = 0;
        }

        if(stepsStopped > 5)
        {
            simulatedBounces = 0;
        }
	}

    /// <summary>
    /// Uses up the rest of a step after a bounce that happened at _fractionConsumed of it. The ball
    /// moves for 1 − fraction of a step, and if it hits again the fraction grows, the bounce is
    /// applied, and the method calls itself. Casting stops when the step is used up or after three
    /// levels.
    /// </summary>
    public void CalculateFinalPositionRecursively(Vector2 _ballPosition, Vector2 _velocity, float _fractionConsumed, float _ballRadius, LayerMask _layerMask, CollisionableObject _previousCurvedObject, float _distanceInSpline, int _indexInSpline, bool _incremental, int _recursionLevel, out Vector2 _velocityResult, out Vector2 _positionResult, out float _lastDistanceInSpline, out int _lastIndexInSpline, out bool _incrementalSlide, float _timeStep = -1)
    {
        _recursionLevel++;

        _positionResult = PhysicsSimulation.CalculatePosition(_ballPosition, _velocity, 1f - _fractionConsumed, _timeStep, gravityScale);
        _velocity = PhysicsSimulation.AccummulatedVelocity(_velocity, 1f - _fractionConsumed, _timeStep, gravityScale);
        _velocityResult = _velocity;

        _lastDistanceInSpline = _distanceInSpline;
        _lastIndexInSpline = _indexInSpline;
        _incrementalSlide = _incremental;

        if (_fractionConsumed >= 1 || _recursionLevel > 3)
        {
            return;
        }

        // Casts from the ball's centre, which the caller sets at the hit point plus radius along
        // the centroid direction.
        RaycastHit2D hit3 = Physics2D.CircleCast(_ballPosition, _ballRadius, _velocity, Vector2.Distance(_ballPosition, _positionResult), _layerMask);

        if (hit3.collider != null)
        {
            // Plain triggers are passed through. Holes and CollisionableObject triggers are
            // handled like solid hits, and other balls are ignored.
            if (hit3.collider.isTrigger && !hit3.collider.CompareTag("Hole") && !hit3.collider.CompareTag("CollisionableObject"))
            {
                // El rayo golpea un trigger
            }
            else
            {
                if(hit3.collider.gameObject.layer != LayerMask.NameToLayer("Ball"))
                {                    
                    CollisionableObject intersectedObject = hit3.collider.gameObject.GetComponent<CollisionableObject>();

                    // Converts the hit's fraction of the remainder into a fraction of the whole
                    // step. With 0.4 used and a hit halfway through the rest, the total becomes
                    // 0.5 × 0.6 + 0.4 = 0.7.
                    _fractionConsumed = hit3.fraction * (1f - _fractionConsumed) + _fractionConsumed;
                    if (_fractionConsumed >= 1 || _recursionLevel > 3)
                    {
                        return;
                    }

					if (intersectedObject != null && intersectedObject is PortalObject)
					{
						simulatedBounces = 0;
					}

					alreadyCollided = false;
					BaseCollision(hit3.collider.gameObject, hit3.normal, _velocity, hit3.point, intersectedObject);

					PhysicsSimulation.SimulateBounce(gravityScale, hit3.normal, _velocity, hit3.point, hit3.centroid, hit3.fraction, _ballRadius, hit3.collider.sharedMaterial, intersectedObject != null ? intersectedObject.Curve : null, intersectedObject != null && intersectedObject.Index != null ? intersectedObject.Index.Value : 0, out _velocityResult, out _positionResult, out _lastDistanceInSpline, out _lastIndexInSpline, out _incrementalSlide, fixedVelocity ? lastVelocity : default(Vector2?), -1f);

                    // Staged velocity and position are used up here too, so they apply only once.
                    if (fixedVelocity)
                    {
                        fixedVelocity = false;
                    }

                    if (fixedPosition)
                    {
                        _positionResult = lastPosition;
                        fixedPosition = false;
                    }

                    if (hit3.collider.gameObject.CompareTag("PhysicsObject"))
                    {
                        hit3.collider.GetComponent<PhysicsObject>().Push(-(_rigidbody2D.mass * (_velocityResult - _velocity)), hit3.point);
                    }

                    CalculateFinalPositionRecursively(hit3.point + (hit3.centroid - hit3.point).normalized * _ballRadius, _velocityResult, _fractionConsumed, _ballRadius, _layerMask, _previousCurvedObject, _lastDistanceInSpline, _lastIndexInSpline, _incrementalSlide, _recursionLevel, out _velocityResult, out _positionResult, out _lastDistanceInSpline, out _lastIndexInSpline, out _incrementalSlide);
                }
            }
        }
    }

    #endregion

    private void OnFixedDeltaTimeUpdated(float previousDeltaTime, float newDeltaTime)
    {
        if (onScene)
        {
            // Rescales the segment step count so step × delta time stays about the same, rounding
            // up. Step 10 at 0.02 becomes 20 at 0.01.
            step = Mathf.CeilToInt(step * previousDeltaTime / newDeltaTime);
        }
    }

    public void PredictTrajectory(int points, List<CollisionableObject> checkIfClose, float timeStep = -1)
    {
        // Only queues a request while no prediction exists and the game is not won. FixedUpdate
        // does the work and clears the queued list.
        if (prediction.Count <= 0 && !GameController.instance.GameWon)
        {
            _checkIfClosePrediction.Clear();
            _checkIfClosePrediction.AddRange(checkIfClose);
            _predictionPoints = points;
            _predictionTimeStep = timeStep;
        }
    }

    /// <summary>
    /// Draws the recorded trajectory in yellow and the predicted one in red when the ball is
    /// selected in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		foreach(Vector3 t in trajectory)
		{
			Gizmos.DrawWireSphere(t, radius);
		}

        Gizmos.color = Color.red;
        foreach (Vector3 t in prediction)
        {
            Gizmos.DrawWireSphere(t, radius);
        }
    }
}
