/*
 * A breakable icicle that also shatters when its parent object is broadcast as destroyed.
 */
using UnityEngine;

public class Icicle : MortalObject
{
	protected override void Start()
	{
		base.Start();
		Messenger.AddListener<MortalObject>("ObjectDestroyed", new Callback<MortalObject>(this.OnObjectDestroyed));
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener<MortalObject>("ObjectDestroyed", new Callback<MortalObject>(this.OnObjectDestroyed));
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if (this._hits >= this.hitsResistance)
		{
			return;
		}
		if (hitPower <= 0)
		{
			// A hit power of zero or less counts as one hit; larger powers add in full, so
			// resistance 2 hit with power 3 gives 3 and breaks.
			this._hits++;
		}
		else
		{
			this._hits += hitPower;
		}
		Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);
		if (!this.illuminatedByBomb && ball != null)
		{
			this.CollisionEffect(ball, contactPoint);
			// Sound plays only when a ball is given and illuminatedByBomb is false.
			this.PlayBreakSound();
		}
		if (this._hits < this.hitsResistance)
		{
			this.GetHit();
		}
		else if (this._hits >= this.hitsResistance)
		{
			if (this.cover != null)
			{
				// Breaking also hits the attached cover, if any.
				this.cover.GetHit(ball, contactPoint);
			}
			this._hitSent = true;
			this.Illuminate();
			this.Die(-1f);
		}
	}

	private void OnObjectDestroyed(MortalObject parentObject)
	{
		if (this.parent == parentObject)
		{
			// Adds one hit, then breaks whatever the resistance.
			this._hits++;
			this.PlayBreakSound();
			this.Die(-1f);
		}
	}

	private void PlayBreakSound()
	{
		if (SoundManager.Instance.GameSounds != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.icicleBreak, 1f, 0f);
		}
	}

	public MortalObject parent;
}
