/*
 * A hole rim that plays a bounce sound pitched by impact speed and flashes two shine sprites
 * through a shader "_Amount" property. One MaterialPropertyBlock is shared by both renderers, and
 * Start resets the property to zero on each.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HoleLimitObject : UnbreakableObject
{
	protected override void Start()
	{
		base.Start();
		this.normalRenderer = this.shine.GetComponent<SpriteRenderer>();
		this.inverseRenderer = this.inverseShine.GetComponent<SpriteRenderer>();
		this.block = new MaterialPropertyBlock();
		this.normalRenderer.GetPropertyBlock(this.block);
		this.block.SetFloat("_Amount", 0f);
		this.normalRenderer.SetPropertyBlock(this.block);
		this.inverseRenderer.GetPropertyBlock(this.block);
		this.block.SetFloat("_Amount", 0f);
		this.inverseRenderer.SetPropertyBlock(this.block);
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		// hitPower is always passed on as 0.
		base.Hit(ball, contactPoint, incomingVelocity, 0);
		float pitch = 1f;
		// Speed bands: above 16 gives 1.5, above 12 gives 1.25, above 8 gives 1.05, above 4 gives
		// 0.9, else 0.8; a speed of 10 yields 1.05.
		if (incomingVelocity.magnitude > 16f)
		{
			pitch = 1.5f;
		}
		else if (incomingVelocity.magnitude > 12f)
		{
			pitch = 1.25f;
		}
		else if (incomingVelocity.magnitude > 8f)
		{
			pitch = 1.05f;
		}
		else if (incomingVelocity.magnitude > 4f)
		{
			pitch = 0.9f;
		}
		else
		{
			pitch = 0.8f;
		}
		SoundManager.Instance.PlayHoleBounceSound(pitch, MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
		// The animating flag stops a second shine from starting during the rise and hold.
		if (this.shine != null && !this.animating)
		{
			base.StartCoroutine(this.AnimateShine());
		}
	}

	private IEnumerator AnimateShine()
	{
		this.animating = true;
		float animTime = 0.1f;
		float time = 0f;
		while (time < animTime)
		{
			time += Time.deltaTime;
			// The shared block is refilled from each renderer before its value is set, so each
			// renderer gets its own amount.
			this.block.Clear();
			this.normalRenderer.GetPropertyBlock(this.block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0f, 0.23f, time / animTime));
			this.normalRenderer.SetPropertyBlock(this.block);
			this.inverseRenderer.GetPropertyBlock(this.block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0f, 0.1f, time / animTime));
			this.inverseRenderer.SetPropertyBlock(this.block);
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		// Cleared before the fade so a new hit can start another shine; the fade loop then stops
		// and leaves the values to the new coroutine.
		this.animating = false;
		animTime = 0.4f;
		time = 0f;
		while (time < animTime && !this.animating)
		{
			time += Time.deltaTime;
			this.block.Clear();
			this.normalRenderer.GetPropertyBlock(this.block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0.23f, 0f, time / animTime));
			this.normalRenderer.SetPropertyBlock(this.block);
			this.inverseRenderer.GetPropertyBlock(this.block);
			this.block.SetFloat("_Amount", Mathf.Lerp(0.1f, 0f, time / animTime));
			this.inverseRenderer.SetPropertyBlock(this.block);
			yield return null;
		}
		yield break;
	}

	public GameObject shine;

	public GameObject inverseShine;

	private bool animating;

	private SpriteRenderer normalRenderer;

	private SpriteRenderer inverseRenderer;

	private MaterialPropertyBlock block;
}
