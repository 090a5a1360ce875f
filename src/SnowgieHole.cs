/*
 * A snowgie variant that never dies from hits and is driven by outside calls. Show and Jump launch
 * it to a spot set by the camera aspect, and the IceIdle methods fire animator triggers and enable
 * or disable the animator. JumpAndStop poses it at a fixed point. Its Start and OnDestroy replace
 * the base ones, so it listens only to GameWon, which switches it to a win loop unless it is
 * mid-jump.
 */
using System.Collections;
using UnityEngine;

public class SnowgieHole : Snowgie
{
	private Coroutine _randomIdle_c;

	/// <summary>
	/// base.Start is not called, so ball and SnowgieDestroyed messages are never subscribed.
	/// </summary>
	protected override void Start()
	{
		Messenger.AddListener("GameWon", GameWon);
	}

	protected override void OnDestroy()
	{
		Messenger.RemoveListener("GameWon", GameWon);
	}

	/// <summary>
	/// Empty, so the base Update's ball checks never kill it.
	/// </summary>
	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
	}

	public virtual void Show(float animTime = 1f)
	{
		animator.Play("Jump_In");
		showParticles.Play();
	}

	/// <summary>
	/// Re-enables the animator, which IceIdleAndStop may have turned off, before firing IceIdle now
	/// or after delay seconds.
	/// </summary>
	public void IceIdle(float delay = 0f)
	{
		if (delay == 0f)
		{
			animator.enabled = true;
			animator.SetTrigger("IceIdle");
		}
		else
		{
			StartCoroutine(IceIdleDelayed(delay));
		}
	}

	private IEnumerator IceIdleDelayed(float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		animator.enabled = true;
		animator.SetTrigger("IceIdle");
	}

	/// <summary>
	/// Fires IceIdle, then freezes the animator after delay seconds.
	/// </summary>
	public void IceIdleAndStop(float delay = 0f)
	{
		animator.enabled = true;
		animator.SetTrigger("IceIdle");
		StartCoroutine(IceIdleAndStopAnimation(delay));
	}

	private IEnumerator IceIdleAndStopAnimation(float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		animator.enabled = false;
	}

	public void IceCaught()
	{
		animator.SetTrigger("IceIdleStop");
		animator.Play("IceCaught");
	}

	/// <summary>
	/// _jumping stops GameWon from starting the win loop until the landing; one of IceJump1 to
	/// IceJump3 is picked.
	/// </summary>
	public override void Jump()
	{
		_jumping = true;
		base.gameObject.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
		animator.SetTrigger("IceIdleStop");
		animator.Play("IceJump" + Random.Range(1, 4).ToString());
		StartCoroutine(JumpAnimation());
	}

	private IEnumerator JumpAnimation()
	{
		BoxCollider2D collider = GetComponent<BoxCollider2D>();
		if (collider != null)
		{
			collider.enabled = false;
		}
		float timeAnim = 0.6f;
		float timeAnimAcum = 0f;
		Vector3 originalPos = base.gameObject.transform.localPosition;
		// x is zeroed at once so the hop is vertical.
		base.gameObject.transform.localPosition = new Vector3(0f, originalPos.y, originalPos.z);
		originalPos.x = 0f;
		// Landing y goes from -0.63 at 16:9 to -0.95 at 16:10 and is clamped beyond them; an
		// aspect of about 1.689 lands halfway, at -0.79.
		Vector3 destPos = new Vector3(0f, global::UnityEngine.Mathf.Lerp(-0.63f, -0.95f, global::UnityEngine.Mathf.InverseLerp(1.7777778f, 1.6f, Camera.main.aspect)), -15f);
		while (timeAnimAcum < timeAnim)
		{
			Vector3 newPos = Vector3.Lerp(originalPos, destPos, timeAnimAcum / timeAnim);
			newPos.y += runCurve.Evaluate(timeAnimAcum / timeAnim) * 2f;
			base.gameObject.transform.localPosition = newPos;
			timeAnimAcum += Time.deltaTime;
			yield return null;
		}
		base.gameObject.transform.localPosition = destPos;
		// A win during the jump only settles it in IdleFloor; otherwise the random idle loop
		// starts.
		if (_gameWon)
		{
			animator.Play("IdleFloor");
		}
		else
		{
			_randomIdle_c = StartCoroutine(RandomIdle());
		}
		_jumping = false;
	}

	private IEnumerator RandomIdle()
	{
		while (true)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			// Any non-Idle state is waited out plus 4 s before a random Idle_Jump1 to Idle_Jump6.
			if (!currentAnimatorStateInfo.IsName("Idle"))
			{
				yield return new WaitForSeconds(currentAnimatorStateInfo.length + 4f);
				string stateName = "Idle_Jump" + Random.Range(1, 7);
				animator.CrossFadeInFixedTime(stateName, 0.05f);
			}
			yield return null;
		}
	}

	public override void JumpAndStop()
	{
		base.gameObject.transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
		animator.Play("Jump_In");
		StartCoroutine(JumpAndStopAnimation());
	}

	protected override IEnumerator JumpAndStopAnimation()
	{
		float timeAnim = 0.6f;
		float timeAnimAcum = 0f;
		// Always starts from local (0,0,-10), not the current spot, and unlike the base it leaves
		// the animator running.
		Vector3 originalPos = new Vector3(0f, 0f, -10f);
		Vector3 destPos = new Vector3(1.42f, 1.63f, -10f);
		Vector3 originalScale = base.transform.localScale;
		Vector3 destScale = Vector3.one * 3.5f;
		base.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(352f, 8.8f, 0f));
		while (timeAnimAcum <= timeAnim)
		{
			Vector3 newPos = Vector3.Lerp(originalPos, destPos, timeAnimAcum / timeAnim);
			newPos.y += runCurve.Evaluate(timeAnimAcum / timeAnim) * 2f;
			base.gameObject.transform.localPosition = newPos;
			base.gameObject.transform.localScale = Vector3.Lerp(originalScale, destScale, timeAnimAcum / timeAnim);
			timeAnimAcum += Time.deltaTime;
			yield return null;
		}
		base.gameObject.transform.localPosition = destPos;
		base.gameObject.transform.localScale = destScale;
	}

	public override void GameWon()
	{
		_gameWon = true;
		// While jumping only the flag is set, and JumpAnimation reads it; otherwise the random
		// idle loop is stopped so it does not fight the win loop.
		if (!_jumping)
		{
			if (_randomIdle_c != null)
			{
				StopCoroutine(_randomIdle_c);
			}
			StartCoroutine(IdleWon());
		}
	}

	private IEnumerator IdleWon()
	{
		animator.Play("Idle_Jump" + Random.Range(1, 7) + "_win");
		yield return null;
		while (true)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (!currentAnimatorStateInfo.IsName("IdleFloor"))
			{
				yield return null;
				continue;
			}
			yield return new WaitForSeconds(Random.Range(1f, 2f));
			animator.CrossFade("Idle_Jump" + Random.Range(1, 7) + "_win", 0.05f);
			yield return new WaitForSeconds(0.5f);
		}
	}
}
