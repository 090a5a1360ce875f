/*
 * A character that stands on a tile and follows it each frame. It dies when a live ball comes
 * within its radius, or when its tile is reported hit through the "ObjectHit" message. Death plays
 * a rise-and-fall arc down to a floor height, then a run to the right. The run ends at a slot in a
 * row of fallen snowgies, or off screen with the object destroyed once more than four are down.
 * The flags dead, _jumping, startExitAnimation, _inRight and _gameWon are shared by these
 * coroutines and decide which animation runs next. Mementos save and restore its state.
 */
using System;
using System.Collections;
using UnityEngine;

public class Snowgie : MortalObject
{
	/// <summary>
	/// Contact radius before scaling; Update multiplies it by localScale.x and adds the ball's
	/// radius, so at scale 2 and a ball radius of 0.1 a ball within about 0.68 units hits.
	/// </summary>
	private float radius = 0.2909493f;

	public bool addedTile;

	public bool dead;

	/// <summary>
	/// Pushes the floor depth back by half a unit per count and shortens the idle delay that Happy
	/// sets.
	/// </summary>
	public int counter;

	public AnimationCurve runCurve;

	public AnimationCurve jumpCurve;

	public ParticleSystem showParticles;

	public ParticleSystem hitParticles;

	/// <summary>
	/// True while JumpToTile's arc runs; it blocks Hit and stops Update from pinning the snowgie to
	/// its tile.
	/// </summary>
	protected bool _jumping;

	private float _hitAnimTime;

	private float _fallAnimTime;

	/// <summary>
	/// Set when the fall lands; RestoreFromMemento clears it, which halts a running
	/// MoveToRightAnimation before it moves further, idles or destroys the object.
	/// </summary>
	private bool startExitAnimation;

	protected Animator animator;

	/// <summary>
	/// True once the snowgie has reached its floor slot; Happy and GameWon animate only then.
	/// </summary>
	private bool _inRight;

	/// <summary>
	/// Kept so Happy can stop the running idle loop before starting a new one.
	/// </summary>
	private Coroutine _idleFloor_c;

	protected bool _gameWon;

	/// <summary>
	/// Keeps IdleWon from starting twice, since GameWon comes both from the message and from
	/// IdleFloor_c.
	/// </summary>
	private bool _celebrating;

	private MortalObject _tile;

	public MortalObject tile
	{
		get
		{
			return _tile;
		}
		set
		{
			_tile = value;
			addedTile = true;
			// Removing before adding keeps a single ObjectHit subscription when Show or JumpToTile
			// assigns the tile again.
			Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
			Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
		}
	}

	protected override void Awake()
	{
		animator = GetComponentInChildren<Animator>();
	}

	protected override void Start()
	{
		Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		// Happy runs for any snowgie's death, not only this one's.
		Messenger.AddListener<Snowgie>("SnowgieDestroyed", Happy);
		Messenger.AddListener("GameWon", GameWon);
	}

	public override void Illuminate()
	{
	}

	public override void Unilluminate()
	{
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// Only the first hit counts; later calls, and any call during a tile-to-tile jump, are
		// ignored.
		if (!dead && !_jumping)
		{
			GetComponent<Collider2D>().isTrigger = false;
			timeToDie = _hitAnimTime;
			base.Hit(ball, contactPoint, incomingVelocity);
			_hits++;
			dead = true;
			StartHitAnimation();
			Die(_fallAnimTime);
		}
	}

	protected override void Update()
	{
		if (ballsAlive.Count > 0)
		{
			foreach (Ball ball in ballsAlive)
			{
				// Each live ball is tested; once one hits, dead makes the remaining Hit calls
				// return at once.
				if (Vector2.Distance(transform.position, ball.transform.position) <= radius * transform.localScale.x + ball.radius)
				{
					Hit(ball, ball.transform.position, ball.lastVelocity);
				}
			}
		}
		// Keeps the snowgie 0.13 above its tile so it rides a moving tile; skipped while dying or
		// jumping so those animations own the position.
		if (tile != null && !IsDying && !_jumping)
		{
			base.transform.position = new Vector3(0f, 0.13f, 0f) + tile.transform.position;
		}
	}

	/// <summary>
	/// Death caused by a hit on the tile beneath it: same flags and animation as Hit, but without
	/// base.Hit or the collider change.
	/// </summary>
	private void OnObjectHit(CollisionableObject tileHit, Ball ball)
	{
		if (!dead && _tile == tileHit)
		{
			_hits++;
			dead = true;
			StartHitAnimation();
			Die(_fallAnimTime);
		}
	}

