/*
 * Gives a fireball the same bounce-driven growth and shrink as GrowingBall: Bounce raises
 * _targetFactor, FixedUpdate scales toward it when there is room, and Shrink lowers the factor.
 * _shrinking blocks further growth and repeated shrinks. Unlike GrowingBall, every shrink and
 * every spike hit ends as a FIRE ball, and spikes play the torchOff sound. The growth branch in
 * Bounce is checked even on the bounce that starts a shrink. SetState takes its size state from a
 * GrowingBall.
 */
using UnityEngine;
using System.Collections;

public class GrowingFireball : Fireball
{
	public float timeToShrink;
	public float scaleFactorGrowSpeed = 0.1f;
	public float maxScaleFactor;
	public float maxParticleStartSize;
	public float scaleFactorBounceDelta;
	public Sprite[] sprites;

	private float _currentFactor = 1f;
	private float _targetFactor = 1f;
	[HideInInspector]
	public Vector3 initialScale;
	private float _initialParticleStartSize;
	private int _currentSprite = 0;
	private bool _shrinking = false;
	private CollisionableObject _lastObjectHit;

	protected override void Awake()
	{
		base.Awake();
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
		}
		// A separate if, not else-if: the bounce that starts a shrink still raises _targetFactor,
		// though FixedUpdate does not scale while _shrinking is set.
		if (!simulated && objectHit as PortalObject == null) {
			//Only play the growing sound if the object is going to grow up
			if (SoundManager.Instance.GameSounds != null && _currentFactor < maxScaleFactor) {
				SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.growingBallGrows);
			}
			//Only grow if the object hit is not the last and the ball isn't at max size
			if (_lastObjectHit != objectHit)
			{
				_lastObjectHit = objectHit;
				// Capped at maxScaleFactor; hitting the same object again adds nothing.
				_targetFactor = Mathf.Min(maxScaleFactor, _targetFactor + scaleFactorBounceDelta);
			}
		}
		base.Bounce (objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
	}

	protected override void Spiked(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint)
	{
		if (SoundManager.Instance.GameSounds != null)
		{
			var pan = MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f);
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.torchOff, 1f, pan, null);
		}

		if (evaporateParticle != null)
		{
			var particle = Instantiate(evaporateParticle);
			particle.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0f);
		}

		Vector2 newVelocity;
		Vector2 newPosition;
		// Rebound comes from the spike collider's material and is applied before the ball is
		// converted to FIRE.
		PhysicsSimulation.SimulateBounce(gravityScale, collisionNormal, incomingVelocity, contactPoint, transform.position, 0.5f, radius, objectCollided.GetComponent<Collider2D>().sharedMaterial, out newVelocity, out newPosition);
		SetVelocity(newVelocity);
		SetPosition(newPosition, 0f);
		ConvertBall(BallType.FIRE);
	}

	//Change particles and sprite size
	protected void Scale()
	{
		var particleSize = Mathf.Lerp(_initialParticleStartSize, maxParticleStartSize, _currentFactor / maxScaleFactor);
		trail.GetComponent<ParticleSystem>().startSize = particleSize;

		if (_currentSprite < sprites.Length - 1)
		{
			_currentSprite++;
			GetComponent<SpriteRenderer>().sprite = sprites[_currentSprite];
		}

		// Moves at most fixedDeltaTime × scaleFactorGrowSpeed per physics step; the particle size
		// above uses the factor from before this move.
		_currentFactor = Mathf.MoveTowards(_currentFactor, _targetFactor, Time.fixedDeltaTime * scaleFactorGrowSpeed);
		transform.localScale = _currentFactor * initialScale;
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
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
				// Offsets from each overlapping collider, the ball's own included, to the ball;
				// any two 120° or more apart mean the ball is wedged and cannot grow.
				distances[i] = transform.position - collisions[i].transform.position;
			}
			//For every distance, compare with others
			for (int i = 0, iMax = distances.Length; i < iMax; i++)
			{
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

			// Example: with delta 0.25 and factor 5.5, each pass removes 1.375, so a ball at
			// factor 2 applies one pass and ends.
			_currentFactor -= scaleFactorBounceDelta * factor;
			yield return new WaitForSeconds(.0166666666666667f);
		}
		// The result is FIRE regardless of the ball's type.
		ConvertBall(BallType.FIRE);
	}

	protected override void FallsIntoWater()
	{
		StartCoroutine(FallsIntoWaterCoroutine());	
	}

	protected virtual IEnumerator FallsIntoWaterCoroutine()
	{
		if (!_shrinking)
		{
			SetVelocity(lastVelocity * .35f);
			_shrinking = true;
			// Waits for the fast shrink to finish before the splash sound and particle, which
			// spawns at y = 4.85, z = -10.
			yield return StartCoroutine(Shrink(5.5f));
			var pan = MathUtils.Remap(transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f);
			SoundManager.Instance.PlayFallIntoWaterSound(pan);
			Instantiate(splashParticle, new Vector3(transform.position.x, 4.85f, -10f), Quaternion.identity);
			GetComponent<Renderer>().enabled = false;
		}
	}

    public void SetState(Ball ball)
    {
        // Only a GrowingBall source is copied; the target is set to the current factor, so the
        // fireball holds that size until its next growth bounce.
        if (ball is GrowingBall)
        {
            GrowingBall growingBall = (GrowingBall)ball;
            initialScale = growingBall.initialScale;
            _currentFactor = growingBall._currentFactor;
            _targetFactor = growingBall._currentFactor;
            _currentSprite = growingBall._currentSprite;
            GetComponent<SpriteRenderer>().sprite = sprites[_currentSprite];
            _initialParticleStartSize = trail.GetComponent<ParticleSystem>().startSize;
            Scale();
        }
    }

    public override void Die(GameObject particle)
    {
        base.Die(particle);
    }
}
