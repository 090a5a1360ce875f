/*
 * Animates a character and plays its voice clips in response to game messages. Start configures
 * the animator's RandomIdle behaviour and subscribes to win, loss, time-scale and special-shot
 * messages; OnDestroy removes them, so overrides must call the base versions. Clips are found by
 * name in a dictionary built lazily from characterVO. The congratulation cooldown and the Elsa
 * coin flip are static, so every character in the scene shares them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class VOEntry
{
	/// <summary>
	/// Key used by PlaySound and GetAudioClip to find the clip.
	/// </summary>
	public string name;
	public AudioClip clip;
}

public class CharacterAnimationController: MonoBehaviour
{
	/// <summary>
	/// Coin flip written only by the Elsa instance on each special shot; it decides whether Elsa or
	/// the other characters may congratulate.
	/// </summary>
	private static bool elsaCongrats;
	public Character character;
	public int idleStates;
	[Range(0,1)]
	public float idleVariationProbability;

	[Range(0f, 1f)]
	public float nearBounceProbability;
	public float minTimeBetweenBounce;
	private float _bounceTimeStamp = 0f;

	public int congratsStates;
	public float minTimeBetweenCongratulations;
	/// <summary>
	/// Shared cooldown: a congratulation by any character restarts it for all of them.
	/// </summary>
	public static float timeStamp = 0f;
	/// <summary>
	/// One flag per congratulation state, so each state plays at most once per instance.
	/// </summary>
	private bool[] congrats;

	public int clapClips;
	public float clapSpeed;

	public List<VOEntry> characterVO;
	private Dictionary<string, AudioClip> clipsVODictionary;

	private bool _tensionWin;

	protected Animator _animator;

	protected string lastAudioName;
	protected float lastAudioFinishTime;

	protected IntroTutorial introTutorial;

	private Coroutine clapSoundCoroutine;

	protected virtual void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	protected virtual void Start()
	{
		if (_animator != null)
		{
			// Passes the idle count and variation chance to the RandomIdle state behaviour when
			// the controller has one.
			RandomIdle _random_idle = _animator.GetBehaviour<RandomIdle>();
			if (_random_idle != null)
			{
				_random_idle.idleStates = this.idleStates;
				_random_idle.variationProbability = this.idleVariationProbability;
			}
		}
		else
			Debug.LogWarning("_animator is null");

		congrats = new bool[congratsStates];
		for (int i = 0; i < congratsStates; i++)
			congrats[i] = false;

		Messenger.AddListener("GameWon", OnGameWon);
		Messenger.AddListener<int, float>("GameLost", OnGameLost);
		Messenger.AddListener("TimeScaleUpdated", OnTimeScaleChange);
		// Applied once here so the speed matches the time scale before any TimeScaleUpdated
		// message.
		OnTimeScaleChange();

		Messenger.AddListener("ColorDash", OnSpecialShot);
		Messenger.AddListener("SuperSlide", OnSpecialShot);
		Messenger.AddListener<Ball, int, int>("WallToWall", OnSpecialShot);
		Messenger.AddListener<Ball, int, int>("RimshotMaster", OnSpecialShot);
		Messenger.AddListener<Ball, int, int>("CrackTheCeiling", OnSpecialShot);
		Messenger.AddListener<Ball, int, int>("BouncyBall", OnSpecialShot);
		Messenger.AddListener<Ball, int, int>("ScoreMultiplier", OnSpecialShot);

		// Looks up the IntroTutorial on the object tagged TutorialManager; FinishingPresentation
		// uses it.
		introTutorial = GameObject.FindWithTag("TutorialManager").GetComponent<IntroTutorial>();
	}

	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener("GameWon", OnGameWon);
		Messenger.RemoveListener<int, float>("GameLost", OnGameLost);
		Messenger.RemoveListener("TimeScaleUpdated", OnTimeScaleChange);
		Messenger.RemoveListener("ColorDash", OnSpecialShot);
		Messenger.RemoveListener("SuperSlide", OnSpecialShot);
		Messenger.RemoveListener<Ball, int, int>("WallToWall", OnSpecialShot);
		Messenger.RemoveListener<Ball, int, int>("RimshotMaster", OnSpecialShot);
		Messenger.RemoveListener<Ball, int, int>("CrackTheCeiling", OnSpecialShot);
		Messenger.RemoveListener<Ball, int, int>("BouncyBall", OnSpecialShot);
		Messenger.RemoveListener<Ball, int, int>("ScoreMultiplier", OnSpecialShot);
	}

	protected virtual void OnGameWon()
	{
		DoWin();
	}

	protected virtual void OnGameLost(int id, float waitAfterTime)
	{
		DoLose();
	}

	public virtual void DoWin()
	{
		// The Win trigger fires 0.2 s later and is skipped once DoTensionWin has run on this
		// instance.
		Invoke("DelayedWin", 0.2f);
	}

	private void DelayedWin()
	{
		if (!_tensionWin)
			_animator.SetTrigger("Win");
	}

	public virtual void DoTensionWin()
	{
		_tensionWin = true;
		_animator.SetTrigger("TensionWin");
	}

	public void DoLose()
	{
		_animator.SetTrigger("Lose");
	}

	public void DoFail()
	{
		_animator.SetTrigger("Fail");
	}

	public void StartTension()
	{
		_animator.SetTrigger("Tension");
	}

	public void SetSpeed(float speed)
	{
		_animator.speed = speed;
	}

	public void Play(string state)
	{
		_animator.Play(state);
	}

	public void PlaySound(string soundName)
	{
		PlaySound(soundName, 1);
	}

	public void PlaySound(string soundName, float volume)
	{
		// A repeat of the clip that is still playing is dropped: a 1.5 s clip started at t=10
		// blocks the same name until t=11.5, while other names play at once.
		if (Time.time < lastAudioFinishTime && soundName == lastAudioName)
		{
			return;
		}

		if (clipsVODictionary == null)
		{
			// Names in characterVO must be unique, as Dictionary.Add throws on a repeated key; the
			// dictionary is built once, so later edits to the list are not seen.
			clipsVODictionary = new Dictionary<string, AudioClip>();

			for (int i = 0, len = characterVO.Count; i < len; ++i)
			{
				clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
			}
		}

		// Unknown names play nothing.
		if (clipsVODictionary.ContainsKey(soundName))
		{
			lastAudioName = soundName;
			lastAudioFinishTime = Time.time + clipsVODictionary[soundName].length;
			SoundManager.Instance.PlayVO(this.character, clipsVODictionary[soundName], true, volume);
		}
	}

	public AudioClip GetAudioClip(string soundName)
	{
		if (clipsVODictionary == null)
		{
			clipsVODictionary = new Dictionary<string, AudioClip>();

			for (int i = 0, len = characterVO.Count; i < len; ++i)
			{
				clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
			}
		}

		if (clipsVODictionary.ContainsKey(soundName))
		{
			return clipsVODictionary[soundName];
		}

		return null;
	}

	private void OnTimeScaleChange()
	{
		// Uses the inverse of the time scale: a timeScale of 0.5 gives speed 2, which cancels the
		// scaling for an animator updated in scaled time.
		SetSpeed(1 / Time.timeScale);
	}

	private void OnNearBounce()
	{
		// A near bounce needs a random roll under nearBounceProbability and more than
		// minTimeBetweenBounce seconds since the last NearBounce trigger.
		if (!GameController.instance.GameWon && !GameController.instance.finalBounceEffect.IsZooming)
				if ((UnityEngine.Random.value < nearBounceProbability) && (Time.time - _bounceTimeStamp > minTimeBetweenBounce))
				{
					_animator.SetTrigger("NearBounce");
					_bounceTimeStamp = Time.time;
				}
	}

	void OnTriggerEnter2D(Collider2D ball)
	{
		// Any 2D trigger contact from an object with a Ball component counts as a near bounce.
		if(ball.GetComponent<Ball>())
			OnNearBounce();
	}

	public void OnSpecialShot()
	{
		// Other characters only read the flag, so the value they see depends on whether Elsa's
		// handler ran before theirs for this message.
		if (character == Character.ELSA)
			elsaCongrats = (UnityEngine.Random.Range(0,2) == 1);

		// The last condition holds for Elsa when the flip is true and for every other character
		// when it is false, so only one side reacts.
		if (GameController.instance.finalBounceEffect.IsZooming==false)
			if ((Time.time - timeStamp) > minTimeBetweenCongratulations)
				if (elsaCongrats == (character == Character.ELSA))
				{
					// Integer Random.Range excludes its maximum, giving 0 to congratsStates-1, and
					// states are named Congrats1 upward; an index that already played shows
					// nothing but still restarts the shared cooldown.
					int chosenCongrats = UnityEngine.Random.Range(0, congratsStates);

					if (_animator != null)
					{
						if (!congrats[chosenCongrats])
						{
							_animator.Play("Congrats" + (chosenCongrats + 1));
							congrats[chosenCongrats] = true;
						}
					}
					else
						Debug.LogWarning("CharacterAnimationController: _animator is null");
					timeStamp = Time.time;
				}
	}

	/// <summary>
	/// Overload matching the Ball, int, int messages; the arguments are ignored.
	/// </summary>
	public void OnSpecialShot(Ball ball, int i, int j)
	{
		OnSpecialShot();
	}

	public void PlayFootstep(int index)
	{
		PlaySound("Footstep_" + index, 0.4f);
	}

	/// <summary>
	/// Only one clap loop runs at a time, and none when no clap clips are set.
	/// </summary>
	public void StartClapSound()
	{
		if (clapSoundCoroutine == null && clapClips > 0)
			clapSoundCoroutine = StartCoroutine(ClapSoundCoroutine());
	}

	private IEnumerator ClapSoundCoroutine()
	{
		// Clips are named Clap_1 to Clap_N; the loop waits clapSpeed ± 0.05 s between claps and
		// picks a different clip each time unless there is only one.
		int index = UnityEngine.Random.Range(1, clapClips + 1);;
		while (true)
		{
			PlaySound("Clap_" + index, 0.5f);
			yield return new WaitForSeconds(UnityEngine.Random.Range(clapSpeed - 0.05f, clapSpeed + 0.05f));

			int newIndex;
			do
			{
				newIndex = UnityEngine.Random.Range(1, clapClips + 1);;
			}
			while (newIndex == index && clapClips > 1);

			index = newIndex;
		}
	}

	public void StopClapSound()
	{
		if (clapSoundCoroutine != null)
		{
			StopCoroutine(clapSoundCoroutine);
			clapSoundCoroutine = null;
		}
	}

	public void FinishingPresentation()
	{
		if(introTutorial!=null)
		{
			// When the skip button was used, the bands and mask are left as they are.
			if(introTutorial.skipButtonClicked==false)
			{
				introTutorial.HideBandsAndRestoreCamera();
				introTutorial.HideMask();
			}
		}
		else
			Debug.LogError("CharacterAnimationController: introTutorial is null");
	}
}
