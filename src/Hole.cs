/*
 * Plays a glow on a hole: Illuminate turns on the effect object and eases its particle playback
 * speed down to normal.
 */
using System.Collections;
using UnityEngine;

public class Hole : MonoBehaviour
{
	public void PlayEffect()
	{
	}

	public void Illuminate()
	{
		if (base.gameObject.activeSelf)
		{
			this.illuminatedEffect.SetActive(true);
			base.StartCoroutine(this.IlluminateCoroutine());
		}
	}

	private IEnumerator IlluminateCoroutine()
	{
		ParticleSystem particles = this.illuminatedEffect.GetComponent<ParticleSystem>();
		float time = 0f;
		while (time < this.illuminationTime)
		{
			// With the defaults, speed runs from 2 to 1 over 0.6 s, so it is 1.5 at 0.3 s.
			particles.playbackSpeed = Mathf.Lerp(this.illuminationStartSpeed, 1f, time / this.illuminationTime);
			yield return null;
			time += Time.deltaTime;
		}
		particles.playbackSpeed = 1f;
		yield break;
	}

	public GameObject particleEffect;

	public GameObject illuminatedEffect;

	public string id = "id";

	public float illuminationTime = 0.6f;

	public float illuminationStartSpeed = 2f;
}
