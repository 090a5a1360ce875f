/*
 * A breakable cover over a hole counts ball hits and, once they reach its resistance, uncovers the
 * hole, enables the water collider and broadcasts "HoleUncovered". showSnowgieCovers picks one of
 * two modes: a sprite mode that swaps a sprite per hit and deactivates itself on death, or a
 * snowgie mode that drops an ice cube in with curve animation, cracks it on hits and loops an
 * escape animation until death. Hit, UpdateSprite and Die share _hits, _idleScape_c and the
 * animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class HoleCover : MortalObject
{
	public override int hitsResistance
	{
		get
		{
			return this._hitsResistance;
		}
		set
		{
			// The assigned value does not become the resistance; it sets how many hits are already
			// counted. With maxHits 3, assigning 2 gives resistance 3 and _hits 2, so one more hit
			// uncovers the hole.
			this._hitsResistance = this.maxHits;
			this._hits = this.maxHits - value + 1;
			if (!this.showSnowgieCovers)
			{
				this.UpdateSprite(false, false);
			}
		}
	}

	public override int GetLives
	{
		get
		{
			// Reports the total resistance, not the hits left.
			return this._hitsResistance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this._animator = base.GetComponent<Animator>();
	}

	protected override void Start()
	{
		base.Start();
		this.canBeCovered = false;
		// Kept off until Die switches it on.
		if (this.waterCollider != null)
		{
			this.waterCollider.SetActive(false);
		}
		this._startTime = Time.time;
		if (this.showSnowgieCovers)
		{
			this.ShowAnimation();
		}
		else
		{
			BoxCollider2D boxCollider = base.GetComponent<BoxCollider2D>();
			// Sprite mode shrinks the collider to a thin 2.24 by 0.28 strip just below centre.
			boxCollider.size = new Vector2(2.24f, 0.28f);
			boxCollider.offset = new Vector2(0f, -0.09f);
		}
	}

	protected override void GetHit()
	{
		if (!this.showSnowgieCovers)
		{
			this.UpdateSprite(false, false);
		}
		Messenger.Broadcast("HoleHit");
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// Hits within 0.1 s of the last accepted one are dropped, so two calls in quick succession
		// count once.
		if (Time.time - this.lastHitTime <= 0.1f)
		{
			return;
		}
		this.lastHitTime = Time.time;
		if (this._hits >= this.hitsResistance)
		{
			return;
		}
		if (ball is Fireball)
		{
			// A fireball breaks the cover at once, whatever the count.
			this._hits = this.hitsResistance;
		}
		else
		{
			this._hits++;
		}
		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);
		if (!this.illuminatedByBomb && ball != null)
		{
			this.CollisionEffect(ball, contactPoint);
		}
		if (this._hits < this.hitsResistance)
		{
			if (this.showSnowgieCovers)
			{
				// Only snowgie mode plays a crack animation here, the hard one at speeds of 8 or
				// more; sprite mode refreshes its sprite through GetHit.
				this.UpdateSprite(true, incomingVelocity.magnitude >= 8f);
			}
			this.GetHit();
		}
		else if (this._hits == this.hitsResistance)
		{
			this._hitSent = true;
			this.Die(-1f);
		}
		if (this.showSnowgieCovers)
		{
			// Plays on every accepted hit in snowgie mode, including the final one.
			this.holeUncoveredParticlesSnowgies.Play();
		}
	}

	protected override void CollisionEffect(Ball ball, Vector2 contactPoint)
	{
		// Fireballs pass untouched, growing balls shrink back to normal, and any other ball is
		// destroyed with this cover's particles.
		if (ball is Fireball || ball is GrowingFireball)
		{
			return;
		}
		if (ball is GrowingBall)
		{
			ball.ConvertBall(BallType.NORMAL);
			return;
		}
		ball.Die(this.ballDieParticles);
	}

	public override void Illuminate()
	{
	}

	public override void Die(float delay)
	{
		// Stopped before the active check, so the escape loop ends even when the cover is already
		// hidden.
		if (this._idleScape_c != null)
		{
			base.StopCoroutine(this._idleScape_c);
		}
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		// Each ball tracked in the small and big areas is told it has left, then both lists are
		// emptied.
		using (List<Ball>.Enumerator enumerator = this.inSmallArea.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Ball ball = enumerator.Current;
				Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaLeft", this, ball);
			}
		}
		this.inSmallArea.Clear();
		using (List<Ball>.Enumerator enumerator2 = this.inBigArea.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				Ball ball = enumerator2.Current;
				Messenger.Broadcast<CollisionableObject, Ball>("BigAreaLeft", this, ball);
			}
		}
		this.inBigArea.Clear();
		if (!this.showSnowgieCovers)
		{
			if (!this.showSnowgieCovers && this.deathParticles != null)
			{
				GameObject particles = UnityEngine.Object.Instantiate<GameObject>(this.deathParticles);
				particles.transform.position = base.transform.position;
				particles.GetComponent<ParticleSystem>().Play();
			}
			base.gameObject.SetActive(false);
			this.holeUncoveredParticles.SetActive(true);
		}
		else
		{
			// Snowgie mode keeps the object active but disables its collider and hides both cubes,
			// leaving the snowgie to jump out.
			base.GetComponent<Collider2D>().enabled = false;
			this.iceCube.SetActive(false);
			this.iceCubeBroken.SetActive(false);
			this._animator.enabled = false;
			base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, base.transform.localPosition.z);
			this.child.localPosition = Vector3.zero;
			this.child.GetChild(0).localPosition = Vector3.zero;
			this.snowgie.Jump();
		}
		// When reached from Hit, _hits equals the resistance, so PlayBreakSound picks the creak
		// clip.
		this.PlayBreakSound();
		if (this.waterCollider != null)
		{
			this.waterCollider.SetActive(true);
		}
		this._deathInvoked = false;
		Messenger.Broadcast<HoleCover>("HoleUncovered", this);
	}

	private void UpdateSprite(bool playCoverBreak = false, bool hardCoverBreak = false)
	{
		if (!this.showSnowgieCovers)
		{
			if (this._renderer == null)
			{
				this.InitializeRenderers();
			}
			this._renderer.enabled = true;
			// Each hit count indexes its sprite; a count outside the array, such as 3 with three
			// sprites, hides the cover and shows the uncovered particles.
			if (this._hits >= 0 && this._hits < this.spriteForEachHit.Length)
			{
				this._spriteRenderer.sprite = this.spriteForEachHit[this._hits];
				base.gameObject.SetActive(true);
				this.holeUncoveredParticles.SetActive(false);
			}
			else
			{
				this._spriteRenderer.sprite = null;
				base.gameObject.SetActive(false);
				this.holeUncoveredParticles.SetActive(true);
			}
			this.PlayBreakSound();
		}
		else
		{
			if (this._hits == 0)
			{
				this.iceCube.SetActive(true);
				this.iceCubeBroken.SetActive(false);
			}
			// From the first hit until maxHits: swaps to the cracked cube, lowers collider and
			// child to the cracked height _Show also uses, and restarts the escape loop.
			if (this._hits > 0 && this._hits < this.maxHits)
			{
				this.iceCube.SetActive(false);
				this.iceCubeBroken.SetActive(true);
				BoxCollider2D boxCollider = base.GetComponent<BoxCollider2D>();
				boxCollider.offset = new Vector2(boxCollider.offset.x, -0.14f);
				this.PlayBreakSound();
				this.child.localPosition = new Vector3(this.child.localPosition.x, -0.264f, this.child.localPosition.z);
				if (playCoverBreak && hardCoverBreak)
				{
					this._animator.Play("HoleCoverBreakHard");
				}
				else if (playCoverBreak && !hardCoverBreak)
				{
					this._animator.Play("HoleCoverBreakSoft");
				}
				// Stopping the old coroutine first keeps a single escape loop running.
				if (this._idleScape_c != null)
				{
					base.StopCoroutine(this._idleScape_c);
				}
				this._idleScape_c = base.StartCoroutine(this.IdleScape_c(0f));
			}
		}
	}

	private IEnumerator IdleScape_c(float range = 0f)
	{
		for (;;)
		{
			// A nonzero range fixes the wait; zero draws 7 to 10 s each round. The loop never ends
			// by itself and is stopped by UpdateSprite, Die or _Show.
			yield return new WaitForSeconds((range != 0f) ? range : UnityEngine.Random.Range(7f, 10f));
			this.snowgie.IceCaught();
			this._animator.Play("HoleCoverScape");
			yield return new WaitForSeconds(0.9f);
			this.snowgie.IceIdle(0f);
		}
	}

	private void PlayBreakSound()
	{
		// _startTime is float.MaxValue until Start, so the difference is negative and sounds stay
		// off until two seconds after Start.
		if (SoundManager.Instance.GameSounds == null || Time.time - this._startTime < TIME_TO_START_PLAYING_SOUNDS)
		{
			return;
		}
		// Hits below the resistance give the plain clip, equal gives the creak, above gives
		// nothing.
		if (this._hits < this.hitsResistance)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.holeCover, 1f, 0f);
		}
		else if (this._hits == this.hitsResistance)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.holeCoverCreak, 1f, 0f);
		}
	}

	private void ShowAnimation()
	{
		if (this._hits != 0)
		{
			base.StartCoroutine(this._Show(this.iceCubeBroken));
		}
		else
		{
			base.StartCoroutine(this._Show(this.iceCube));
		}
	}

	private IEnumerator _Show(GameObject elem)
	{
		yield return new WaitForSeconds(this.startDelay);
		this.snowgie.gameObject.SetActive(true);
		this.snowgie.Show(1f);
		this.iceCube.SetActive(this._hits == 0);
		this.iceCubeBroken.SetActive(this._hits != 0);
		this.snowgie.IceIdle(UnityEngine.Random.value * 2f);
		this.ChangeSortingLayer(elem, "Foreground");
		this.showParticlesSnowgies.SetActive(true);
		// The cube falls from 2.3 units above, at z -5, to rest, ending at the lower cracked
		// height when _hits is nonzero.
		Vector3 fromPos = new Vector3(0f, 2.3f, -5f);
		Vector3 toPos = (this._hits != 0) ? new Vector3(0f, -0.264f, 0f) : new Vector3(0f, 0f, 0f);
		Vector3 originalLocalScale = elem.transform.localScale;
		float animTime = 0.7f;
		float animTimeAcum = 0f;
		bool layerModified = false;
		while (animTimeAcum <= animTime)
		{
			this.child.localPosition = Vector3.Lerp(fromPos, toPos, this.runCurve.Evaluate(animTimeAcum / animTime));
			elem.transform.localScale = originalLocalScale * this.scaleCurve.Evaluate(animTimeAcum / animTime);
			// Past half of the 0.7 s drop, the element moves to the Background layer, once.
			if (animTimeAcum / animTime >= 0.5f && !layerModified)
			{
				layerModified = true;
				this.ChangeSortingLayer(elem, "Background");
			}
			animTimeAcum += Time.deltaTime;
			yield return null;
		}
		this.child.localPosition = toPos;
		// Both cubes get z scale 0.06 and local y -0.561; the cracked cube copies the intact
		// cube's x and y scale and x position.
		this.iceCube.transform.localScale = new Vector3(this.iceCube.transform.localScale.x, this.iceCube.transform.localScale.y, 0.06f);
		this.iceCube.transform.localPosition = new Vector3(this.iceCube.transform.localPosition.x, -0.561f, this.iceCube.transform.localPosition.z);
		this.iceCubeBroken.transform.localScale = new Vector3(this.iceCube.transform.localScale.x, this.iceCube.transform.localScale.y, 0.06f);
		this.iceCubeBroken.transform.localPosition = new Vector3(this.iceCube.transform.localPosition.x, -0.561f, this.iceCube.transform.localPosition.z);
		this.splashParticlesSnowgies.SetActive(true);
		this._animator.enabled = true;
		if (this._hits != 0)
		{
			if (this._idleScape_c != null)
			{
				base.StopCoroutine(this._idleScape_c);
			}
			this._idleScape_c = base.StartCoroutine(this.IdleScape_c(0f));
		}
		yield break;
	}

	private void ChangeSortingLayer(GameObject elem, string layerName)
	{
		// Only renderers on the element itself change; child renderers keep their layer.
		Renderer[] renderers = elem.GetComponents<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].sortingLayerName = layerName;
		}
	}

	public int maxHits;

	public GameObject waterCollider;

	public GameObject ballDieParticles;

	public Transform child;

	public Sprite[] spriteForEachHit;

	public GameObject holeUncoveredParticles;

	public bool showSnowgieCovers = true;

	public float startDelay;

	public GameObject showParticlesSnowgies;

	public GameObject splashParticlesSnowgies;

	public ParticleSystem holeUncoveredParticlesSnowgies;

	public AnimationCurve runCurve;

	public AnimationCurve scaleCurve;

	public GameObject iceCube;

	public GameObject iceCubeBroken;

	public SnowgieHole snowgie;

	private const float TIME_TO_START_PLAYING_SOUNDS = 2f;

	private float _startTime = float.MaxValue;

	private Animator _animator;

	private Coroutine _idleScape_c;

	private int _hitsResistance;

	private float lastHitTime;
}
