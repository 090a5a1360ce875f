/*
 * Plays the end-of-game celebration once the last ball is in play. Play runs a single time: it
 * marks the sequence as waiting, broadcasts CannonLoseFocus and, unless quality is LOW, spawns hit
 * and ball-trail particles. After 0.3 seconds StartAnimation slows time and shows the pop-up.
 * While time is slowed, the TimeScaleUpdated listener speeds particles and animators up by the
 * inverse of Time.timeScale. OnAllSnowFlakeLighted counts lit snowflakes and, on a multiple of
 * five while still waiting, starts the final party.
 */
using UnityEngine;
using System.Collections;

public class GameWinSequence : MonoBehaviour {

	public ParticleSystem[] explosionParticles;

	public Animator bonusIntroAnimator;

	public Color backgroundWinColor;

	public GameObject hitParticles;

	public GameObject ballParticles;

	public GameObject burstParticles;

	public GameObject finalParty;

	public Snowflake[] snowflakes;

	public float slowMotionTimeScale = 0.001f;

	public float slowMotionChangeTime = 0.1f;

	public float backgroundColorChangeTime = 0.35f;


	private bool _animatingFinalPArty = false;

	private Animator _animator;

	private bool _animated = false;

	private bool _waiting;

	private GameObject ballParticleInstance;

	private int snowflakesLighted;

