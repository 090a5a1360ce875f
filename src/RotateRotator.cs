/*
 * Aims the cannon's first child by following a hand transform every frame. FixToShot stops the
 * following and eases the rotation to the nearest of three fixed angles.
 */
using UnityEngine;
using System.Collections;

public class RotateRotator : MonoBehaviour {
	
	private Transform rotator;//extra transform for calculate rotation from hand
	public Transform hand;//rightSide Rotator is more reactive
	
	private float handX;
	[System.NonSerialized]
	public float time;
	private float range;
	
	void Start () {
		rotator = GameController.instance.cannon.transform.GetChild(0);
		// Maps hand x onto a 0 to 1 lerp factor in FollowHand. After the 2.5 offset, x = -2.5
		// gives 60 degrees and x = 5 gives 7.5 * 30/225 = 1, which is 120 degrees; Lerp clamps
		// values beyond that.
		range = 30f/225f;
		StartCoroutine(FollowHand());
	}
	
	private IEnumerator FollowHand()
	{
		if (rotator!= null) {
			while(true){
				handX = hand.localPosition.x;
				handX+=2.5f;//acomodamos el rango
				rotator.localRotation = Quaternion.Euler(0,0, Mathf.Lerp(60f,120f, handX*range));
				yield return null;
			}
		}
	}
	
	public void FixToShot()
	{
		StopAllCoroutines();

		float left = 70f;
		float straight = 90f;
		float right = 110f;
		
		float angle = left;
		// Picks the nearest of 70, 90 and 110. For z = 100 the offsets are 30, 10 and 10; straight
		// wins, and right replaces it only when strictly closer, so ties keep the earlier angle.
		float angleOffset = Mathf.Abs(rotator.localRotation.eulerAngles.z - left);
		if (angleOffset > Mathf.Abs(rotator.localRotation.eulerAngles.z - straight)) {
			angleOffset = Mathf.Abs(rotator.localRotation.eulerAngles.z - straight);
			angle = straight;
		}
		
		if (angleOffset > Mathf.Abs(rotator.localRotation.eulerAngles.z - right)) {
			angle = right;
		}
		
		StartCoroutine(MoveToAngle(angle));
		
	}
	
	private IEnumerator MoveToAngle(float angle)
	{
		float accum = 0f;
		float origAngle = rotator.localRotation.eulerAngles.z;
		float currentAngle = 0f;
		time = 1f;
		// Duration grows with distance at 0.8 seconds per 40 degrees, so 20 degrees takes 0.4
		// seconds. A zero distance skips the loop, and the final line still snaps to the angle.
		time = Mathf.Abs(rotator.localRotation.eulerAngles.z - angle)*0.8f/40f;
		while (accum < time) {
			accum += Time.deltaTime;
			currentAngle = Mathf.Lerp(origAngle, angle, accum/time);
			rotator.localRotation = Quaternion.Euler(rotator.localRotation.eulerAngles.x, rotator.localRotation.eulerAngles.y, currentAngle);
			yield return null;
		}
		
		rotator.localRotation = Quaternion.Euler(rotator.localRotation.eulerAngles.x, rotator.localRotation.eulerAngles.y, angle);
	}
	
}
