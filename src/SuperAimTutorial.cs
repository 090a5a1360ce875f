/*
 * Runs the super aim tutorial visuals. The aim icon tracks a target icon in local space and is
 * repositioned while that icon moves. Later steps hide the aim icon and reveal the point icon. An
 * indicator made of ball and arrow icons, highlight particles and a line fades in or out through
 * ChangeIconsColor, which each of the three indicator methods starts as its own coroutine.
 */
using UnityEngine;
using System.Collections;
using ElmeNex.Core;

public class SuperAimTutorial : MonoBehaviour {
	public Transform aimIcon;
	public Transform pointIcon;
	public GameObject blackTex;

	public SpriteRenderer ballIcon;
	public SpriteRenderer arrowIcon;
	public ParticleSystem indicatorBallHighlightParticles;
	public ParticleSystem arrowParticles;
	public LineRenderer line;

	Transform iconSavedPosition;
	Vector3 tempVector;

	public void SetTutorialInitialStep(Transform iconPosition)
	{
		this.iconSavedPosition = iconPosition;

		this.tempVector = this.transform.InverseTransformPoint(iconPosition.position);
		this.tempVector.z -= .1f;
		this.aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, this.aimIcon.localPosition.z);
		this.tempVector.z += .1f;
		this.pointIcon.gameObject.SetActive(false);
		Invoke("Reposition", .25f);
	}

	void Reposition()
	{
		// Reschedules itself every half second only while the target's local position differs from
		// the last one recorded, so it stops once the icon settles.
		if(this.tempVector != this.transform.InverseTransformPoint(this.iconSavedPosition.position))
		{
			this.tempVector = this.transform.InverseTransformPoint(this.iconSavedPosition.position);
			this.tempVector.z -= .1f;
			this.aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, this.aimIcon.localPosition.z);
			this.tempVector.z += .1f;
			Invoke("Reposition", .5f);
		}
	}

	public void SetTutorialIntermediateStep()
	{
		this.aimIcon.gameObject.SetActive(false);
	}

	public void SetTutorialFinalStep()
	{
		this.aimIcon.gameObject.SetActive(false);
		this.blackTex.SetActive(false);
		this.pointIcon.gameObject.SetActive(true);
		
		if(SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);

		// Sets the physics step to 0.02 seconds, which is 50 fixed updates per second.
		Time.fixedDeltaTime = 0.02f;
	}

	public void EnableIndicator()
	{
		StartCoroutine(ChangeIconsColor(1f));
	}

	public void DisableIndicator()
	{
		StartCoroutine(ChangeIconsColor(0f));
	}

	public void DisableIndicatorInstant()
	{
		// With a time of zero the loop is skipped, and the final colors are applied inside
		// StartCoroutine itself, before this method returns.
		StartCoroutine(ChangeIconsColor(0f, 0f));
	}
	
	IEnumerator ChangeIconsColor(float target, float time = 0.35f)
	{
		float accum = 0f;
		float progress = 0f;
		Color color = Color.white;
		Color particlesColor = this.indicatorBallHighlightParticles.startColor;
		Color lineStart = Color.white;
		lineStart.a = 90;
		Color lineEnd = Color.white;
		lineEnd.a = 10;

		float lineStartAlpha = 90f / 255f;
		float lineEndAlpha = 10f / 255f;

		float originalAlpha = 0f;

		// A zero target means fade out, so the icons start from full alpha and the arrow particles
		// stop; otherwise the icons start from zero and the particles play.
		if(target == 0f) 
		{
			originalAlpha = 1f;
			this.arrowParticles.Stop(true);
		}
		else
		{
			this.arrowParticles.Play(true);
		}

		while(accum < time)
		{
			accum += Time.deltaTime;
			progress = accum / time;

			// Over the default 0.35 seconds, a fade-in at 0.175 seconds gives progress 0.5 and an
			// icon alpha of 0.5.
			color.a = Mathf.Lerp(originalAlpha, target, progress);
			particlesColor.a = color.a;

			if(target == 0f)
			{
				lineStart.a = Mathf.Lerp(lineStartAlpha, target, progress);
				lineEnd.a = Mathf.Lerp(lineEndAlpha, target, progress);
			}
			else
			{
				// The line fades in toward 90/255 at its start and 10/255 at its end, about 0.35
				// and 0.04.
				lineStart.a = Mathf.Lerp(0f, lineStartAlpha, progress);
				lineEnd.a = Mathf.Lerp(0f, lineEndAlpha, progress);
			}

			ballIcon.color = color;
			arrowIcon.color = color ;
			this.indicatorBallHighlightParticles.startColor = particlesColor;
			this.line.SetColors(lineStart, lineEnd);

			yield return null;
		}

		// These final values also cover a time of zero, when the loop never runs.
		color.a = target;
		particlesColor.a = color.a;

		if(target == 0f)
		{
			lineStart.a = 0f;
			lineEnd.a = 0f;
		}
		else
		{
			lineStart.a = lineStartAlpha;
			lineEnd.a = lineEndAlpha;
		}

		ballIcon.color = color;
		arrowIcon.color = color;
		this.indicatorBallHighlightParticles.startColor = particlesColor;
		this.line.SetColors(lineStart, lineEnd);
	}
}
