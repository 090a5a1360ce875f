/*
 * Plays a close-up zoom on a character by scaling this object and moving a dedicated camera.
 * ZoomIn activates the object and scales it to zoomInScale while the camera travels from the
 * zoom-out position to an aspect-adjusted close-up position. ZoomOut scales back to zoomOutScale
 * and then deactivates the object and camera. Both stop running coroutines first, so a new zoom
 * cancels one in progress. Both share the Zoom coroutine, which uses unscaled time, so it also
 * runs while the time scale is zero.
 */
using System.Collections;
using UnityEngine;

public class ZoomInPopover : MonoBehaviour
{
	public Camera closeUpCamera;

	public ZoomInConfig[] configs;

	private float maxAspect = 16f / 9f;

	private float minAspect = 4f / 3f;

	public float zoomInScale = 1f;

	public float zoomOutScale = 3.8f;

	private void Start()
	{
		base.transform.localScale = this.zoomOutScale * Vector3.one;
		base.gameObject.SetActive(false);
		this.closeUpCamera.enabled = false;
	}

	public void ZoomIn(Character character, float time, float delay = 0f)
	{
		base.gameObject.SetActive(true);
		StopAllCoroutines();
		ZoomInConfig config = GetConfig(character);
		closeUpCamera.transform.localEulerAngles = config.rotation;
		// InverseLerp clamps to 0..1. An aspect of 16:9 or wider gives 0 (zoomInCameraPosition),
		// 4:3 or narrower gives 1, and 1.5 gives about 0.625.
		Vector3 targetPosition = Vector3.Lerp(config.zoomInCameraPosition, config.zoomInMinAspectCameraPosition, Mathf.InverseLerp(maxAspect, minAspect, closeUpCamera.aspect));
		StartCoroutine(Zoom(zoomInScale, config.zoomOutCameraPosition, targetPosition, time, false, delay));
	}

	public void ZoomOut(Character character, float time, float delay = 0f)
	{
		StopAllCoroutines();
		ZoomInConfig config = GetConfig(character);
		closeUpCamera.transform.localEulerAngles = config.rotation;
		// Starting from the camera's current position keeps a zoom-out that interrupts a zoom-in
		// continuous.
		StartCoroutine(Zoom(zoomOutScale, closeUpCamera.transform.position, config.zoomOutCameraPosition, time, true, delay));
	}

	private IEnumerator Zoom(float targetScale, Vector3 initialPosition, Vector3 targetPosition, float changeTime, bool deactivate = false, float delay = 0f)
	{
		float elapsedTime = 0f;
		while (elapsedTime < delay)
		{
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}
		elapsedTime = 0f;
		if (!deactivate)
		{
			closeUpCamera.enabled = true;
			if (SoundManager.Instance.GameSounds != null)
			{
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.zoomIn, 1f);
			}
		}
		else if (SoundManager.Instance.GameSounds != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.zoomOut, 1f);
		}
		closeUpCamera.transform.position = initialPosition;
		// Abs is used because the x scale may already be negated for mirroring.
		float originScale = Mathf.Abs(base.transform.localScale.x);
		while (elapsedTime < changeTime)
		{
			float scale = Mathf.Lerp(originScale, targetScale, elapsedTime / changeTime);
			// A positive target x mirrors the object horizontally.
			base.transform.localScale = new Vector3((targetPosition.x > 0f) ? (-scale) : scale, scale, scale);
			Vector3 newPos = Vector3.Lerp(initialPosition, targetPosition, elapsedTime / changeTime);
			closeUpCamera.transform.position = newPos;
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}
		// Snaps to the exact end values, since the loop exits before the ratio reaches 1.
		base.transform.localScale = new Vector3((targetPosition.x > 0f) ? (-targetScale) : targetScale, targetScale, targetScale);
		closeUpCamera.transform.position = targetPosition;
		if (deactivate)
		{
			base.gameObject.SetActive(false);
			this.closeUpCamera.enabled = false;
		}
	}

	private ZoomInConfig GetConfig(Character character)
	{
		// Returns the first config whose character matches, or null if none does.
		ZoomInConfig result = null;
		foreach (ZoomInConfig zoomInConfig in configs)
		{
			if (zoomInConfig.character == character)
			{
				result = zoomInConfig;
				break;
			}
		}
		return result;
	}
}
