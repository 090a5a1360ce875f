/*
 * Plays an undo sequence: Play captures the originators' transforms and starts a coroutine that
 * restores saved state as a height line sweeps upward. It also spawns balls that fly from their
 * undone positions to points along a pool spline, and pushes the existing pool balls further along
 * that spline. After animationTime, OnAnimEnd registers the returned balls with the pool,
 * re-enables their physics and invokes the stored callback. The callback also runs when the
 * "AnimationEnded" message names this component's animator. ballsReturned is shared state: Play
 * sizes it, and each ball coroutine writes its own slot by index when its flight ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UndoEffects : MonoBehaviour {

	/// <summary>
	/// The restore height sweeps from MIN_Y to MAX_Y over 1.1 seconds.
	/// </summary>
	private const float MIN_Y = 7;
	private const float MAX_Y = 14;

	public float animationTime;
	public Animator animator;
	public Animator characterAnimator;
	public ParticleSystem particles, ballSpawnParticles;
	public GameObject ballPrefab;
	public SplineBase ballPoolSpline;
	public Transform firstBallPos;
	public GameObject rewindBallParticles;

	private System.Action _callback;
	private GameController gameController;

	private GameObject[] ballsReturned;

	// Use this for initialization
	void Start () {
		Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
		gameController = GetComponent<GameController>();
	}

	void OnDestroy() {
		Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
	}

	public void Play(Dictionary<Originator, Memento> objectsToRestore, System.Action callback) {
		// Transforms are collected so each object's current position can be tested against the
		// sweep height.
		Dictionary<Originator, Transform> transformsToRestore = new Dictionary<Originator, Transform>();
		foreach(KeyValuePair<Originator, Memento> pair in objectsToRestore) {
			transformsToRestore.Add(pair.Key, pair.Key.transform);
		}

		StartCoroutine(RestoreMementosByHeight(objectsToRestore, transformsToRestore));

		_callback = callback;

		if(characterAnimator != null) {
			characterAnimator.Play("PowerUp");
		}

		particles.gameObject.SetActive(true);
		int i = 0;
		foreach(Vector3 ballPosition in gameController.ballsToUndo) {
			// Get the position where the ball will be spawned
			Vector2 position = (Vector2)ballPoolSpline.PositionAtDistance(gameController.cannon.drawer.ballRadius * 2.1f * i);

			// Start the ball's animation to the position
			StartCoroutine(UndoBallAnimation(ballPosition, position, i));

			// Start the effects with offset
			StartCoroutine(ReturnBall(position, i * 0.3f));

			i++;
		}
		ballsReturned = new GameObject[i];

		// Pool balls are pushed 2.2 radii per returned ball, slightly more than the 2.1 spacing of
		// the target points. For example, 3 balls of radius 0.5 shift the pool by 3.3, while the
		// targets sit at 0, 1.05 and 2.1.
		float distance = i * gameController.cannon.drawer.ballRadius * 2.2f;
		StartCoroutine(gameController.cannon.pool.MoveBallsAlongCurve(gameController.cannon.pool.GetBalls(), ballPoolSpline, distance, animationTime * 0.2f, 0));

		// OnAnimEnd is invoked by name once the whole animation time has passed.
		Invoke("OnAnimEnd", animationTime);
	}

	IEnumerator RestoreMementosByHeight(Dictionary<Originator, Memento> mementos, Dictionary<Originator, Transform> transforms) {
		float accum = 0;
		float currentHeight = 0;
		List<Originator> originatorsToRemove = new List<Originator>();
		
		yield return new WaitForSeconds(0.25f);

		// With 0.55 s accumulated, the height is 7 + 7 * 0.5 = 10.5, so everything at or below
		// 10.5 is eligible.
		while (accum < 1.1f) {
			accum += Time.deltaTime;
			currentHeight = MIN_Y + (MAX_Y - MIN_Y) * (accum / 1.1f);

			foreach(KeyValuePair<Originator, Transform> pair in transforms) {
				if(pair.Key is Snowgie) {
					SnowgieMemento memento = mementos[pair.Key] as SnowgieMemento;
					// Snowgies are tested by their saved position, while other objects are tested
					// by their current transform position.
					if (memento.position.y <= currentHeight) {
						pair.Key.RestoreFromMemento(mementos[pair.Key]);
						originatorsToRemove.Add(pair.Key);
					}
				}
				else if(pair.Key is CollisionableObject) {
					if(pair.Value.position.y <= currentHeight) {
						// Only dead objects, or multi-state objects that have taken hits, are
						// restored and respawned. Others stay in both dictionaries and are checked
						// again each frame until the sweep ends.
						if((pair.Key as CollisionableObject).IsAlive == false || ((pair.Key is MultiStateMortalObject) && (pair.Key as MultiStateMortalObject).GetCurrentHits > 0)) {
							pair.Key.RestoreFromMemento(mementos[pair.Key]);
							(pair.Key as CollisionableObject).Respawn();
							if(pair.Key is IlluminableObject) {
								(pair.Key as IlluminableObject).illuminatedByBomb = false;
							}
							originatorsToRemove.Add(pair.Key);
						}
					}
				}
				else {
					pair.Key.RestoreFromMemento(mementos[pair.Key]);
					originatorsToRemove.Add(pair.Key);
				}
			}

			// Entries are removed after the loop because a Dictionary cannot be modified while it
			// is being enumerated.
			for(int i = 0; i < originatorsToRemove.Count; ++i) {
				mementos.Remove(originatorsToRemove[i]);
				transforms.Remove(originatorsToRemove[i]);
			}

			originatorsToRemove.Clear();

			yield return null;
		}
	}

	void OnAnimEnd() {
		// A slot stays null if that ball's flight has not stored its object yet.
		for(int i = ballsReturned.Length-1; i >= 0; --i) {
			if(ballsReturned[i] != null) {
				gameController.cannon.pool.RegisterBall(ballsReturned[i]);
				ballsReturned[i].GetComponent<Rigidbody2D>().isKinematic = false;
				ballsReturned[i].GetComponent<Collider2D>().enabled = true;
			}
		}

		foreach(GameObject ball in gameController.cannon.pool.GetBalls()) {
			ball.GetComponent<Rigidbody2D>().isKinematic = false;
		}

		_callback();

		// Aiming stays drawn only while the cannon still has balls.
		gameController.cannon.DrawLine = gameController.cannon.RemainingBalls() > 0;
		particles.gameObject.SetActive(false);
	}

	void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo) {
		if(this.animator == animator) {
			_callback();
		}
	}

	IEnumerator UndoBallAnimation(Vector2 fromPosition, Vector2 toPosition, int index) {
		float elapsedTime = 0;
		GameObject instantiatedBall = GameObject.Instantiate(ballPrefab);

		Ball newBall = instantiatedBall.GetComponent<Ball>();
		newBall.RigidBody.isKinematic = true;
		newBall.Collider.enabled = false;
		newBall.transform.position = fromPosition;
		if(newBall.trail != null) {
			newBall.trail.SetActive(false);
		}

		GameObject instantiatedBallParticles = GameObject.Instantiate(rewindBallParticles);
		instantiatedBallParticles.transform.parent = newBall.transform;
		instantiatedBallParticles.transform.localPosition = Vector3.zero;

		// The lerp fraction reaches 1 at 60% of animationTime, so the ball arrives well before
		// OnAnimEnd; position is then snapped exactly to the target.
		while(Vector2.Distance(newBall.transform.position, toPosition) > 0 && elapsedTime < animationTime * 0.6f) {
			newBall.transform.position = Vector2.Lerp(fromPosition, toPosition, elapsedTime/(animationTime*0.6f));
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		newBall.transform.position = toPosition;
		ballsReturned[index] = newBall.gameObject;
		Destroy(instantiatedBallParticles, 1.7f);
	}

	private float DistanceByTime(float elapsedTime) {
		// Maps elapsed 0 to 0.05 and elapsed animationTime to 0.4.
		return Mathf.Lerp(0.05f, 0.4f, elapsedTime/animationTime);
	}

	private IEnumerator ReturnBall(Vector2 position, float offset) {
		float elapsedTime = 0;
		// Waits offset seconds, so with the 0.3 s stagger the third ball (index 2) gets its spawn
		// particles at 0.6 s.
		while(elapsedTime < offset) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		ParticleSystem particles = GameObject.Instantiate(ballSpawnParticles);
		particles.transform.position = position;
		Destroy(particles.gameObject, 3);
	}
}
