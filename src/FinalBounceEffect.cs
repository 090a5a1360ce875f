/*
 * Runs a slow-motion camera close-up on a ball near the remaining goals. Ball-shot and goal-area
 * messages trigger trajectory predictions against the goals stored by ActivateEffectCheck. ZoomIn,
 * called with a ball and its last goal, schedules ZoomInDelayed, which slows time, zooms the
 * camera onto the ball and starts a character's tension animation. ZoomOut reverses this when the
 * last goal's area is left, the ball lands in the box, the game is won or a timeout passes. Camera
 * work runs in coroutines on unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalBounceEffect : MonoBehaviour
{
	public GameController gameController;
	public Camera mainCamera;
	public Canvas cameraCanvas;

	public int remainingGoalsToActivate = 3;
	public float timeToZoomIn = 2f;
	public float slowMotionTimeScale = 0.05f;
	public float zoomInChangeTime = 0.2f;
	public float zoomOutChangeTime = 0.5f;
	public float zoomOutWinDelay = 1f;
	public float zoomOutFailDelay = 0.7f;
	public float zoomInTimeout = 4f;
	public float targetCameraSize = 2.6f;
	public Vector2 cameraOffset = new Vector2(-0.43f, -0.215f);
	public LayerMask layerMask;
	public ZoomInPopover zoomInPopover;
	public Transform boundsBottomLeft;
	public Transform boundsTopRight;
	[HideInInspector] public int remainingGoals;

	private List<CollisionableObject> goalsToCheck = new List<CollisionableObject>();
	private int predictionPoints = 200;
	private bool zoomedIn = false;
	private bool zooming = false;
	private bool _gameWon = false;
	private float _zoomedInTimeStamp;
	/// <summary>
	/// Set by ZoomIn; while true, leaving the last goal's small area does not zoom out.
	/// </summary>
	private bool _waitForBounce;
	private Character _zoomedCharacter;
	private CharacterAnimationController _zoomedCharacterAnimationController;
	private Ball _winningBall;
	private CollisionableObject _lastGoal;

	public bool IsZoomed {
		get {
			return zoomedIn;
		}
	}

	public bool IsZooming {
		get {
			return zooming;
		}
	}

	public Ball WinningBall {
		get {
			return _winningBall;
		}
	}

	void Start ()
	{
		// On MEDIUM quality no messages are subscribed, so the effect reacts only to direct calls
		// such as ZoomIn.
		if (Singleton<AppConfig>.Instance.Quality != QualityLevel.MEDIUM) {
			Messenger.AddListener ("GameWon", OnGameWon);
			Messenger.AddListener<CollisionableObject, Ball> ("BigAreaEntered", OnBigAreaEntered);
			Messenger.AddListener<CollisionableObject, Ball> ("SmallAreaEntered", OnSmallAreaEntered);
			Messenger.AddListener<CollisionableObject, Ball> ("BigAreaLeft", OnBigAreaLeft);
			Messenger.AddListener<CollisionableObject, Ball> ("SmallAreaLeft", OnSmallAreaLeft);
			Messenger.AddListener<Ball> ("BallInTheBox", OnBallInTheBox);
			Messenger.AddListener<GameObject>("BallShot", OnBallShot);
		}

		gameController.gameMode.finalBounceEffect = this;

		// Lower quality uses fewer prediction steps: 175 on LOW, 150 on MEDIUM and 200 otherwise.
		if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) {
			predictionPoints = 175;
		} else if (Singleton<AppConfig>.Instance.Quality == QualityLevel.MEDIUM) {
			predictionPoints = 150;
		}
	}

	protected void OnDestroy ()
	{
		Messenger.RemoveListener ("GameWon", OnGameWon);
		Messenger.RemoveListener<CollisionableObject, Ball> ("BigAreaEntered", OnBigAreaEntered);
		Messenger.RemoveListener<CollisionableObject, Ball> ("SmallAreaEntered", OnSmallAreaEntered);
		Messenger.RemoveListener<CollisionableObject, Ball> ("BigAreaLeft", OnBigAreaLeft);
		Messenger.RemoveListener<CollisionableObject, Ball> ("SmallAreaLeft", OnSmallAreaLeft);
		Messenger.RemoveListener<Ball>("BallInTheBox", OnBallInTheBox);
		Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
	}

	private void OnGameWon ()
	{
		_gameWon = true;
		ZoomOut (true);
	}

	public void ActivateEffectCheck(List<CollisionableObject> remainingGoals) {
		if (Singleton<AppConfig>.Instance.Quality != QualityLevel.MEDIUM) {
			// The list is stored by reference, not copied. The timeout watcher started here only
			// acts once zoomedIn is set.
			goalsToCheck = remainingGoals;
			StartCoroutine(CancelZoomInIfTimeout());
		}
	}

	void OnBigAreaEntered(CollisionableObject collisionable, Ball ball) {
		ball.PredictTrajectory(predictionPoints, goalsToCheck, GameController.instance.originalFixedDeltaTime);
	}

	void OnSmallAreaEntered(CollisionableObject collisionable, Ball ball) {
		ball.PredictTrajectory(predictionPoints, goalsToCheck, GameController.instance.originalFixedDeltaTime);
	}

	void OnBigAreaLeft(CollisionableObject collisionable, Ball ball) {
	}

	void OnSmallAreaLeft(CollisionableObject collisionable, Ball ball) {
		// Only leaving the small area of the goal passed to ZoomIn ends the zoom, and only when
		// ZoomIn did not ask to wait for a bounce.
		if (collisionable == _lastGoal && !_waitForBounce) {
			ZoomOut (false);
		}
	}

	void OnBallInTheBox(Ball ball) {
		if (zoomedIn && _winningBall == ball) {
			ZoomOut (false);
		}
	}

	void OnBallShot(GameObject ballInstance) {
		// Predictions run only after ActivateEffectCheck has supplied a non-empty goal list.
		if (goalsToCheck != null && goalsToCheck.Count > 0) {
			Ball ball = ballInstance.GetComponent<Ball>();
			ball.PredictTrajectory(predictionPoints, goalsToCheck, GameController.instance.originalFixedDeltaTime);
		}
	}

	public void RecalculatePrediction(Ball ball) {
		if (goalsToCheck != null && goalsToCheck.Count > 0) {
			ball.PredictTrajectory (predictionPoints, goalsToCheck, GameController.instance.originalFixedDeltaTime);
		}
	}

	public void ZoomIn(Ball ball, CollisionableObject lastGoal, int lastGoalIndex, bool waitForBounce = false) {
		_lastGoal = lastGoal;
		_waitForBounce = waitForBounce;
		// The goal and the bounce flag update even while zoomed in, but a new ball is ignored
		// until ZoomOut. Any pending delayed zoom from an earlier call is cancelled and scheduled
		// again.
		if (!zoomedIn) {
			if (IsInvoking ()) {
				CancelInvoke ("ZoomInDelayed");
			}
			_winningBall = ball;
			float delayedCheckTime = 0f;
			if (lastGoalIndex >= 0) {
				// This works out to lastGoalIndex times the fixed step, minus timeToZoomIn times
				// slowMotionTimeScale. With index 100, step 0.02, timeToZoomIn 2 and scale 0.05:
				// (2 / 0.05 - 2) * 0.05 = 1.9. A negative index leaves the delay at 0.
				delayedCheckTime = ((lastGoalIndex * GameController.instance.originalFixedDeltaTime) / slowMotionTimeScale - timeToZoomIn) * slowMotionTimeScale;
			}
			// A delay from -0.13 to 0 zooms at once; index 0 with the defaults gives -0.1. Any
			// other value, larger negatives included, goes through Invoke.
			if (delayedCheckTime <= 0f && delayedCheckTime >= -0.13f) {
				ZoomInDelayed ();
			} else {
				Invoke ("ZoomInDelayed", delayedCheckTime);
			}
		}
	}

	void ZoomInDelayed() {
		if (_winningBall == null) {
			//Case where the ball is removed
			return;
		}
		// Stopping all coroutines also stops the timeout watcher, so it is started again right
		// away.
		StopAllCoroutines();
		StartCoroutine(CancelZoomInIfTimeout());

		zoomedIn = zooming = true;
		_zoomedInTimeStamp = Time.unscaledTime;

		Messenger.Broadcast ("FinalBounceEffectZoomIn");

		_zoomedCharacter = Character.ELSA;
		_zoomedCharacterAnimationController = gameController.elsaController;
		// A ball left of x = 0 zooms on the companion, otherwise on ELSA. The same choice mirrors
		// the camera offset in CameraFollowTarget.
		if (_winningBall.transform.position.x < 0f) {
			_zoomedCharacter = GameController.instance.companion;
			_zoomedCharacterAnimationController = GameController.instance.companionController;
		}

		_zoomedCharacterAnimationController.StartTension ();
		zoomInPopover.ZoomIn (_zoomedCharacter, zoomInChangeTime);
		StartCoroutine(GameController.instance.ChangeTimeScale(slowMotionTimeScale, 0f, 0f));
		StartCoroutine(AnimateCameraIn(targetCameraSize, zoomInChangeTime, 0f));
		StartCoroutine(CameraFollowTarget(mainCamera, _winningBall.gameObject));
	}

	public void ZoomOut(bool zoomOutWin) {
		_lastGoal = null;
		if (IsInvoking ()) {
			CancelInvoke ("ZoomInDelayed");
		}
		// zoomedIn is cleared first, so a later timeout check or message cannot run this block
		// twice. zooming stays true until AnimateCameraOut finishes.
		if (zoomedIn) {
			zoomedIn = false;
			StopAllCoroutines ();
			StartCoroutine (CancelZoomInIfTimeout ());
			// _gameWon, set only by the GameWon message, picks the win animation. zoomOutWin
			// separately picks the delay: by default 1 s for a win against 0.7 s for a fail.
			if(_gameWon) {
				_zoomedCharacterAnimationController.DoTensionWin ();
			} else {
				_zoomedCharacterAnimationController.DoFail ();
			}
			float delay = zoomOutWin ? zoomOutWinDelay : zoomOutFailDelay;
			zoomInPopover.ZoomOut (_zoomedCharacter, zoomOutChangeTime, delay);
			StartCoroutine (GameController.instance.ChangeTimeScale (1f, zoomOutChangeTime, delay));
			StartCoroutine (AnimateCameraOut (CameraSizeController.ortographicCameraSize, CameraSizeController.ortographicCameraPosition, zoomOutChangeTime, delay));
		}
	}

	IEnumerator AnimateCameraIn (float targetSize, float changeTime, float delay = 0)
	{
		// The cannon stays locked with its drawer hidden until AnimateCameraOut ends, even if
		// ZoomOut stops this coroutine partway.
		gameController.cannon.locked = true;
		gameController.cannon.drawer.draw = false;
		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			yield return null;
			// Unscaled time keeps the animation at its set length while the time scale is slowed
			// to slowMotionTimeScale.
			elapsedTime += Time.unscaledDeltaTime;
		}

		elapsedTime = 0f;
		// The canvas switches to world space for the zoom and returns to ScreenSpaceCamera at the
		// end of AnimateCameraOut.
		cameraCanvas.renderMode = RenderMode.WorldSpace;
		float origin = mainCamera.orthographicSize;
		while (elapsedTime < changeTime) {
			mainCamera.orthographicSize = Mathf.Lerp (origin, targetSize, elapsedTime / changeTime);
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}

		// The size is set exactly here because the last loop step stops short of the full
		// interpolation.
		mainCamera.orthographicSize = targetSize;
	}

	IEnumerator AnimateCameraOut (float targetSize, Vector3 targetPosition, float changeTime, float delay = 0)
	{
		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}

		elapsedTime = 0f;
		// Starting from the current size and position lets the zoom-out begin wherever the zoom-in
		// or the follow left the camera.
		float fromSize = mainCamera.orthographicSize;
		Vector3 fromPos = mainCamera.transform.position;

		while (elapsedTime < changeTime) {
			mainCamera.orthographicSize = Mathf.Lerp (fromSize, targetSize, elapsedTime / changeTime);
			mainCamera.transform.position = Vector3.Lerp (fromPos, targetPosition, elapsedTime / changeTime);
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}

		mainCamera.orthographicSize = targetSize;
		mainCamera.transform.position = targetPosition;
		cameraCanvas.renderMode = RenderMode.ScreenSpaceCamera;

		Messenger.Broadcast ("FinalBounceEffectZoomOut");

		zooming = false;
		gameController.cannon.locked = false;
		gameController.cannon.drawer.draw = true;
	}

	IEnumerator CameraFollowTarget(Camera camera, GameObject gameObject, float delay = 0) {
		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}

		while (true) {
			// The loop ends once the followed ball is destroyed, which Unity's null comparison
			// reports.
			if (gameObject != null) {
				// The x offset is mirrored for ELSA, so the default -0.43 becomes +0.43.
				float xOffset = (_zoomedCharacter == Character.ELSA ? -cameraOffset.x : cameraOffset.x);
				Vector3 cameraDesiredPosition = new Vector3 (gameObject.transform.position.x + xOffset, gameObject.transform.position.y + cameraOffset.y, camera.transform.position.z);
				camera.transform.position = MoveCameraInBounds(camera, CameraSizeController.ortographicCameraSize, CameraSizeController.ortographicCameraPosition, cameraDesiredPosition);
				yield return null;
			} else {
				break;
			}
		}
	}

	Vector3 MoveCameraInBounds(Camera camera, float maxSize, Vector3 originalPosition, Vector3 desiredPosition) {
		float x = desiredPosition.x;
		float y = desiredPosition.y;
		// Keeps the view's half-height (orthographicSize) and half-width (size times aspect)
		// inside the bounds. Bottom and left are checked last, so they win when the view is larger
		// than the bounds. With the top at y 5, size 2.6 and desired y 4: 4 + 2.6 > 5, so y
		// becomes 2.4.
		if (y + camera.orthographicSize > boundsTopRight.position.y) {
			y = boundsTopRight.position.y - camera.orthographicSize;
		}
		if (y - camera.orthographicSize < boundsBottomLeft.position.y) {
			y = boundsBottomLeft.position.y + camera.orthographicSize;
		}
		if (x + camera.orthographicSize * camera.aspect > boundsTopRight.position.x) {
			x = boundsTopRight.position.x - camera.orthographicSize * camera.aspect;
		}
		if (x - camera.orthographicSize * camera.aspect < boundsBottomLeft.position.x) {
			x = boundsBottomLeft.position.x + camera.orthographicSize * camera.aspect;
		}
		return new Vector3 (x, y, desiredPosition.z);
	}

	IEnumerator CancelZoomInIfTimeout() {
		while (true) {
			// Checks every frame until StopAllCoroutines. ZoomOut clears zoomedIn, so the timeout
			// fires once per zoom.
			if (zoomedIn && Time.unscaledTime - _zoomedInTimeStamp >= zoomInTimeout) {
				ZoomOut(false);
			}
			yield return null;
		}
	}
}
