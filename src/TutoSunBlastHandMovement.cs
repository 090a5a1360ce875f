/*
 * Loops a tutorial hand and cursor sprite from a bomb's position to a destination point, fading
 * both along alphaCurve. OnBombAdded caches the transform, end position and bomb, so it must run
 * before the loop starts. Start begins the loop only if a bomb was already set; otherwise
 * StartAnimation starts it.
 */
using System.Collections;
using UnityEngine;

public class TutoSunBlastHandMovement : MonoBehaviour
{
	public AnimationCurve moveCurve;

	public AnimationCurve alphaCurve;

	public Transform tutorialParent;

	public Transform destination;

	public SpriteRenderer hand;

	public SpriteRenderer cursor;

	private Transform myTransform;

	private Transform _bomb;

	private Vector3 startPos;

	private Vector3 endPos;

	[Range(0.1f, 2f)]
	public float moveSpeed = 0.5f;

	private void Start()
	{
		if (this._bomb != null)
		{
			base.StartCoroutine(this.MoveHand());
		}
	}

	public void OnBombAdded(GameObject bomb)
	{
		this.myTransform = base.transform;
		this.endPos = this.destination.localPosition;
		this._bomb = bomb.transform;
	}

	public void StartAnimation()
	{
		base.StartCoroutine(this.MoveHand());
	}

	private IEnumerator MoveHand()
	{
		float progress = 0f;
		Color fadeColor = Color.white;
		while (true)
		{
			// The start point is re-read at the start of each cycle, so the hand follows the bomb
			// if it has moved.
			if (progress == 0f)
			{
				this.startPos = this.tutorialParent.InverseTransformPoint(this._bomb.position);
				this.startPos.z = -21f;
			}
			progress += Time.deltaTime * this.moveSpeed;
			this.myTransform.localPosition = Vector3.Lerp(this.startPos, this.endPos, this.moveCurve.Evaluate(progress));
			fadeColor.a = this.alphaCurve.Evaluate(progress);
			this.hand.color = fadeColor;
			this.cursor.color = fadeColor;
			// Resetting progress restarts the cycle, so the coroutine runs until the object stops
			// it.
			if (progress >= 1f)
			{
				progress = 0f;
			}
			yield return null;
		}
	}
}
