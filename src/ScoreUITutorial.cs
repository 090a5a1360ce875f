/*
 * Places a text at the screen point of a booster object's world position, nudged 5 units left,
 * then after a delay flies it along a curve to a destination transform's position. OnEnable caches
 * components only once but restarts the animation each time the object is enabled.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(RectTransform))]
public class ScoreUITutorial : MonoBehaviour
{
	public Transform boosterRef;
	public Transform destRef;
	public float initialDelay = 1f;
	public float duration = 1f;

	private RectTransform myRectTransform;
	private Camera mainCamera;
	private TMPro.TextMeshProUGUI myTextMeshProUGUI;

	void OnEnable ()
	{
		if (mainCamera == null)
		{
			mainCamera = Camera.main;
		}
		if (myRectTransform == null)
		{
			myRectTransform = GetComponent<RectTransform>();
		}
		if (myTextMeshProUGUI == null)
		{
			myTextMeshProUGUI = GetComponent<TMPro.TextMeshProUGUI>();
		}
		StopAllCoroutines();
		StartCoroutine(MoveAnim());
	}

	IEnumerator MoveAnim()
	{
		// The text stays hidden for one frame and is positioned in the same frame it reappears, so
		// its old position is never drawn.
		myTextMeshProUGUI.enabled = false;
		yield return null;
		myTextMeshProUGUI.enabled = true;
		Vector3 boosterPos = mainCamera.WorldToScreenPoint(boosterRef.position);
		boosterPos -= new Vector3(5, 0, 0);
		myRectTransform.position = boosterPos;
		yield return new WaitForSeconds(initialDelay);
		float accum = 0;
		// This is the reciprocal of duration, so accum * durationPercent runs from 0 to 1; with
		// duration 2 and accum 0.5, t is 0.25.
		float durationPercent = 1f / duration;
		boosterPos.z = 0;
		Vector3 destinationPos = destRef.position;
		destinationPos.z = 0;
		// The first control point works out to boosterPos + (105, -350, 0), which bows the path
		// right and downward before it heads to the destination.
		BezierCurve curve = new BezierCurve(null, boosterPos, boosterPos - new Vector3(-0.3f, 1, 0) * 350, destinationPos, destinationPos);

		while (accum < duration)
		{
			accum += Time.deltaTime;
			myRectTransform.position = curve.GetPoint(accum * durationPercent);
			yield return null;
		}
		// The last frame can push t past 1, so the position is snapped exactly onto the
		// destination.
		myRectTransform.position = destinationPos;
	}
}
