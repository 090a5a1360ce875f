/*
 * Drops a physics object that scores when it falls through a hole-tagged trigger or is destroyed
 * by a box-tagged trigger, and announces both through Messenger events. Restoring from a memento
 * freezes it as kinematic, and the "UndoFinished" event releases it, so Start and OnDestroy must
 * register and remove that listener in pairs.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DroppableObject : PhysicsObject
{
	private void OnUndoFinished()
	{
		this._rigidbody2D.isKinematic = false;
	}

	public override void RestoreFromMemento(Memento memento)
	{
		// Kinematic while the saved state is applied, so physics cannot move it before the undo
		// ends; OnUndoFinished clears the flag.
		this._rigidbody2D.isKinematic = true;
		base.RestoreFromMemento(memento);
	}

	protected override void Start()
	{
		base.Start();
		Messenger.AddListener("UndoFinished", new Callback(this.OnUndoFinished));
		this._startTime = Time.time;
		// The static scale is shared by every droppable object but read only here, so a change
		// reaches only objects that start afterwards.
		this._rigidbody2D.gravityScale = DroppableObject.gravityScale;
	}

	protected override void OnDestroy()
	{
		Messenger.RemoveListener("UndoFinished", new Callback(this.OnUndoFinished));
		base.OnDestroy();
	}

	protected override void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Hole"))
		{
			Messenger.Broadcast<DroppableObject>("DroppableInTheHole", this);
			SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(other.transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f), false);
			if (this.dieParticle != null)
			{
				GameObject particle = UnityEngine.Object.Instantiate(this.dieParticle);
				// Puts the splash at the bottom edge of this object's collider, shifted 10 units
				// down on z.
				particle.transform.position = base.transform.position - new Vector3(0f, base.GetComponent<Collider2D>().bounds.extents.y, 10f);
				UnityEngine.Object.Destroy(particle, 2f);
			}
		}
		else if (other.gameObject.CompareTag("Box"))
		{
			// The fixed vector has a magnitude of about 14.1, above the 9 threshold, so a box hit
			// always picks the first and loudest band.
			this.PlayBounceSound(Vector2.one * 10f);
			if (this.boxParticle != null)
			{
				GameObject particle = UnityEngine.Object.Instantiate(this.boxParticle);
				particle.transform.parent = other.transform;
				particle.transform.localPosition = new Vector3(1.125f, other.transform.InverseTransformPoint(base.transform.position).y, -0.7f);
				UnityEngine.Object.Destroy(particle, 2f);
			}
			this.Die();
		}
	}

	protected override void Die()
	{
		base.Die();
		Messenger.Broadcast<DroppableObject, Ball>("DroppableObjectDrop", this, null);
		// Indexing throws if the category dictionary has no "dropPoints" entry; the float is
		// truncated to int.
		GameController.instance.scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory(this.Category)["dropPoints"], false);
	}

	protected override void PlayBounceSound(Vector2 incomingVelocity)
	{
		if (SoundManager.Instance == null || SoundManager.Instance.GameSounds == null || Time.time - this._startTime < TIME_TO_START_PLAYING_SOUNDS)
		{
			return;
		}
		if (incomingVelocity.magnitude >= 9f)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.hearts[0], 1f, 0f);
		}
		else if (incomingVelocity.magnitude >= 6f)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.hearts[0], 0.85f, 0f);
		}
		else if (incomingVelocity.magnitude >= 2.5f)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.hearts[1], 0.7f, 0f);
		}
		else if (incomingVelocity.magnitude >= 1f)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.hearts[1], 0.3f, 0f);
		}
	}

	public GameObject dieParticle;

	public GameObject boxParticle;

	private const float TIME_TO_START_PLAYING_SOUNDS = 2f;

	private float _startTime = float.MaxValue;

	public static float gravityScale = 1f;
}
