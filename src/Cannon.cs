/*
 * Turns finger-drag messages into barrel rotation, keeps a trajectory preview drawn, and fires
 * balls taken from a BallPool, either one at a time or as a timed sweep that empties the pool.
 * Start subscribes to Messenger events and OnDestroy unsubscribes them. OnFingerMoved computes a
 * per-frame angular speed and marks a drag. Update applies that speed and clamps the barrel.
 * LateUpdate's DragUpdate zeroes the speed once finger messages stop arriving. Shoot and the
 * shoot-all coroutine share shootingAllLoad, _currentFirePower and the drawer's superAim flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Cannon : MonoBehaviour {

	/// <summary>
	/// Base launch speed: the preview's maxVelocity and _currentFirePower are both set to it, and
	/// _currentFirePower is reset to it before every shoot-all shot.
	/// </summary>
	public static float FIREPOWER = 11.01391f;
	public bool DrawLine { set { _drawLine = value; } }
	public float RotatorAngularSpeed { get; private set; }
	/// <summary>
	/// MIN_ANGLE and MAX_ANGLE (1 and 179 degrees) bound the shoot-all sweep. MIN_ANGLE also serves
	/// as a one-second loop limit and a one-degree step in the start-position loops.
	/// </summary>
	public const float MIN_ANGLE = 1;
	public const float MAX_ANGLE = 179;
	public const float MIN_ANGLE_USER = -5;
	/// <summary>
	/// Evaluates to 175, so the player can aim from -5 to 175 degrees.
	/// </summary>
	public const float MAX_ANGLE_USER = 180f + MIN_ANGLE_USER;
	private Vector2 lastPosDelta = Vector2.zero;
	/// <summary>
	/// Used as SmoothDamp's time multiplier during shoot-all; it is overwritten from
	/// shotallAcceleration at sweep start, and AccelerateShootAll shrinks it.
	/// </summary>
	private float shootAllSpeedModifier = 0.55f;
	/// <summary>
	/// Most extra frames of grace DragUpdate allows before it decides a slow drag has ended.
	/// </summary>
	private int frames = 4;

	public float shootDelay = 0.5f;
	public Transform rotator;
	public Transform spawner;
	public int defaultSimulatedBounces = 1;
	/// <summary>
	/// Seconds between preview redraws while the barrel is not rotating; Start stretches it on low
	/// quality.
	/// </summary>
	public float lineRefreshPeriod = 1f/30f;
	public LensFlare superAimFlare;
	public float superAimFlareBrightness;
	public TrajectoryDrawer drawer;
	public BallPool pool;
	public GameObject shootParticle;
	public bool locked = false;

	[System.NonSerialized]
	public bool shootingAllLoad = false;
	public float _currentFirePower = FIREPOWER;
	private bool _drawLine = true;
	private float _elapsedTime = 0f;

	public float ballShootingAnimDuration = 0.15f;
	public float startShootingAnimDuration = 0.5f;
	/// <summary>
	/// With more remaining balls than this, shoot-all first swings the barrel to the near end
	/// before sweeping.
	/// </summary>
	public int maxBallsWithoutCollect = 5;
	public AnimationCurve endAnimCurve;
	public AnimationCurve shotallAcceleration;
	
	public bool verticalControl = true;
	public bool useDynamicPrecision = true;
	public bool superAimReinforcing = true;
	public float accelerationSmoothingThreshold = 10;
	public float timeSmoothingThreshold = 3f/10f;
	public float initialDragThreshold = 60f/100f;
	public float initialDragDuration = 50f/100f;
	public float zoomingGlassFactor = 4f;

	private Vector2 _aimPosition;
	public AnimationCurve sensitivityCurve;
	public float sensitivityMultiplier = 1f;
	[System.NonSerialized]
	public float screenSizeMultiplier = 1f;
	[System.NonSerialized]
	public float dynamicPrecision = 1f;

	public AnimationCurve initialDragCurve;
	public AnimationCurve screenSizeMultiplierCurve;
	/// <summary>
	/// _dragTime grows while dragging and decays afterwards. _lastDragTime is the Time.time of the
	/// last finger message or mouse press.
	/// </summary>
	private float _dragTime;
	private float _lastDragTime;
	private bool _dragging;
	private float lastPosDeltaMagnitude;
	private float screenWidthInches;

	public IntroTutorial introTutorial;
	private bool drawed = false;

	void  Start() {
		Messenger.AddListener<Vector3>("FingerMoved", OnFingerMoved);
		Messenger.AddListener<Ball,bool>("BallDied", OnBallDied);
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.AddListener<bool>("CannonLoseFocus", OnCannonLoseFocus);

		drawer.maxVelocity = FIREPOWER;
		verticalControl = Singleton<AppConfig>.Instance.VerticalControl;
		_currentFirePower = FIREPOWER;

		// The intro animator runs only for the character intro and never at LOWEST quality;
		// otherwise it is disabled.
		if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST && IntroTutorial.IsCharacterIntro()) {
			introTutorial.CannonLoaded(GetComponent<Animator>());
		} else {
			GetComponent<Animator>().enabled=false;
		}

		screenWidthInches = Screen.width / Screen.dpi;
		screenSizeMultiplier = screenSizeMultiplierCurve.Evaluate(screenWidthInches);

		// LOW raises the default 1/30 s to 1/20 s; LOWEST raises it to 1/15 s.
		if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) {
			lineRefreshPeriod *= 1.5f;
		} else if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOWEST) {
			lineRefreshPeriod *= 2f;
		}
	}

	void  OnDestroy() {
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
		Messenger.RemoveListener<Ball,bool>("BallDied", OnBallDied);
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.RemoveListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
	}

	void  Update() {
		// Reset every frame, so the throttled redraw below runs only on frames where rotation did
		// not already draw.
		drawed = false;

        // Rotate canon with dynamic inertia
		if (RotatorAngularSpeed != 0f) {
	        // The speed is applied in degrees per frame, not scaled by deltaTime.
	        rotator.Rotate(0, 0, RotatorAngularSpeed);

			// The barrel is outside the user range once -right is more than 95 degrees from down;
			// the sign of the cross product picks the end to snap to, 175 or -5.
			if (Vector2.Angle(Vector2.down, -rotator.right) > 90 - MIN_ANGLE_USER) {
				if (Vector3.Cross (Vector2.down, -rotator.right).z > 0) {
					rotator.localRotation = Quaternion.Euler (0, 0, MAX_ANGLE_USER);
				} else {
					rotator.localRotation = Quaternion.Euler (0, 0, MIN_ANGLE_USER);
				}
			}

	        // At LOWEST quality rotation does not redraw every frame; the throttled path below
	        // covers it.
	        if (_drawLine && Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
            {
				drawer.DrawLong (Vector3.Normalize (spawner.position - rotator.position) * _currentFirePower);
				drawed = true;
			}
        }

		// Update trajectory line
        if (_drawLine && !drawed)
        {
            // For example, with a period of 1/30 s at 60 fps, the preview redraws every second
            // frame.
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime >= lineRefreshPeriod)
            {
                _elapsedTime = 0;
                drawer.DrawLong(Vector3.Normalize(spawner.position - rotator.position) * _currentFirePower);
            }
        }
    }

	void LateUpdate() {
		DragUpdate();
    }

	// Check if the user has stopped dragging to stop rotation
	void DragUpdate() {
		// A drag ends when no finger message has come within deltaTime times the correction
		// factor.
		if (_dragging) {
			_dragTime += Time.deltaTime;
			// If there was an action on the last frame, its not going to be detected until the next frame because the Input is called on Update()
			// We add an extra frames correction factor to compensate for the lost milisecond - see https://forum.unity3d.com/threads/why-doesnt-input-getaxis-update-in-sync-with-update.204286/#post-1419994
			float deltaFramesCorrectionFactor = 0.99f + (lastPosDeltaMagnitude > 1f ? 0f : Mathf.Max (0, frames * (1f - lastPosDeltaMagnitude/Time.deltaTime/timeSmoothingThreshold)));
			if (Time.time - _lastDragTime >= (Time.deltaTime * deltaFramesCorrectionFactor)) {
				_dragging = false;
				lastPosDeltaMagnitude = 0;
				lastPosDelta = Vector2.zero;
				RotatorAngularSpeed = 0f;
			}
		} else if (_dragTime > initialDragDuration) {
			_dragTime = initialDragDuration;
		} else if (_dragTime > 0) {
			_dragTime -= Time.deltaTime;
		}
            
		// A fresh press stamps the time, so the first finger delta's elapsed time is measured from
		// the press rather than from the previous drag.
		if (Input.GetMouseButtonDown (0)) {
			_lastDragTime = Time.time;
		}
	}

	public void SetMultiplier(float number){
		sensitivityMultiplier = number;
	}

	// Check if the user is dragging to rotate the cannon
	void OnFingerMoved(Vector3 fingerDelta) {
		// Calculate instant velocity
		Vector2 instantDelta = fingerDelta * screenWidthInches / (float)Screen.width * (screenSizeMultiplier);

		// Calculate smoutest velocity
		float instantDistance = instantDelta.magnitude;
		// The delta is already in screen inches times screenSizeMultiplier. The initialDragCurve
		// value is weighted toward 1 as speed approaches initialDragThreshold. For example, at 0.3
		// in/s against 0.6 the weight is 0.5, so a curve value of 0.4 gives 1 + (0.4 − 1) × 0.5 =
		// 0.7; at 0.6 in/s or faster the multiplier is exactly 1.
		float dragDurationMultiplier = 1f + (initialDragCurve.Evaluate (_dragTime) - 1f) * Mathf.Max (0f, 1f - (instantDistance / Time.deltaTime / initialDragThreshold));
		// Ranges from -1 to 1; with no previous delta the zero vector normalizes to zero, giving
		// 0.
		float angleCorrelation = Vector2.Dot(lastPosDelta.normalized, instantDelta.normalized);
		// When the new direction is within 90 degrees of the last one, it is lerped from old
		// toward new with t = correlation + 0.1, and the magnitude is kept. Reversals pass through
		// unsmoothed, so the barrel can turn back at once.
		instantDelta = lastPosDelta == Vector2.zero || angleCorrelation < 0 ? instantDelta : Vector2.Lerp (lastPosDelta.normalized, instantDelta.normalized, (angleCorrelation + 0.1f)).normalized * instantDistance;
		// Change in magnitude divided by dt²; at 60 fps a change of 0.001 gives 3.6.
		float accelChange = Mathf.Abs(lastPosDeltaMagnitude - instantDistance) / Time.deltaTime / Time.deltaTime;
		// The magnitude is lerped from the previous one with t = 0.1 + accelChange / 10. For
		// example, 3.6 gives t = 0.46, and sharp changes of 9 or more jump straight to the new
		// value.
		instantDelta = lastPosDelta == Vector2.zero || angleCorrelation < 0 ? instantDelta : Mathf.Lerp (lastPosDeltaMagnitude, instantDistance, (0.1f + accelChange / accelerationSmoothingThreshold)) * instantDelta.normalized;

		instantDistance = instantDelta.magnitude;
		// Stored for smoothing the next message and for DragUpdate's grace period.
		lastPosDelta = instantDelta;
		lastPosDeltaMagnitude = instantDistance;

        // Treat aim vector
        Vector2 aimVector = (Vector2)(rotator.position - Camera.main.ScreenToWorldPoint(Input.mousePosition));

        // With the zooming glass shown, rotation is divided by zoomingGlassFactor, a quarter by
        // default.
        float zoomingGlassValue = (ZoomingGlass.visible ? 1 / zoomingGlassFactor : 1);

        // Horizontal motion is weighted from 2 down to 1 as aimVector.y grows toward 13.8 minus
        // the game bounds' bottom. Vertical motion counts only with verticalControl, and it is
        // signed by which side of the rotator the finger is on, reaching full weight one world
        // unit away.
        float newAngSpeed = zoomingGlassValue * (instantDelta.x * Mathf.Clamp(2f - (aimVector.y / (13.8f - GameController.instance.GameBounds.min.y)), 1, 2) + (verticalControl ? instantDelta.y * Mathf.Clamp(-aimVector.x, -1, 1) : 0));

		// Moves toward the sensitivity curve value at current speed, cubed (or raised to the sixth
		// power in reinforced super aim). The lerp rate is sqrt(accelChange / threshold / 3), so
		// steady movement changes precision slowly.
		dynamicPrecision = Mathf.Clamp01(Mathf.Lerp(dynamicPrecision, Mathf.Pow(sensitivityCurve.Evaluate (instantDistance / (Time.time - _lastDragTime)), 3 * (drawer.superAim && superAimReinforcing ? 2 : 1)), Mathf.Sqrt(accelChange / accelerationSmoothingThreshold / 3f)));

		float finalDynamicPrecision = dynamicPrecision;

		// This is to improve super aim precision
		if (drawer.superAim && superAimReinforcing && dynamicPrecision < 0.1f) {
			// Squaring over 0.1 keeps the curve continuous at 0.1 while sharpening small values,
			// e.g. 0.05 becomes 0.025.
			finalDynamicPrecision = dynamicPrecision * dynamicPrecision / 0.1f;
		}

        newAngSpeed = newAngSpeed * sensitivityCurve.Evaluate (instantDistance / (Time.time - _lastDragTime)) * dragDurationMultiplier * sensitivityMultiplier * (useDynamicPrecision ? finalDynamicPrecision : 1f);
		newAngSpeed = Mathf.Clamp(newAngSpeed, -80, 80);

		// Spreads the delta over the frames since the last finger message, e.g. 30 degrees over 3
		// frames becomes 10 degrees per frame.
		RotatorAngularSpeed = newAngSpeed / ((Time.time - _lastDragTime)/Time.deltaTime);
        _currentFirePower = FIREPOWER;

        // The preview is shown only while the pool still has balls.
        _drawLine = RemainingBalls() > 0;
        _dragging = true;
		_lastDragTime = Time.time;
    }

    /// <summary>
    /// Clears drag state, inertia and smoothing history so the next drag starts from scratch at the
    /// new angle.
    /// </summary>
    public void SetRotation(float angle) {
        _dragging = false;
        RotatorAngularSpeed = 0f;
        lastPosDelta = Vector2.zero;
        lastPosDeltaMagnitude = 0;
        rotator.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void OnCannonLoseFocus(bool loseFocus)
    {
        _drawLine = !loseFocus;
    }

    public Vector3 GetDrawLongData ()
    {
        return Vector3.Normalize(spawner.position - rotator.position) * _currentFirePower;
    }

    public void Initialize(int numBalls, List<Booster> startingPowerUps = null)
    {
        pool.Initialize(numBalls, startingPowerUps);
        // The preview takes the ball type of the first starting booster, or NORMAL without one.
        drawer.ChangeConfig((startingPowerUps != null && startingPowerUps.Count > 0 ? GetBallType(startingPowerUps[0]) : BallType.NORMAL));
        drawer.DrawLong(Vector3.Normalize (spawner.position - rotator.position) * _currentFirePower);
    }

    /// <summary>
    /// Boosters without a case here map to NORMAL.
    /// </summary>
    public static BallType GetBallType (Booster booster) {
		BallType newBallType = BallType.NORMAL;
		switch (booster) {
		case Booster.doubleBall:
			newBallType = BallType.DOUBLE_BALL;
			break;
		case Booster.fireBall:
			newBallType = BallType.FIRE;
			break;
		case Booster.growingBall:
			newBallType = BallType.GROWING;
			break;
		case Booster.gummyBall:
			newBallType = BallType.GUMMY;
			break;
		case Booster.scoreMultBall:
			newBallType = BallType.SCORE_MULTIPLIER;
			break;
		case Booster.shockWaveBall:
			newBallType = BallType.SHOCKWAVE;
			break;
		}
        return newBallType;
    }
    
    public int RemainingBalls () {
		return pool.RemainingBalls();
	}
    
    public void AddBall () {
        pool.AddBall(BallType.NORMAL);
    }

    private void OnPowerUpSelected (PowerUpType powerUp) {
        if (powerUp == PowerUpType.SUPER_AIM)
        {
            drawer.superAim = true;
            drawer.DrawLong(GetDrawLongData());
            superAimFlare.brightness = superAimFlareBrightness;
        }
    }

    private void OnBallDied (Ball ball, bool normalDeath) {
        _drawLine = RemainingBalls() > 0;
    }

    /// <summary>
    /// Requires no active drag and shootDelay elapsed in unscaled time, so timeScale does not
    /// matter. The &amp;&amp; chain skips ShootBall while locked or during shoot-all, and the delay
    /// restarts only on a successful shot. The shoot-all coroutine calls ShootBall directly and
    /// bypasses these checks.
    /// </summary>
    public bool Shoot () {
        if (!_dragging && (Time.unscaledTime - lastShootTime) >= shootDelay) {
            bool shootSuccess = (!locked && !shootingAllLoad && ShootBall());
            if (shootSuccess) {
                lastShootTime = Time.unscaledTime;
            }
            return shootSuccess;
        }
        return false;
    }

    private bool ShootBall()
    {
        // The return value is whatever pool.GetBall reports; the delegate prepares the ball
        // instance it hands over.
        return pool.GetBall(delegate(GameObject ballInstance) {
            ballInstance.layer = LayerMask.NameToLayer("Ball");
            ballInstance.transform.position = spawner.position;
            Ball ballComponent = ballInstance.GetComponent<Ball>();
            ballComponent.onScene = true;

			if (ballComponent.trail != null) {
				ballComponent.trail.SetActive(true);
			}

			// Super aim with simulateMoveIfSuperAim uses the drawer's step count; otherwise
			// defaultSimulatedBounces is used.
			ballComponent.simulatedBounces = ((drawer.superAim && drawer.simulateMoveIfSuperAim)? drawer.superAimSteps : defaultSimulatedBounces);
			// The ball starts kinematic with its collider off and the simulated flag set, leaving
			// at the spawner along the barrel direction times the current fire power.
			ballComponent.RigidBody.isKinematic = true;
			ballComponent.Collider.enabled = false;
			ballComponent.simulated = true;
			ballComponent.originSegmentPoint = ballComponent.lastPosition = (Vector2) spawner.position;
			ballComponent.initialVelocity = ballComponent.lastVelocity = (Vector2) (Vector3.Normalize(spawner.position - rotator.position) * _currentFirePower);
			ballComponent.step = 0;

            GameObject newParticle = Instantiate(shootParticle);
            newParticle.transform.parent = spawner;
            newParticle.transform.localPosition = Vector3.zero;
            newParticle.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

            // Single shots announce the ball and hide the preview. Shoot-all shots skip the
            // broadcasts and add shootAllScore per ball instead.
            if (!shootingAllLoad)
            {
                Messenger.Broadcast<GameObject>("BallShot", ballInstance);
                Messenger.Broadcast<GameObject>("BallInScene", ballInstance);
                _drawLine = false;
                drawer.Hide(pool.RemainingBalls() != 0);
            }
            else
            {
                GameController.instance.scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory("misc")["shootAllScore"]);
            }

            if (SoundManager.Instance.GameSounds != null)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.cannonShoots);
            }

            // Super aim lasts one shot: the flare fades over one second and the flag is cleared.
            if (drawer.superAim)
            {
                StartCoroutine(FadeLensFlare(1f));
            }
            drawer.superAim = false;

            // The preview switches to the next pooled ball's type.
            List<GameObject> balls = pool.GetBalls();
            if (balls.Count > 0) {
                drawer.ChangeConfig(balls[0].GetComponent<Ball>().type);
            }
        });
    }

    /// <summary>
    /// The flag blocks a second coroutine and blocks Shoot until the sweep finishes.
    /// </summary>
    public void ShootAll () {
        if (!shootingAllLoad && RemainingBalls() > 0) {
            shootingAllLoad = true;
            StartCoroutine(ShootAllCoroutine());
        }
    }

    private IEnumerator ShootAllCoroutine () {
        // prevent boosters from dying while all other balls are being collected for viewing
		pool.shootingAllLoad = true; 

		// convert all balls except normal ones to normal ones
        for (int i = 0; i < pool.GetBalls().Count; i++ )
        {
            // The list is fetched again on every pass, so count and entries follow any change
            // ReplaceBall makes.
            GameObject ball = pool.GetBalls()[i];
            Ball ballComponent = ball.GetComponent<Ball> ();
            if (ballComponent.type != BallType.NORMAL) {
                Color? ballColor = null;
                // The popup tint comes from the drawer config matching the booster's type, and
                // stays null if none matches.
                foreach(DrawerConfig config in drawer.drawerConfigs) {
                    if (config.ballType == ballComponent.type) {
                        ballColor = config.tintColor;
                        break;
                    }
                }
                
                // Each booster ball converted adds remainingBoosterBonus.
                int bonusScore = (int)ScoreManager.GetDictionaryFromCategory("misc")["remainingBoosterBonus"];
                GameController.instance.scoreManager.AddScore(bonusScore, false);

				// Score popups are shown only above LOW quality.
				if (Singleton<AppConfig>.Instance.Quality > QualityLevel.LOW)
					GameController.instance.scoreManager.ShowScore(ball.transform.position, bonusScore, false, false, ballColor, true);

                // create a new normal ball
                GameObject newBall = Instantiate(ballComponent.normalBallPrefab);

                // replace the booster ball instance with the new normal ball instance
                pool.ReplaceBall(ball,newBall);

				// Conversions are spaced 0.25 s apart; normal balls add no wait.
				yield return new WaitForSeconds(0.25f);
            }
        }

		// Removed here so drags cannot fight the scripted sweep.
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved); // ignores fingers movements while barrel is rotated to start accumulation (so the final drift can be made)

		// barrel's rotation for accumulation before shooting all balls

		int index = 0;
		// localEulerAngles reports 0..360, so a user angle of -5 reads as 355, hence the check
		// above 270.
		float initialAngle = rotator.localEulerAngles.z;
		float accum = 0f;

		// get barrel to start position
		if(initialAngle < MIN_ANGLE || initialAngle > 270) {
			// Runs for about one second, turning at most one degree per frame toward the nearer
			// legal end.
			while (accum < MIN_ANGLE) {
				accum += Time.deltaTime;
				rotator.rotation = Quaternion.RotateTowards (rotator.rotation, Quaternion.Euler(0,0,MIN_ANGLE), MIN_ANGLE);
				yield return null;
			}
		} else if (initialAngle > MAX_ANGLE) {
			while (accum < MIN_ANGLE) {
				accum += Time.deltaTime;
				rotator.rotation = Quaternion.RotateTowards (rotator.rotation, Quaternion.Euler(0,0,MAX_ANGLE), MIN_ANGLE);
				yield return null;
			}
		}
			
		// One target angle per ball, counted before any swing.
		float[] shotAngles = new float[RemainingBalls ()];
		float farthestAngle = 0;
		// A barrel below 90 sweeps toward 179; otherwise it sweeps toward 1.
		if (rotator.localEulerAngles.z < 90) {
			farthestAngle = MAX_ANGLE;
		} else {
			farthestAngle = MIN_ANGLE;
		}

		initialAngle = rotator.localEulerAngles.z;
		accum = 0f;
	
		// if it's near the maximum balls it returns to the other end and stops for the final drift accumulation before final shooting
		if(RemainingBalls () > maxBallsWithoutCollect) {
			float nearestAngle = 0;
			if (farthestAngle == MIN_ANGLE) {
				nearestAngle = MAX_ANGLE;
			} else {
				nearestAngle = MIN_ANGLE;
			}

			float toStartDuration = 0;
            if (nearestAngle == MIN_ANGLE) {
				// Takes startShootingAnimDuration per 80 degrees, e.g. 40 degrees at 0.5 s gives
				// 0.25 s.
				toStartDuration = (rotator.eulerAngles.z - MIN_ANGLE) * startShootingAnimDuration / 80f;
			} else {
				toStartDuration = (MAX_ANGLE - rotator.eulerAngles.z) * startShootingAnimDuration / 80f;
			}
			// A zero duration sends the curve input straight to its maximum so the swing ends at
			// once.
			float toStartDurationPercent = toStartDuration == 0 ? float.MaxValue : 1 / toStartDuration;

			while (accum <= toStartDuration) {
				accum += Time.deltaTime;
				rotator.eulerAngles = new Vector3 (rotator.localEulerAngles.x, rotator.localEulerAngles.y, Mathf.Lerp (initialAngle, nearestAngle, endAnimCurve.Evaluate(accum * toStartDurationPercent)));

				yield return null;
			}
		}

        // calculate angles in which the balls will be shot
		float step = 0f;
		// For example, from 1 toward 179 with 4 balls the step is 44.5, giving 1, 45.5, 90 and
		// 134.5. A single ball divides by 2 and uses i + 1, so it fires at 90, mid-sweep.
		if (RemainingBalls () <= 1) {
			step = (-1f) * (rotator.localEulerAngles.z - farthestAngle) / (RemainingBalls () + 1);
		} else {
			step = (-1f) * (rotator.localEulerAngles.z - farthestAngle) / (RemainingBalls () );
		}

		for (int i = 0; i < shotAngles.Length; i++) {
			if (shotAngles.Length == 1) {
				shotAngles [i] = rotator.localEulerAngles.z + (step * (i + 1));
			} else {
				shotAngles [i] = rotator.localEulerAngles.z + (step * i);
			}
		}
		
		// shoot all balls!
		float duration = 0;
		// Takes ballShootingAnimDuration per 180 degrees left to sweep, e.g. 0.15 × 178 / 180 ≈
		// 0.148 s, used as SmoothDamp's smooth time.
		if (farthestAngle == MIN_ANGLE) {
			duration = (rotator.eulerAngles.z - MIN_ANGLE) * ballShootingAnimDuration / 180f;
		} else {
			duration = (MAX_ANGLE - rotator.eulerAngles.z) * ballShootingAnimDuration / 180f;
		}

		float angleVelocity = 0;
		float zAngle = 0f;

		// Evaluated at the ball count; AccelerateShootAll during the sweep multiplies it by 0.6.
		shootAllSpeedModifier = shotallAcceleration.Evaluate(RemainingBalls ());

		if (farthestAngle == MIN_ANGLE) {
			// SmoothDamp only approaches 1, so the loop stops at 5. At most one ball fires per
			// frame as the barrel passes each target.
			while (rotator.eulerAngles.z > 5) {

				if (index < shotAngles.Length) {
					if (rotator.eulerAngles.z <= shotAngles [index]) {
						_currentFirePower = FIREPOWER;
						ShootBall();
						index++;
					}
				}
				zAngle = Mathf.SmoothDampAngle(rotator.localEulerAngles.z, MIN_ANGLE, ref angleVelocity, duration * shootAllSpeedModifier);
				rotator.eulerAngles = new Vector3 (rotator.localEulerAngles.x, rotator.localEulerAngles.y, zAngle);

				yield return null;
			}
		} else {
			// The mirror case stops past 175 for the same reason.
			while (rotator.eulerAngles.z <= 175) {
				if (index < shotAngles.Length) {
					if (rotator.eulerAngles.z >= shotAngles [index]) {
						_currentFirePower = FIREPOWER;
						ShootBall();
						index++;
					}
				}
				
				zAngle = Mathf.SmoothDampAngle(rotator.localEulerAngles.z, MAX_ANGLE, ref angleVelocity, duration * shootAllSpeedModifier);
				rotator.eulerAngles = new Vector3 (rotator.localEulerAngles.x, rotator.localEulerAngles.y, zAngle);

				yield return null;
			}
		}

        // Any balls not yet fired leave at the final angle, 0.1 s apart.
        if (index < shotAngles.Length) {
            while (index < shotAngles.Length) {
                _currentFirePower = FIREPOWER;
                ShootBall();
                index++;

                yield return new WaitForSeconds(0.1f);
            }
        }

        // Clearing the flag re-enables Shoot and ShootAll.
        shootingAllLoad = false;
    }
    
    public void AccelerateShootAll () {
        shootAllSpeedModifier = shootAllSpeedModifier * 0.6f;
    }

    public void SetFlare (bool state) {
        superAimFlare.gameObject.SetActive(state);
    }

    IEnumerator FadeLensFlare(float duration) {
        float t = 0;
        // Brightness goes from the configured level to 0 over duration seconds, then is set to
        // exactly 0.
        while (t <= 1) {
            superAimFlare.brightness = Mathf.Lerp(superAimFlareBrightness, 0f, t);

            t += Time.deltaTime / duration;
            yield return null;
        }
        superAimFlare.brightness = 0;
    }

    private void EnableEmission(ParticleSystem particles, bool enable) {
        if (particles != null) {
            var emission = particles.emission;
            emission.enabled = enable;
            particles.playbackSpeed = (enable ? 1 : 6);
            // GetComponentsInChildren also returns the root's own system. A playback speed of 6
            // while disabled plays out the remaining particles faster.
            ParticleSystem[] childs = particles.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < childs.Length; i++) {
                emission = childs[i].emission;
                emission.enabled = enable;
                childs[i].playbackSpeed = (enable ? 1 : 6);
            }
        }
    }

    // utility methods

    private IEnumerator FadeSprite(SpriteRenderer renderer, float target, float time) {
        // Fades alpha from its current value to target over time seconds, keeping RGB, then snaps
        // exactly to target. A null renderer just waits one frame.
        if (renderer != null) {
            float elapsedTime = 0.0f;
            Color originalColor = renderer.color;
            float origin = originalColor.a;
            while (elapsedTime < time)
            {
                Color newColor = new Color(originalColor.r, originalColor.g, originalColor.b, Mathf.Lerp(origin, target, elapsedTime/time));
                renderer.color = newColor;

                // Yield here
                yield return null;
                // Continue after a frame
                elapsedTime += Time.deltaTime;
            }
            Color targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, target);
            renderer.color = targetColor;
        } else {
            yield return null;
        }
    }

    private List<GameObject> _dummyBalls;

    public void StopDummyBallsIntroTutorial()
    {
        // Entries already destroyed test as null and are skipped. Dropping the list makes the next
        // ShootDummyBall start a new one.
        if (_dummyBalls != null)
        {
            for (int i = 0; i < _dummyBalls.Count; i++)
            {
                if (_dummyBalls[i] != null)
                {
                    Destroy(_dummyBalls[i]);
                }
            }
            _dummyBalls = null;
        }
    }

    public GameObject dummyBall;
    public GameObject dummyShootParticle;

    public void ShootDummyBall () {
        if (_dummyBalls == null)
            _dummyBalls = new List<GameObject>();

        GameObject newBall = Instantiate(dummyBall);
        _dummyBalls.Add(newBall);
        Transform newTransform = newBall.transform;
        newTransform.position = spawner.position;
        newTransform.GetChild(0).gameObject.SetActive(true);

        GameObject newParticle = Instantiate(dummyShootParticle);
        newParticle.transform.parent = spawner;
        newParticle.transform.localPosition = Vector3.zero;
        newParticle.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

        // Unlike pooled balls, the dummy is moved by physics, with a force of 500 along the
        // barrel.
        newBall.GetComponent<Rigidbody2D>().AddForce((Vector2)(Vector3.Normalize(spawner.position - rotator.position) * 500f));

        if (SoundManager.Instance.GameSounds != null) {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.cannonShoots);
        }

        // The preview renderer is turned off after a dummy shot.
        drawer.DisableDrawerRenderer();
    }

    /// <summary>
    /// Unscaled time of the last successful Shoot; starting at 0 means the first shot waits until
    /// unscaledTime reaches shootDelay.
    /// </summary>
    float lastShootTime = 0;
}
