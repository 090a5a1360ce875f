/*
 * Grows the ball's scale, trail particle size and sprite toward a target factor that rises on
 * bounces. It shrinks the ball back once it has lived past timeToShrink, hits a snowflake or falls
 * into water. Bounce raises _targetFactor, and FixedUpdate calls Scale to move _currentFactor
 * toward it when CheckGrowingRoom finds space. The Shrink coroutine lowers _currentFactor and then
 * converts the ball. _shrinking is the shared flag that stops growth and keeps a second shrink
 * from starting, and SetState copies the size state from another GrowingBall.
 */
using UnityEngine;
using System.Collections;

public class GrowingBall : Ball
{
    public float timeToShrink;
    public float scaleFactorGrowSpeed = 0.1f;
    public float maxScaleFactor;
    public float maxParticleStartSize;
    public float scaleFactorBounceDelta;
    public Sprite[] sprites;

    [HideInInspector]
    public float _currentFactor = 1f;
    private float _targetFactor = 1f;
    [HideInInspector]
    public Vector3 initialScale;
    [HideInInspector]
    public float _initialParticleStartSize;
    [System.NonSerialized]
    [HideInInspector]
    public int _currentSprite = 0;
    private bool _shrinking = false;
    private CollisionableObject _lastObjectHit;

    protected override void Awake()
    {
        base.Awake();
        // A zero scale counts as unset, so a value already stored here is kept instead of being
        // replaced by the current transform scale.
        if (initialScale == Vector3.zero)
        {
            initialScale = transform.localScale;
        }
        _initialParticleStartSize = trail.GetComponent<ParticleSystem>().startSize;
    }

	protected override void Bounce (CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction) {
        //If the ball collides with a snowflake, it shrinks down
        if (!_shrinking && (timeAlive > timeToShrink || objectHit is Snowflake))
        {
            _shrinking = true;
            StartCoroutine(Shrink());
        }else if (!simulated && objectHit as PortalObject == null) {
			//Only play the growing sound if the object is going to grow up
			if (SoundManager.Instance.GameSounds != null && _currentFactor < maxScaleFactor) {
				SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.growingBallGrows);
			}
			//Only grow if the object hit is not the last and the ball isn't at max size
			if (_lastObjectHit != objectHit)
			{
				_lastObjectHit = objectHit;
				// Example: with scaleFactorBounceDelta 0.25 and maxScaleFactor 2, bounces off
				// alternating objects take the target 1, 1.25, 1.5, 1.75, 2, and then it stays at
				// 2; repeated hits on the same object add nothing.
				_targetFactor = Mathf.Min(maxScaleFactor, _targetFactor + scaleFactorBounceDelta);
			}
		}
		base.Bounce (objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
	}

    //Change particles and sprite size
    protected void Scale()
    {
        // Mathf.Lerp clamps the fraction to 0..1, so factor 1 of a max of 2 gives a size halfway
        // between the initial and maximum start sizes; it uses the factor from before this call's
        // move.
        var particleSize = Mathf.Lerp(_initialParticleStartSize, maxParticleStartSize, _currentFactor / maxScaleFactor);
        trail.GetComponent<ParticleSystem>().startSize = particleSize;

        // Advances one sprite per call until the last, independent of the factor.
        if (_currentSprite < sprites.Length - 1)
        {
            _currentSprite++;
            GetComponent<SpriteRenderer>().sprite = sprites[_currentSprite];
        }

        // Moves at most fixedDeltaTime × scaleFactorGrowSpeed per step, e.g. 0.02 × 0.1 = 0.002,
        // so growing by 0.25 takes 125 physics steps.
        _currentFactor = Mathf.MoveTowards(_currentFactor, _targetFactor, Time.fixedDeltaTime * scaleFactorGrowSpeed);
        transform.localScale = _currentFactor * initialScale;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Growth happens only while not shrinking, with room around the ball and physics not
        // paused; otherwise _currentFactor stays where it is.
        if (!_shrinking && CheckGrowingRoom())
        {
            if (!physicsPaused)
            {
                Scale();
            }
        }
    }