	void Awake(){
		// On LOW quality, each renderer in snowflakesRenderers gets the lighter fade material
		// before Start runs.
		if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW){
			Material snowflakeLowMaterial = Resources.Load<Material>("OnDemand/Material/Snowflake_Fade_Low");
			for(int i = 0; i < snowflakesRenderers.Length; ++i){
				snowflakesRenderers[i].material = snowflakeLowMaterial;
			}
		}
	}

	// Use this for initialization
	void Start () {

		// Both listeners are removed again in OnDestroy.
		Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.AddListener("TimeScaleUpdated", UpdateAnimatorsAndParticlesSpeeds);
		_animator = GetComponent<Animator>();
		bonusIntroAnimator.gameObject.SetActive(false);
	}

	void OnDestroy(){
		Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.RemoveListener("TimeScaleUpdated", UpdateAnimatorsAndParticlesSpeeds);
	}

	void GameWinSequenceFinished(){
		Messenger.Broadcast("GameWinSequenceFinished");
	}

	public bool AnimatingFinalParty {
		get {
			return _animatingFinalPArty;
		}
	}

	public bool Waiting {
		get {
			return _waiting;
		}
		set {
			_waiting = value;
		}
	}

	/// <summary>
	/// hole is 1-based, so hole 1 lights snowflakes[0]. The guard only checks that at least five
	/// entries exist.
	/// </summary>
	public void IlluminateHole(int hole) {
		if (snowflakes.Length < 5) {
			Debug.LogWarning("There is some snowflake reference null.");
		} else {
			snowflakes[hole - 1].IlluminateHole();
		}
	}

	public void Play(GameObject collisionableObject, Ball ball)
	{
		// _animated is only ever set to true, so every call after the first does nothing.
		if (!_animated) {
			_animated = true;
			_waiting = true;
			Messenger.Broadcast<bool>("CannonLoseFocus", true);

			if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW) {
				if (collisionableObject != null) {
					var hitInstance = Instantiate(hitParticles);
					hitInstance.transform.position = collisionableObject.transform.position;
					// This compensates for the slowed time scale. With the default 0.001 the
					// playback speed is 1000, matching the inverse scaling in
					// UpdateAnimatorsAndParticlesSpeeds.
					hitInstance.GetComponent<ParticleSystem>().playbackSpeed = 1.0f/slowMotionTimeScale;
				}

				if (ball != null) {
					ballParticleInstance = Instantiate(ballParticles);
					ballParticleInstance.transform.parent = ball.transform;
					ballParticleInstance.transform.localPosition = Vector3.zero;
					// OnBallInTheHole checks lastBall to detach and fade this trail.
					ball.lastBall = true;
				}
			}

								
			if(Level.Instance.SelectedLevel.codifiedIndex == LevelIndex.ShooterTutorial || Level.Instance.SelectedLevel.codifiedIndex == LevelIndex.Tutorial) {
				for(int i = 0, c = snowflakes.Length; i < c; i++) {
					// Doubles the hit area of each snowflake on the two tutorial levels. The
					// _animated guard keeps this from compounding.
					snowflakes[i].GetComponent<CircleCollider2D>().radius *= 2.0f;
				}
			}

			// Time is still at normal scale here, so this delay is 0.3 real seconds.
			Invoke("StartAnimation", 0.3f);
		}
	}

	public void BurstSnowflake (int index) {
		snowflakes[index].Burst();
	}

	private void StartAnimation(){
		StartCoroutine(GameController.instance.ChangeTimeScale(slowMotionTimeScale, slowMotionChangeTime, 0));

		bonusIntroAnimator.gameObject.SetActive(true);
		bonusIntroAnimator.Play("LetItRollPopUp");
		// Invoke counts scaled time, so once the time scale drops this delay stretches in real
		// seconds.
		Invoke("PlayFreeFallSound", 0.21f);
	}

	private void PlayFreeFallSound() {
		if (SoundManager.Instance.GameSounds != null) {
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.freeFallAppears);
		}
	}

	public void LaunchSnowflakes()
	{
		_animator.Play("GameWin");

	}


	public void RestoreTimeScale(){
		StartCoroutine(GameController.instance.ChangeTimeScale(1f, slowMotionChangeTime, 0));
	}

	private void UpdateAnimatorsAndParticlesSpeeds(){
		foreach(ParticleSystem particle in explosionParticles){
			// For example, a timeScale of 0.001 gives a speed of 1000, so effects keep their
			// normal on-screen pace.
			particle.playbackSpeed = 1.0f / Time.timeScale;
		}

		bonusIntroAnimator.speed = 1.0f / Time.timeScale;
		_animator.speed = 1.0f / Time.timeScale;
	}

	private void OnBallInTheHole(Hole hole, Ball ball)
	{
		if (ball.lastBall && ballParticleInstance != null) {
			// Unparenting lets already-emitted particles stay where they are as the ball leaves.
			// Emission is then stopped and the object is destroyed two seconds later.
			ballParticleInstance.transform.parent = null;

			ParticleSystem[] ballParticleSystems = ballParticleInstance.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < ballParticleSystems.Length; i++) {
				var emission = ballParticleSystems[i].emission;
				emission.enabled = false;
			}
			Destroy(ballParticleInstance, 2);
		}
	}

	public void BurstSnowflakes()
	{
		_animator.Play("SmallSnowflakesBurst");
	}

	private IEnumerator AnimateBurstSnowflake(Snowflake snowflake){

		bool animated = false;

		float maxTime = 0.3f;
		float time = 0f;

		while(time < maxTime){

			yield return null;
			time += Time.deltaTime;

			// Lerping from the current scale each frame makes the x scale shrink toward 0 faster
			// than linearly over the 0.3 seconds.
			snowflake.gameObject.transform.localScale = Vector3.Lerp(snowflake.transform.localScale, new Vector3(0f, 1f, 1f), time / maxTime);

			// The animated flag spawns the burst particles only once, after half the duration.
			if(time > (maxTime * 0.5f) && !animated){
				GameObject particle = Instantiate(burstParticles);
				particle.transform.position = snowflake.transform.position;

				animated = true;
			}
		}
	}

	public void OnAllSnowFlakeLighted() {
		snowflakesLighted++;

		// The fifth call gives 5 % 5 == 0 and triggers the finale.
		if (snowflakesLighted % 5 == 0) {
			if (_waiting) {
				_animatingFinalPArty = true;
				// Clearing _waiting means later multiples of five do nothing unless the Waiting
				// setter turns it back on.
				_waiting = false;
				for (int i = 0; i < snowflakes.Length; i++) {
					Snowflake snowflake = snowflakes[i];
					snowflake.AllSnowflakesHit();
					// Disabling the colliders stops further hits once the finale begins.
					snowflake.GetComponent<CircleCollider2D>().enabled = false;
				}

				if (SoundManager.Instance.GameSounds != null) {
					SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.finalMagic);
				}

				StartCoroutine(GameController.instance.elsaController.DoPowerUp("Bonus", () => {}, 0, 1.25f));

				_animator.Play("SmallSnowflakesFusion");
				if (finalParty != null) {
					Instantiate(finalParty);
				} else {
					Debug.LogError ("finalParty is null");
				}
			}
		}
	}

	/// <summary>
	/// Awake swaps these renderers to the low-quality material.
	/// </summary>
	public Renderer[] snowflakesRenderers;
}
