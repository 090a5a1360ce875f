/*
 * A snow cover removed by its first hit while active: it spawns particles at the contact point,
 * plays a random snow sound, hides itself and broadcasts its removal and score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SnowCover : Cover
{
	public override void GetHit(Ball ball, Vector2 contactPoint)
	{
		// isActive turns further hits into no-ops until a restore.
		if (isActive)
		{
			if (ball != null)
			{
				if (ball.bouncingParticle != null)
				{
					// Reuses a pooled particle when the pool has one, else instantiates a new one.
					GameObject bounceParticle = GameController.instance.GetPooledObject(ball.bouncingParticle);
					if (bounceParticle == null)
					{
						bounceParticle = UnityEngine.Object.Instantiate<GameObject>(ball.bouncingParticle);
					}
					bounceParticle.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));
					bounceParticle.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0f);
				}
				if (this.deathParticles != null)
				{
					GameObject deathParticle = UnityEngine.Object.Instantiate<GameObject>(this.deathParticles);
					deathParticle.transform.localEulerAngles = new Vector3(0f, 0f, base.transform.rotation.eulerAngles.z);
					deathParticle.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0f);
				}
			}
			if (SoundManager.Instance.GameSounds != null)
			{
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowCovers[UnityEngine.Random.Range(0, SoundManager.Instance.GameSounds.snowCovers.Count)], 1f, 0f);
			}
			base.gameObject.SetActive(false);
			this.isActive = false;
			// The event carries the parent's object, so the cover needs a parent transform.
			Messenger.Broadcast<GameObject, Ball>("SnowCoverDestroyed", base.transform.parent.gameObject, ball);
			Messenger.Broadcast<MonoBehaviour, Ball>("Scored", this, ball);
		}
	}

	public override int GetScore(int rebounds)
	{
		Dictionary<string, float> dictionaryFromCategory = ScoreManager.GetDictionaryFromCategory(this.Category);
		int result = 0;
		float coverPoints;
		if (dictionaryFromCategory.TryGetValue("coverPoints", out coverPoints))
		{
			// The category's "coverPoints" value truncated to int, or 0 when absent.
			result = (int)coverPoints;
		}
		return result;
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// An inactive cover saves nothing; restoring only reactivates it, as the memento holds no
		// data.
		if (base.gameObject.activeSelf)
		{
			caretaker.AddMemento(this, new Memento());
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		base.gameObject.SetActive(true);
		this.isActive = true;
	}
}
