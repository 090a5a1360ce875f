/*
 * Moves or zooms the camera it sits on for a presentation, then animates it back. MoveCamera waits
 * a frame. For Zoom.None it shifts local Y down on screens that are not near 4:3 and keeps the old
 * Y. Any other zoom runs ZoomIn, which eases position and orthographic size toward that
 * presentation's targets along animationCurve. RestoreCamera stops running coroutines and animates
 * back. The cameraMoved and cameraZoomedIn flags pick the restore path and are cleared at the end.
 * animationDuration is shared: ZoomIn overwrites it and paint mode halves it.
 */
using UnityEngine;
using System;
using System.Collections;

public class PresentationCameraUtil : MonoBehaviour
{
	public AnimationCurve animationCurve;

	[Range(0.1f, 4f)]
	public float animationDuration = 1.6f;
	[Range(0.1f, 4f)]
	public float olafDuration = 1.6f;
	[Range(0.1f, 4f)]
	public float elsaDuration = 1.6f;
	[Range(0.1f, 4f)]
	public float svenDuration = 1.6f;

	public float posYFix = 1.136986f;

	public Vector3 olafZoomInPos;
	public float olafZoomInSize;

	public Vector3 elsaZoomInPos;
	public float elsaZoomInSize;

	public Vector3 svenZoomInPos;
	public float svenZoomInSize;

	private Transform myTransform;
	private Camera myCamera;
	private float posYBackup;
	private bool cameraMoved = false;
	private bool cameraZoomedIn = false;

	private Vector3 posPreZoom;
	private float sizePreZoom;

	void Reset ()
	{
		posYFix = 1.136986f;
		animationDuration = 1.6f;
	}

	private void Awake () 
	{
		myTransform = transform;
		myCamera = GetComponent<Camera> ();
	}

	public void MoveCamera (Zoom zoom)
	{
		StartCoroutine (MoveCameraCo (zoom));
	}

	IEnumerator MoveCameraCo (Zoom zoom)
	{
		// wait a frame to be able to move or not the camera
		yield return null;

		if (zoom == Zoom.Sven)
		{
			yield return new WaitForSeconds (1f);
		}

		if (zoom == Zoom.None)
		{
			// Uses Camera.main's aspect, not this camera's. An aspect within 0.1 of 4:3 (about
			// 1.233 to 1.433) leaves the camera where it is.
			if (Mathf.Abs (Camera.main.aspect - (4f/3)) > 0.1f)
			{
				posYBackup = myTransform.localPosition.y;
				Vector3 tmpLocalPosition = myTransform.localPosition;
				// Example: at aspect 16/9 the shift is 1.778 * 1.137 * 0.5625 ≈ 1.137, which is
				// posYFix itself; at aspect 2 it is ≈ 1.279.
				tmpLocalPosition.y -= Camera.main.aspect * posYFix * (1 / (16f / 9));
				myTransform.localPosition = tmpLocalPosition;

				cameraMoved = true;
			}
		}
		else
		{
			StartCoroutine (ZoomIn (zoom));
		}
	}

	IEnumerator ZoomIn (Zoom presentation)
	{
		// These pre-zoom values are kept in fields because RestoreCameraCo returns the camera to
		// them.
		posPreZoom = myTransform.localPosition;
		sizePreZoom = myCamera.orthographicSize;
		Vector3 targetPos = Vector3.zero;
		float targetSize = 0;

		if (presentation == Zoom.OlafSummer)
		{
			animationDuration = elsaDuration;
			targetPos = olafZoomInPos;
			targetSize = olafZoomInSize;
		}
		else if(presentation == Zoom.Snowgies)
		{
			animationDuration = elsaDuration;
			targetPos = elsaZoomInPos;
			targetSize = elsaZoomInSize;
		}
		else if(presentation == Zoom.Sven)
		{
			animationDuration = svenDuration;
			targetPos = svenZoomInPos;
			targetSize = svenZoomInSize;

			// On 4:3 or narrower screens, Sven's target is moved 2.3 units to the right.
			if(myCamera.aspect <= 1.33333f)
			{
				targetPos += Vector3.right * 2.3f;
			}
		}

		
		float accum = 0;
		// Turns elapsed time into the curve's 0–1 input; a 1.6 s duration gives 0.625 per second.
		float durationPercent = 1f / animationDuration;
		Vector3 tmpLocalPosition = myTransform.localPosition;
		float tmpSize = 0;

		// Set before the animation starts, so a RestoreCamera call in the middle of the zoom still
		// restores it.
		cameraZoomedIn = true;

		while (accum < animationDuration)
		{
			accum += Time.deltaTime;

			tmpLocalPosition = Vector3.Lerp (posPreZoom, targetPos, animationCurve.Evaluate (accum * durationPercent));
			tmpSize = Mathf.Lerp (sizePreZoom, targetSize, animationCurve.Evaluate (accum * durationPercent));

			myTransform.localPosition = tmpLocalPosition;
			myCamera.orthographicSize = tmpSize;

			yield return null;
		}
			
		// The last frame can overshoot past input 1, so the exact target is applied after the
		// loop.
		myTransform.localPosition = targetPos;
		myCamera.orthographicSize = targetSize;
	}

	public void RestoreCamera ()
	{
		if (cameraMoved || cameraZoomedIn)
		{
			// Stops any MoveCameraCo or ZoomIn still running, so it cannot fight the restore.
			StopAllCoroutines ();

			StartCoroutine (RestoreCameraCo ());
		}
	}

	IEnumerator RestoreCameraCo ()
	{
		// GameModePaint doesn't has time to start the input returning the camera
		if (GameController.instance.gameMode is GameModePaint)
		{
			// The halved value stays in the field until a later ZoomIn overwrites it.
			animationDuration /= 2f;
		}

		float accum = 0;
		float durationPercent = 1f / animationDuration;
		Vector3 tmpLocalPosition = myTransform.localPosition;
		float origPosY = tmpLocalPosition.y;
		float tmpPosY = 0;
		float tmpSize = 0;
		// Captures wherever the camera is when the restore begins, which may be partway through a
		// zoom.
		var origPos = myTransform.localPosition;
		var origSize = myCamera.orthographicSize;

		while (accum < animationDuration)
		{
			accum += Time.deltaTime;

			if (cameraMoved)
			{
				tmpPosY = Mathf.Lerp (origPosY, posYBackup, animationCurve.Evaluate (accum * durationPercent));

				tmpLocalPosition.y = tmpPosY;
				myTransform.localPosition = tmpLocalPosition;
			}
			else
			{
				// The input runs from 1 down to 0, so the zoom curve plays backwards. It ends at
				// posPreZoom when the curve maps 0 to 0.
				tmpLocalPosition = Vector3.Lerp (posPreZoom, origPos, animationCurve.Evaluate (1f - (accum * durationPercent)));
				tmpSize = Mathf.Lerp (sizePreZoom, origSize, animationCurve.Evaluate (1f - (accum * durationPercent)));

				myTransform.localPosition = tmpLocalPosition;
				myCamera.orthographicSize = tmpSize;
			}

			yield return null;
		}

		if (cameraMoved)
		{
			tmpLocalPosition.y = posYBackup;
			myTransform.localPosition = tmpLocalPosition;
		}
		else
		{
			myTransform.localPosition = posPreZoom;
			myCamera.orthographicSize = sizePreZoom;
		}

		// Clearing both flags makes another RestoreCamera call do nothing until the next move or
		// zoom.
		cameraMoved = false;
		cameraZoomedIn = false;
	}
}