	/// <summary>
	/// Announces this snowgie's death; every listening snowgie, this one included, handles it in
	/// Happy.
	/// </summary>
	protected override void DelayedDeath()
	{
		Messenger.Broadcast("SnowgieDestroyed", this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
		Messenger.RemoveListener<Snowgie>("SnowgieDestroyed", Happy);
		Messenger.RemoveListener("GameWon", GameWon);
	}

	protected void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// Assigning tile subscribes to ObjectHit; the position is snapped at once instead of waiting
	/// for the next Update.
	/// </summary>
	public void Show(MortalObject newTile)
	{
		tile = newTile;
		base.transform.position = new Vector3(0f, 0.13f, 0f) + tile.transform.position;
		animator.Play("Idle1_In");
		showParticles.Play();
	}

	public void Idle()
	{
		animator.Play("Idle1_In");
	}

	/// <summary>
	/// Starts the fall, the growth in scale and the jump pose together, so they play at the same
	/// time.
	/// </summary>
	private void StartHitAnimation()
	{
		StartCoroutine(FallToGround(4.4f));
		StartCoroutine(Scale());
		Jump();
	}

	/// <summary>
	/// Replays a launch with upward speed 5.4 from the start position, one simulation step per
	/// fixed update, until y is within 0.2 of targetHeight, then snaps to it. If it starts at or
	/// below targetHeight plus 0.2, the loop is skipped and it snaps at once.
	/// </summary>
	private IEnumerator FallToGround(float targetHeight)
	{
		Vector2 initialPosition = base.transform.position;
		Vector2 initialVelocity = new Vector2(0f, 5.4f);
		int step = 0;
		while (base.transform.position.y - targetHeight > 0.2f)
		{
			Vector2 newPosition = PhysicsSimulation.CalculatePosition(initialPosition, initialVelocity, step);
			base.transform.position = new Vector3(newPosition.x, newPosition.y, -16f);
			yield return new WaitForFixedUpdate();
			step++;
		}
		base.transform.position = new Vector3(base.transform.position.x, targetHeight, -16f);
		Messenger.Broadcast("SnowgieInFloor");
		startExitAnimation = true;
		// More than four on the floor sends this one off camera to be destroyed; otherwise it runs
		// to a slot whose x drops by one unit per count.
		int snowgiesInFloor = (GameController.instance.gameMode as GameModeSnowgies).SnowgiesInFloor;
		if (snowgiesInFloor > 4)
		{
			StartCoroutine(MoveToRightAnimation(snowgiesInFloor, true));
		}
		else
		{
			StartCoroutine(MoveToRightAnimation(snowgiesInFloor));
		}
	}

	/// <summary>
	/// Grows from 1.6 to 2 times scale over 0.3 s of frame time; the final assignment covers a last
	/// frame that stops short.
	/// </summary>
	private IEnumerator Scale()
	{
		float animTime = 0.3f;
		float animTimeAcum = 0f;
		while (animTimeAcum < animTime)
		{
			base.transform.localScale = Vector3.Lerp(Vector3.one * 1.6f, Vector3.one * 2f, animTimeAcum / animTime);
			animTimeAcum += Time.deltaTime;
			yield return null;
		}
		base.transform.localScale = Vector3.one * 2f;
	}

	public virtual void Jump()
	{
		animator.Play("Jump_In");
		// Disables the box collider, if there is one, for the rest of the fall.
		BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
		if (boxCollider != null)
		{
			boxCollider.enabled = false;
		}
		hitParticles.Play();
	}

	/// <summary>
	/// Waits 0.3 s after switching to the run pose, then moves at 5 units per second shaped by
	/// runCurve, so a target 4 units away takes 0.8 s. A target at or left of the current x is not
	/// moved to, but the idle or destroy step still follows.
	/// </summary>
	private IEnumerator MoveToRightAnimation(int position, bool outCamera = false)
	{
		Run();
		Vector3 currentPosition = base.transform.position;
		Vector3 newPosition;
		if (outCamera)
		{
			// Depth is -16 minus half of counter, so counter 2 gives z -17.
			newPosition = new Vector3(25f, base.transform.position.y, -16f - (float)counter / 2f);
		}
		else
		{
			newPosition = new Vector3(CameraSizeController.GetParamValue(Camera.main.aspect, 9.8f, 8.8f) - (float)position, base.transform.position.y, -16f - (float)counter / 2f);
		}
		yield return new WaitForSeconds(0.3f);
		if (newPosition.x > currentPosition.x)
		{
			float timeAnim = (newPosition.x - currentPosition.x) / 5f;
			float timeAcum = 0f;
			// startExitAnimation is checked every frame so a memento restore stops the run midway.
			while (timeAcum < timeAnim && startExitAnimation)
			{
				base.transform.position = Vector3.Lerp(currentPosition, newPosition, runCurve.Evaluate(timeAcum / timeAnim));
				timeAcum += Time.deltaTime;
				yield return null;
			}
			if (startExitAnimation)
			{
				base.transform.position = newPosition;
			}
		}
		if (!startExitAnimation)
		{
			yield break;
		}
		if (outCamera)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}
		IdleFloor();
		_inRight = true;
	}

