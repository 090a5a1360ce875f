/*
 * Runs a three-ball carousel in which an index from 0 to 2 chooses which ball sits, enlarged, at
 * the centre slot. Start builds five slots from the rect's width and subscribes to gesture events;
 * OnDestroy unsubscribes. A press in the collider, recorded by OnMouseDown, must come before a
 * swipe, and the swipe steps the index. SetPosition sets the index directly. The animating flag
 * rejects new moves until a move coroutine finishes. "MoreBallsChanged" is broadcast at start and
 * on every move.
 */
using UnityEngine;
using System.Collections;

public class SelectBallsContainer : MonoBehaviour
{
	public GameObject ball1;
	public GameObject ball3;
	public GameObject ball5;
	public bool Interactable = true;

	private long beganTime;
	public int currentPosition = 1;
	private float maxtime = 400f;

	private Vector2 firstPressPos;
	private Vector2 secondPressPos;
	private Vector2 currentSwipe;
	private bool touched;
	private bool animating = false;
	private RectTransform rectTransform;
	private float widthRectTransform;
	private BoxCollider2D ballsCollider;
	/// <summary>
	/// These are slots from left to right, with Pos3 at the centre; Pos1 and Pos5 lie outside the
	/// three visible places.
	/// </summary>
	private Vector3 Pos1, Pos2, Pos3, Pos4, Pos5;


	private void Start()
    {
		rectTransform = GetComponent<RectTransform>();
		widthRectTransform = rectTransform.rect.width;
		ballsCollider = GetComponent<BoxCollider2D>();
		// The collider is 1.4 times the rect, so presses slightly outside the balls still count.
		// Update resizes it every frame so it tracks layout changes.
		ballsCollider.size = new Vector2(rectTransform.rect.width * 1.4f, rectTransform.rect.height * 1.4f);
		RecalculatePositions();
		Messenger.Broadcast("MoreBallsChanged");
		FingerGestures.OnGestureEvent += OnSwipe;
	}

	private void Update()
	{
		ballsCollider.size = new Vector2(rectTransform.rect.width * 1.4f, rectTransform.rect.height * 1.4f);
	}

	private void OnDestroy()
	{
		FingerGestures.OnGestureEvent -= OnSwipe;
	}

    public void Reset()
    {
		Interactable = true;
		SetPosition(1);
    }

	protected void OnMouseDown()
	{
		touched = true;
		//start counting the time for the swipe
		beganTime = System.Diagnostics.Stopwatch.GetTimestamp();
	}

	private void OnSwipe(Gesture gesture)
	{
		// A non-swipe gesture returns before touched is cleared, so a recorded press survives
		// until a swipe arrives.
		if (!Interactable || gesture as SwipeGesture == null)
			return;

		long swipeTime = System.Diagnostics.Stopwatch.GetTimestamp();
		if ((swipeTime - beganTime) / 10000 < maxtime)
		{
			//check if has touched the screen and the swipe time is less than 400 ms (same value as FG has by default)
			if (touched)
			{
				int newPosition = currentPosition;
				if ((gesture as SwipeGesture).Direction == FingerGestures.SwipeDirection.Left)
				{
					// Clamping keeps the index in 0..2. A left swipe at 0 gives 0 again, so the
					// check below starts no animation.
					newPosition = Mathf.Clamp(currentPosition - 1, 0, 2);
				}
				else if ((gesture as SwipeGesture).Direction == FingerGestures.SwipeDirection.Right)
				{
					newPosition = Mathf.Clamp(currentPosition + 1, 0, 2);
				}

				if (newPosition != currentPosition && !animating)
				{
					animating = true;
					currentPosition = newPosition;
					AnimateToNewPosition();
				}
			}
		}
		// This is cleared after every swipe that gets past the first check, so each swipe needs a
		// fresh press.
		touched = false;
	}

