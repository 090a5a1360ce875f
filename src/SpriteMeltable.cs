/*
 * Melts an object by fading a pooled melt sprite in over it, with water drop particles, then runs
 * Melted after a short delay. A melt starts only once until StopMelt or a restore clears
 * isBurning; StopMelt cancels it and tears the sprite down. The finish step is held in
 * onDisableCallback and cleared after it runs. It runs at the end of the coroutine, or when the
 * object is disabled. Below MEDIUM quality no sprite or particles are made and the coroutine only
 * waits.
 */
using System.Collections;
using UnityEngine;

public class SpriteMeltable : Meltable
{
	public float semimeltedAlpha = 0.4f;

	public GameObject waterDropParticles;

	public Sprite meltSprite;

	public float delayToDisappear = 0.2f;

	private GameObject _currentWaterDropParticles;

	private System.Action onDisableCallback;

	/// <summary>
	/// Lets StopMelt remove the current melt sprite without running the melt callback.
	/// </summary>
	private System.Action _meltCleanup;

	private Coroutine _meltCoroutine;

	/// <summary>
	/// heat is not used; the fade target is maxMeltPower.
	/// </summary>
	public override void Melt(int heat, bool meltedByBall = true)
	{
		if (!isBurning)
		{
			isBurning = true;
			_meltedByBall = meltedByBall;
			EnableWaterDropParticles();
			_meltCoroutine = StartCoroutine(MeltCoroutine(maxMeltPower, delayToDisappear, Melted));
		}
	}

	/// <summary>
	/// Drops the pending callback so Melted never runs, then starts a pass with target 0 and no
	/// delay whose callback removes the particles and clears isBurning. An inactive object cannot
	/// run coroutines, so that work is done directly.
	/// </summary>
	public override void StopMelt()
	{
		if (base.gameObject.activeInHierarchy)
		{
			if (_meltCoroutine != null)
			{
				StopCoroutine(_meltCoroutine);
			}
			if (_meltCleanup != null)
			{
				_meltCleanup();
				_meltCleanup = null;
			}
			onDisableCallback = null;
			_meltCoroutine = StartCoroutine(MeltCoroutine(0f, 0f, delegate
			{
				Object.Destroy(_currentWaterDropParticles);
				isBurning = false;
			}));
		}
		else if (_currentWaterDropParticles != null)
		{
			Object.Destroy(_currentWaterDropParticles);
			isBurning = false;
		}
	}

	private IEnumerator MeltCoroutine(float target, float delayToDissapear, System.Action callback)
	{
		// Without a melt sprite nothing fades, so the callback runs at once.
		if (meltSprite == null)
		{
			if (callback != null)
			{
				callback();
			}
			yield break;
		}
		yield return null;
		if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
		{
			GameObject meltSpriteObject = GameController.instance.GetPooledObject(GameController.instance.meltingPrefab);
			meltSpriteObject.transform.position = base.transform.position;
			meltSpriteObject.transform.rotation = base.transform.rotation;
			// Scale is set to lossyScale before parenting, and assigning parent keeps world
			// values, so the sprite matches the object's world size.
			meltSpriteObject.transform.localScale = base.transform.lossyScale;
			meltSpriteObject.transform.parent = base.transform;
			if (!meltSpriteObject.GetComponent<Renderer>())
			{
				meltSpriteObject.AddComponent<SpriteRenderer>();
			}
			meltSpriteObject.GetComponent<SpriteRenderer>().sprite = meltSprite;
			// Pieces named circle_ that have a mesh get the sprite bent along their curve piece.
			if (base.gameObject.name.StartsWith("circle_") && _collisionableObject.renderer.GetComponent<MeshFilter>() != null)
			{
				SplineUtils.Bend(meltSpriteObject, _collisionableObject.Curve.piecePoints[_collisionableObject.Index.Value], _collisionableObject.renderer.GetComponent<MeshFilter>().mesh, _collisionableObject.renderer.GetComponent<SpriteMeshRenderer>().sprite);
			}
			Renderer meltRenderer = meltSpriteObject.GetComponent<Renderer>();
			// One above the object's sorting order so the melt draws on top.
			meltRenderer.sortingOrder = _collisionableObject.renderer.sortingOrder + 1;
			SpriteMeshRenderer spriteMeshRenderer = meltSpriteObject.GetComponent<SpriteMeshRenderer>();
			System.Action cleanup = delegate
			{
				if (meltRenderer is MeshRenderer)
				{
					Object.Destroy(spriteMeshRenderer);
					Object.Destroy(meltSpriteObject.GetComponent<MeshFilter>());
				}
				Object.Destroy(meltRenderer);
				meltSpriteObject.SetActive(false);
			};
			_meltCleanup = cleanup;
			// Wraps the cleanup and the callback, and clears _meltCleanup so StopMelt cannot clean
			// up a second time.
			onDisableCallback = delegate
			{
				_meltCleanup = null;
				cleanup();
				if (callback != null)
				{
					callback();
				}
			};
			float elapsedTime = 0f;
			float origin = 0f;
			while (elapsedTime < meltTime)
			{
				// Alpha eases from 0 to target; with target 0.8 it is 0.4 at half of meltTime.
				float value = Mathf.SmoothStep(origin, target, elapsedTime / meltTime);
				if (meltRenderer != null && meltRenderer is SpriteRenderer)
				{
					(meltRenderer as SpriteRenderer).color = new Color(1f, 1f, 1f, value);
				}
				else if (meltRenderer is MeshRenderer)
				{
					spriteMeshRenderer.tint = new UnityEngine.Color(1f, 1f, 1f, value);
				}
				yield return null;
				elapsedTime += Time.deltaTime;
			}
		}
		else
		{
			// The callback is still held as pending, so disabling the object mid-wait runs it.
			onDisableCallback = callback;
			yield return new WaitForSeconds(meltTime);
		}
		yield return new WaitForSeconds(delayToDisappear);
		if (onDisableCallback != null)
		{
			onDisableCallback();
			onDisableCallback = null;
		}
	}

	private void OnDisable()
	{
		// Stopping coroutines and then running the pending callback finishes a melt cut short by
		// disabling.
		StopAllCoroutines();
		if (onDisableCallback != null)
		{
			onDisableCallback();
			onDisableCallback = null;
		}
	}

	private void EnableWaterDropParticles()
	{
		if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
		{
			// Replaces any earlier instance so only one set of particles exists, parented so it
			// moves with the object.
			if (_currentWaterDropParticles != null)
			{
				Object.Destroy(_currentWaterDropParticles);
			}
			if (waterDropParticles != null)
			{
				_currentWaterDropParticles = Object.Instantiate(waterDropParticles);
				_currentWaterDropParticles.transform.parent = base.transform;
				_currentWaterDropParticles.transform.position = base.transform.position;
			}
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		// Clearing isBurning and the particles lets a restored object melt again.
		isBurning = false;
		if (_currentWaterDropParticles != null)
		{
			Object.Destroy(_currentWaterDropParticles);
		}
		base.RestoreFromMemento(memento);
	}
}