    //Check if the growing ball has room to grow, to avoid overlaping objects
    protected bool CheckGrowingRoom()
    {
        var collisions = Physics2D.OverlapCircleAll(transform.position, radius);
        //If there's more than 1, because the ball is always colliding with itself :P
        if (collisions.Length > 1)
        {
            Vector2[] distances = new Vector2[collisions.Length];
            //First find all distances between objects
            for (int i = 0, iMax = collisions.Length; i < iMax; i++)
            {
                distances[i] = transform.position - collisions[i].transform.position;
            }
            //For every distance, compare with others
            for (int i = 0, iMax = distances.Length; i < iMax; i++)
            {
                // Each pair is compared both ways. Example: colliders to the left and right give
                // offsets (1,0) and (-1,0), 180° apart, so growth stops; offsets (0.5,1) and
                // (-0.5,1) are about 53° apart and growth continues.
                for (int j = 0, jMax= distances.Length; j < jMax; j++)
                {
                    //Nevermind if it's the same object, necessarily the angle is 0
                    if (i == j) continue;
                    //if the angle is equal or greater than 120 you can't grow!
                    if (Vector2.Angle(distances[i], distances[j]) >= 120f)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

	//When snowflake, the particle shrinks until it can't no more
	protected IEnumerator Shrink(float factor = 1f)
    {
        // Example: from factor 2 with delta 0.25 and factor 1, passes apply scales 2, 1.75, 1.5
        // and 1.25, and the loop ends with the factor at 1.
        while (_currentFactor > 1f)
        {
            transform.localScale = initialScale * _currentFactor;

            var particleSize = Mathf.Lerp(_initialParticleStartSize, maxParticleStartSize, _currentFactor / maxScaleFactor);
            trail.GetComponent<ParticleSystem>().startSize = particleSize;

            if (_currentSprite < sprites.Length - 1)
            {
                _currentSprite++;
                GetComponent<SpriteRenderer>().sprite = sprites[_currentSprite];
            }

            _currentFactor -= scaleFactorBounceDelta * factor;
            // Waits about one 60 Hz frame between passes, timed by game time rather than by
            // FixedUpdate.
            yield return new WaitForSeconds(.0166666666666667f);
        }
        // A GROWING_SCORE ball becomes SCORE_MULTIPLIER; any other type becomes NORMAL.
        ConvertBall((type == BallType.GROWING_SCORE)? BallType.SCORE_MULTIPLIER : BallType.NORMAL);
    }

    protected override void FallsIntoWater()
    {
        StartCoroutine(FallsIntoWaterCoroutine());	
	}

	protected virtual IEnumerator FallsIntoWaterCoroutine()
	{
		// Does nothing if a shrink is already running, so a ball already shrinking from a
		// snowflake gets no splash here.
		if (!_shrinking)
		{
			SetVelocity(lastVelocity * .35f);
			_shrinking = true;
			// Factor 5.5 removes 5.5 times more per pass; yielding on the inner coroutine makes
			// the sound and splash wait until Shrink has finished and converted the ball.
			yield return StartCoroutine(Shrink(5.5f));
			// Maps x across the level's horizontal limits to a stereo pan from -0.5 at xMin to 0.5
			// at xMax.
			var pan = MathUtils.Remap(transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f);
			SoundManager.Instance.PlayFallIntoWaterSound(pan);
			Instantiate(splashParticle, new Vector3(transform.position.x, 4.85f, -10f), Quaternion.identity);
			GetComponent<Renderer>().enabled = false;
		}
	}

	protected override void Evaporate(Vector2 contactPoint)
	{
		if (evaporateParticle != null)
		{
			var particle = Instantiate(evaporateParticle);
			particle.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0f);
		}
		ConvertBall(BallType.NORMAL);
	}

    protected override void Spiked(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint)
    {
        if (SoundManager.Instance.GameSounds != null)
        {
            var pan = MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f);
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.spiked, 1f, pan, null);
        }

        if (evaporateParticle != null)
        {
            var particle = Instantiate(evaporateParticle);
            particle.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0f);
        }

        Vector2 newVelocity;
        Vector2 newPosition;
        // Rebound comes from the spike collider's physics material and the ball radius; velocity
        // and position are applied before converting to NORMAL.
        PhysicsSimulation.SimulateBounce(gravityScale, collisionNormal, incomingVelocity, contactPoint, transform.position, 0.5f, radius, objectCollided.GetComponent<Collider2D>().sharedMaterial, out newVelocity, out newPosition);
        SetVelocity(newVelocity);
        SetPosition(newPosition, 0f);
        ConvertBall(BallType.NORMAL);
    }

    public void SetState(Ball ball)
    {
        if (ball is GrowingBall)
        {
            GrowingBall growingBall = (GrowingBall)ball;
            initialScale = growingBall.initialScale;
            _currentFactor = growingBall._currentFactor;
            // Target equals the copied current factor, not the source's target, so the ball holds
            // that size until its next growth bounce.
            _targetFactor = growingBall._currentFactor;
            _currentSprite = growingBall._currentSprite;
            GetComponent<SpriteRenderer>().sprite = sprites[_currentSprite];
            // Re-read from this trail, then Scale applies the copied factor to scale and particle
            // size; Scale also advances the sprite by one.
            _initialParticleStartSize = trail.GetComponent<ParticleSystem>().startSize;
            Scale();
        }
    }
}
