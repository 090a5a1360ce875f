/*
 * Gives two objects a tilt parallax: each frame both drift sideways from their starting local
 * positions by the device's x acceleration times their own amplitude, so different amplitudes make
 * them move by different amounts.
 */
using UnityEngine;

public class CoverAccelerometerEffects: MonoBehaviour
{
	public GameObject nearObject;
	public float nearObjectAmplitude;
	public GameObject farObject;
	public float farObjectAmplitude;

	private Vector3 originalNearObjectPos;
	private Vector3 originalfarObjectPos;
	private Vector3 targetPos;

	void Start ()
	{
		originalNearObjectPos = nearObject.transform.localPosition;
		originalfarObjectPos = farObject.transform.localPosition;
	}

	void Update ()
	{
		targetPos = originalNearObjectPos + Vector3.right * Input.acceleration.x * nearObjectAmplitude;
		// Using Time.deltaTime as the lerp factor eases toward the target instead of jumping; at
		// 60 fps each frame closes about 1/60 of the remaining gap.
		nearObject.transform.localPosition = Vector3.Lerp (nearObject.transform.localPosition, targetPos, Time.deltaTime);

		targetPos = originalfarObjectPos + Vector3.right * Input.acceleration.x * farObjectAmplitude;
		farObject.transform.localPosition = Vector3.Lerp (farObject.transform.localPosition, targetPos, Time.deltaTime);
	}
}
