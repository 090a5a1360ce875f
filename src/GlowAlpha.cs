/*
 * Loops forever fading a set of images along an animation curve: each cycle samples the curve over
 * duration seconds and sets every image to white with that alpha each frame, then snaps alpha to 1
 * and restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GlowAlpha : MonoBehaviour
{
	public AnimationCurve curve;
	[Range(0.1f, 10f)]
	public float duration;
	public Image[] images;

	void Start()
	{
		if(images.Length > 0)
			StartCoroutine(Glow());
	}

	IEnumerator Glow()
	{
		float accum = 0;
		float alpha = 0;
		Color color = Color.white;

		while(true)
		{
			while(accum < duration)
			{
				accum += Time.deltaTime;
				// With duration 2 and accum 0.5 the curve is sampled at 0.25.
				alpha = curve.Evaluate(accum/duration);

				color.a = alpha;

				for(int i = 0; i < images.Length; i++)
				{
					images[i].color = color;
				}

				yield return null;
			}

			alpha = 1;
			color.a = alpha;

			for(int i = 0; i < images.Length; i++)
			{
				images[i].color = color;
			}

			accum = 0;
		}
	}
}
