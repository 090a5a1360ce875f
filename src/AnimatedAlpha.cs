/*
 * Each time the object is enabled, fades its Image from alpha 0 up to the alpha the Image had at
 * Awake, over animationTime seconds.
 */
using UnityEngine;
using System.Collections;

public class AnimatedAlpha : MonoBehaviour {

	private UnityEngine.UI.Image _myImage;

	private float _targetAlpha;

	public float animationTime;

	// Use this for initialization
	void Awake () {
		_myImage = GetComponent<UnityEngine.UI.Image>();
		_targetAlpha = _myImage.color.a;
	}
	
	void OnEnable()
	{
		// Restarts the fade when the object is re-enabled mid-fade, so two fades never write the
		// color at once.
		StopAllCoroutines();
		StartCoroutine(Animate());
	}
	
	IEnumerator Animate()
	{
		float accum = 0;
		// A negative time is made positive, so -0.5 fades over 0.5 seconds.
		if(animationTime < 0)
		{
			animationTime = -animationTime;
		}
		Color originalColor = _myImage.color;
		originalColor.a = _targetAlpha;
		Color tempColor = originalColor;
		tempColor.a = 0;
		while(accum <= animationTime)
		{
			tempColor.a = Mathf.Lerp(0, originalColor.a, accum/animationTime);
			_myImage.color = tempColor;
			accum+=Time.deltaTime;
			yield return null;
		}
		// The last loop step can stop short of the target, so the exact alpha is set at the end.
		_myImage.color = originalColor;
	}
}
