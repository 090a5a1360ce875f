/*
 * After Animate, bobs the object forever: every 1.5 s the phase wraps to 0, and local Y becomes
 * PosY at that phase times the starting Y, so a starting Y of 0 never moves.
 */
using UnityEngine;
using System.Collections;

public class TreasureChestElement : MonoBehaviour {

	public AnimationCurve PosX;
	public AnimationCurve PosY;

	public void Animate() {
		StartCoroutine(animate());
	}

	private IEnumerator animate() {
		float t = 0f;
		float timeAnimation = 1.5f;
		float originalY = transform.localPosition.y;
		while(true) {
			t += Time.deltaTime;
			float timeY = (t % timeAnimation)/timeAnimation;
			Vector3 newPos = transform.localPosition;
			newPos.y = PosY.Evaluate(timeY)*originalY;
			transform.localPosition = newPos;
			yield return null;
		}
	}
}