	public void SetPosition(int newPosition)
	{
		// Reset sets Interactable first, but its SetPosition(1) still does nothing if the index is
		// already 1 or a move is running.
		if (Interactable && newPosition != currentPosition && !animating)
		{
			animating = true;
			currentPosition = newPosition;
			AnimateToNewPosition();
		}
	}

	void RecalculatePositions()
	{
		widthRectTransform = rectTransform.rect.width;
		ballsCollider.size = new Vector2(rectTransform.rect.width * 1.4f, rectTransform.rect.height * 1.4f);
		// The centre is ball3's current local x. With width 300, distToCenter is about 103.3, and
		// Pos1 and Pos5 sit a further 100 beyond Pos2 and Pos4.
		float factor = 0.3442f;
		float distToCenter = factor * widthRectTransform;
		Pos2 = new Vector3(ball3.transform.localPosition.x - distToCenter, ball1.transform.localPosition.y, ball1.transform.localPosition.z);
		Pos3 = ball3.transform.localPosition;
		Pos4 = new Vector3(ball3.transform.localPosition.x + distToCenter, ball5.transform.localPosition.y, ball5.transform.localPosition.z);

		Pos1 = Pos2 - new Vector3(widthRectTransform / 3, 0, 0);
		Pos5 = Pos4 + new Vector3(widthRectTransform / 3, 0, 0);
	}

	private void AnimateToNewPosition()
	{
		Messenger.Broadcast("MoreBallsChanged");
		// Slots are recomputed only when the width differs from the width used last time.
		if (rectTransform.rect.width != widthRectTransform)
	    {
			RecalculatePositions();
        }

		// At index 0, ball5 takes the centre and ball1 moves out to Pos1; at index 2, ball1 takes
		// the centre and ball5 moves out to Pos5.
		if (currentPosition == 0)
		{
			StartCoroutine(MoveAndScale(ball1, Pos1, 1f));
			StartCoroutine(MoveAndScale(ball3, Pos2, 1f));
			StartCoroutine(MoveAndScale(ball5, Pos3, 1.8f));
		}
		else if (currentPosition == 1)
		{
			StartCoroutine(MoveAndScale(ball1, Pos2, 1f));
			StartCoroutine(MoveAndScale(ball3, Pos3, 1.8f));
			StartCoroutine(MoveAndScale(ball5, Pos4, 1f));
		}
		else
		{
			StartCoroutine(MoveAndScale(ball1, Pos3, 1.8f));
			StartCoroutine(MoveAndScale(ball3, Pos4, 1f));
			StartCoroutine(MoveAndScale(ball5, Pos5, 1f));
		}
	}

	IEnumerator MoveAndScale(GameObject go, Vector3 pos, float scale)
	{
		Vector3 scaleVector = new Vector3(scale, scale, scale);
		float animTime = 0.25f;
		float time = 0f;
		while (time < animTime)
		{
			yield return null;
			time += Time.deltaTime;
			// Each step lerps from the current value with a rising t, so motion speeds up; the
			// values are snapped after the loop.
			go.transform.localPosition = Vector3.Lerp(go.transform.localPosition, pos, time / animTime);
			go.transform.localScale = Vector3.Lerp(go.transform.localScale, scaleVector, time / animTime);
			if (pos != Pos1 && pos != Pos5)
			{
				Color color = go.GetComponent<UnityEngine.UI.Image>().color;
				// A ball going to the centre at scale 1.8 fades alpha from 0.5 up to 1, and the
				// others fade from 1 down to 0.5; halfway through, both are at 0.75.
				color.a = scale == 1 ? 1 - (time / animTime) * 0.5f : 0.5f + (time / animTime) * 0.5f;
				go.GetComponent<UnityEngine.UI.Image>().color = color;
			}
		}
		go.transform.localPosition = pos;
		go.transform.localScale = scaleVector;
		// Each of the three coroutines clears this flag when it finishes.
		animating = false;
	}
}
