/*
 * Reacts to a ball hit by forwarding the hit to an optional snow-wave effect, facing away from the
 * ball and replaying a shader animation. The animation drives the texture offset, wave alpha and
 * fill alpha from three curves over animationDuration seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ForceField : NoScoreUnbreakableObject 
{
	public Renderer forceFieldRenderer;

	public AnimationCurve waveOffsetCurve;
	public AnimationCurve waveAlphaCurve;
	public AnimationCurve illuminationCurve;
	public float animationDuration = 0;

	public SnowflakeWaveEffect snowWave;

	private Material _material;
	private Transform myTransform;

	public override void Hit (Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if(myTransform == null )
		{
			myTransform = transform;
		}

		if (snowWave != null) {
			snowWave.GetHit(ball);
		}

		// The hit is passed on with power 0, whatever power was given.
		base.Hit (ball, contactPoint, incomingVelocity, 0);
		if (ball != null)
		{
			Vector3 ballPos = ball.transform.position;
			Vector3 myPos = myTransform.position;
			myPos.z = ballPos.z;
			// With the z values matched, the look direction runs in the XY plane from the ball
			// toward the field, and -Z is used as up.
			myTransform.rotation = Quaternion.LookRotation(myPos - ballPos, -Vector3.forward);
		}

		// A new hit restarts the animation from zero instead of running two at once.
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	private IEnumerator Animate()
	{
		float time = 0;
		while (time <= animationDuration)
		{
			yield return null;
			
			time += Time.deltaTime;
			// With animationDuration 0 the ratio becomes infinite and clamps to 1, so the loop
			// applies the end pose once and exits.
			float normalizedTime = Mathf.Clamp01(time/ animationDuration);

			if (_material == null)
			{
				// Renderer.material gives this renderer its own material instance, so other users
				// of the shared material are not changed.
				_material = forceFieldRenderer.material;
			}
			
			_material.SetTextureOffset("_MainTex", new Vector2(0, waveOffsetCurve.Evaluate(normalizedTime)));
			_material.SetFloat("_WaveAlpha", waveAlphaCurve.Evaluate(normalizedTime));
			_material.SetFloat("_FillAlpha", illuminationCurve.Evaluate(normalizedTime));
		}
	}
}