	public void Run()
	{
		animator.Play("Jump_Out");
	}

	public void IdleFloor()
	{
		animator.Play("RunTurn");
		_idleFloor_c = StartCoroutine(IdleFloor_c());
	}

	/// <summary>
	/// After firstDelay it celebrates if the game was won meanwhile, or else loops forever. In the
	/// loop IdleFloor is cross-faded to Idle, and any other non-Idle state is waited out for its
	/// length plus 4 s before a random Idle_Jump1 to Idle_Jump6 (Range excludes its upper int
	/// bound).
	/// </summary>
	private IEnumerator IdleFloor_c(float firstDelay = 7f)
	{
		yield return new WaitForSeconds(firstDelay);
		if (!_gameWon)
		{
			while (true)
			{
				AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
				if (currentAnimatorStateInfo.IsName("IdleFloor"))
				{
					animator.CrossFade("Idle", 0.05f);
				}
				if (!currentAnimatorStateInfo.IsName("Idle"))
				{
					yield return new WaitForSeconds(currentAnimatorStateInfo.length + 4f);
					string idleJumpState = "Idle_Jump" + UnityEngine.Random.Range(1, 7);
					animator.CrossFade(idleJumpState, 0.05f);
				}
				yield return null;
			}
		}
		GameWon();
	}

	/// <summary>
	/// Balance and Dancing only break in from Idle1_Loop, so no other animation is cut off.
	/// </summary>
	public void Balance()
	{
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle1_Loop"))
		{
			animator.CrossFade("Balance", 0.05f);
		}
	}

	public void Dancing()
	{
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle1_Loop"))
		{
			animator.CrossFade("Dancing", 0.05f);
		}
	}

	/// <summary>
	/// Restarts the idle loop with a delay of 7 minus half of (counter plus one), so counter 3
	/// gives 5 s.
	/// </summary>
	public void Happy(Snowgie snowgie)
	{
		if (_inRight)
		{
			animator.CrossFade("IdleFloor", 0.05f);
			if (_idleFloor_c != null)
			{
				StopCoroutine(_idleFloor_c);
			}
			_idleFloor_c = StartCoroutine(IdleFloor_c(7f - (float)(counter + 1) * 0.5f));
		}
	}

	/// <summary>
	/// _jumping is set before the tile changes so Update stops snapping to the new tile while the
	/// arc plays.
	/// </summary>
	public void JumpToTile(MortalObject newTile)
	{
		_jumping = true;
		tile = newTile;
		StartCoroutine(_JumpToTile());
	}

	private IEnumerator _JumpToTile()
	{
		bool rightDir = base.transform.position.x < tile.transform.position.x;
		animator.CrossFade((!rightDir) ? "JumpLeft_In" : "JumpRight_In", 0.05f);
		yield return new WaitForSeconds(0.3f);
		// Arc height is a quarter of the distance, clamped to 2..5: 12 units gives 3, 4 units
		// gives 2, and 24 units gives 5.
		float jumpForce = global::UnityEngine.Mathf.Clamp(Vector3.Distance(base.transform.position, tile.transform.position) * 3f / 12f, 2f, 5f);
		BezierCurve curve = BezierCurve.GetParabola(base.transform.position, tile.transform.position + new Vector3(0f, 0.13f, 0f), jumpForce, jumpForce);
		bool landed = false;
		float t = 0f;
		// t grows by frame time, so the flight lasts about one second; jumpCurve remaps it along
		// the curve, the landing pose starts past 0.9, and z is kept.
		while (t < 1f)
		{
			base.transform.position = (Vector3)curve.GetPoint(jumpCurve.Evaluate(t)) + Vector3.forward * base.transform.position.z;
			if ((double)t > 0.9 && !landed)
			{
				landed = true;
				animator.Play((!rightDir) ? "JumpLeft_Out" : "JumpRight_Out");
			}
			t += Time.deltaTime;
			yield return null;
		}
		// Snapping to the final spot and clearing _jumping hands the position back to Update.
		base.transform.position = new Vector3(0f, 0.13f, 0f) + tile.transform.position;
		animator.CrossFade("Idle1_Loop", 0.05f);
		_jumping = false;
	}

	public virtual void JumpAndStop()
	{
		base.gameObject.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
		animator.Play("Jump_In");
		StartCoroutine(JumpAndStopAnimation());
	}

	/// <summary>
	/// Over 0.6 s it moves to a fixed local point with runCurve added to y as a hop, grows to 2.5
	/// scale and turns 24 degrees about y. It then snaps to the end values and disables the
	/// animator to hold the last pose.
	/// </summary>
	protected virtual IEnumerator JumpAndStopAnimation()
	{
		float timeAnim = 0.6f;
		float timeAnimAcum = 0f;
		Vector3 originalPos = base.transform.localPosition;
		Vector3 destPos = new Vector3(-3.19f, -1.15f, -22f);
		Vector3 originalScale = base.transform.localScale;
		Vector3 destScale = Vector3.one * 2.5f;
		base.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 24f, 0f));
		while (timeAnimAcum <= timeAnim)
		{
			Vector3 newPos = Vector3.Lerp(originalPos, destPos, timeAnimAcum / timeAnim);
			newPos.y += runCurve.Evaluate(timeAnimAcum / timeAnim);
			base.gameObject.transform.localPosition = newPos;
			base.gameObject.transform.localScale = Vector3.Lerp(originalScale, destScale, timeAnimAcum / timeAnim);
			timeAnimAcum += Time.deltaTime;
			yield return null;
		}
		base.gameObject.transform.localPosition = destPos;
		base.gameObject.transform.localScale = destScale;
		animator.enabled = false;
	}

	/// <summary>
	/// The flag is always set; a snowgie still running celebrates when its IdleFloor_c delay ends.
	/// </summary>
	public virtual void GameWon()
	{
		_gameWon = true;
		if (_inRight && !_celebrating)
		{
			StartCoroutine(IdleWon());
		}
	}

	private IEnumerator IdleWon()
	{
		_celebrating = true;
		// One frame is yielded so the animator reports the new state. After that, each time
		// IdleFloor is reached it waits 1 to 2 s and cross-fades to another random win jump. It
		// then waits 0.5 s so the state has left IdleFloor before the next check.
		animator.Play("Idle_Jump" + UnityEngine.Random.Range(1, 7) + "_win");
		yield return null;
		while (true)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (!currentAnimatorStateInfo.IsName("IdleFloor"))
			{
				yield return null;
				continue;
			}
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
			animator.CrossFade("Idle_Jump" + UnityEngine.Random.Range(1, 7) + "_win", 0.05f);
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Saves the base flags plus dead; position is copied component by component.
	/// </summary>
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		SnowgieMemento caretakerMemento = new SnowgieMemento
		{
			illuminated = _illuminated,
			hits = _hits,
			hitSent = _hitSent,
			deathInvoked = _deathInvoked,
			isCovered = IsCovered,
			active = base.gameObject.activeSelf,
			position = new Vector3(base.gameObject.transform.position.x, base.gameObject.transform.position.y, base.gameObject.transform.position.z),
			dead = dead
		};
		caretaker.AddMemento(this, caretakerMemento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		SnowgieMemento snowgieMemento = memento as SnowgieMemento;
		StopDying();
		_illuminated = snowgieMemento.illuminated;
		_hits = snowgieMemento.hits;
		_hitSent = snowgieMemento.hitSent;
		_deathInvoked = snowgieMemento.deathInvoked;
		// A cover is only removed here, never recreated, and only when the saved state had none.
		if (!snowgieMemento.isCovered && IsCovered)
		{
			DeleteCover();
		}
		dead = snowgieMemento.dead;
		// Clearing startExitAnimation halts a running exit run; activation is applied last.
		startExitAnimation = false;
		base.gameObject.transform.position = snowgieMemento.position;
		base.gameObject.SetActive(snowgieMemento.active);
	}
}
