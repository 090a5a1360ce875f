/*
 * Runs the in-level tutorials. When a level is chosen, it looks up which tutorial that level uses;
 * once the level has loaded, it starts that tutorial, sometimes after an intro delay.
 * PlayNextTutorialStep is a step counter switched on the tutorial kind. Each step sets up prompts,
 * a prefab instance and Messenger listeners, and their handlers (taps, the continue button, shots,
 * hits, power-up selections, bomb drags) call it again to advance. Shared fields (activeTutorial,
 * tutorialStep, the spawned prefab, the aim-snap flags) link those handlers, and highlight helpers
 * move renderers to the "Foreground" sorting layer with matching restore helpers.
 * FinalTutorialsStep unlocks input and buttons, then Clean removes the prefab and hides the
 * tutorial UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LandscapeTutorialsManager : MonoBehaviour
{
	// Tutorials variables
	public string introTutorial;
	public string coloredTutorial;
	public string superAimTutorial;
	/// <summary>
	/// Target cannon z rotation in degrees for the super aim tutorial. SuperAimCannonAnimation
	/// turns the cannon to it, and step 3 uses it as the snap angle that CheckForAimSnap compares
	/// with rotator.rotation.eulerAngles.z.
	/// </summary>
	private const float SUPERAIM_ANGLE = 41.61302f;
	public string scoreMultiplierTutorial;
	public string spiralTutorial;
	/// <summary>
	/// Snap angle for the SPIRAL tutorial, passed to BeginAimSnapStep in its first step.
	/// </summary>
	private const float SPIRAL_ANGLE = 143.7317f;
	public string snowgiesTutorial;
	public string torchTutorial;
	public string doubleBallTutorial;
	public string growingBallTutorial;
	public string heartTutorial;
	public string fireBallTutorial;
	public string shockwaveTutorial;
	public string holesTutorial;
	public string fightBlizzardTutorial;
	public string sunBlastTutorial;
	public string boostersPackTutorial;
	public string fireballPowerupTutorial;
	public string paintTutorial;
	public string pullSnowgiesTutorial;
	public string touch3DTutorial;
	/// <summary>
	/// Each fake button is placed over the real power-up button's position and size (local z forced
	/// to 0) in step 1 of its tutorial. It is hidden when that power-up is selected.
	/// </summary>
	public GameObject fakeSuperAimButton;
	public GameObject fakeBoostersPackButton;
	public GameObject fakeFireballButton;
	public GameObject fakeSunBlastButton;
	/// <summary>
	/// Assigned to an Animator that is added to the power-up button's grandparent object when that
	/// button's tutorial completes.
	/// </summary>
	public RuntimeAnimatorController buttonsTutorialAnimator;
	/// <summary>
	/// COLORED tutorial: the number of ObjectHit events on the tracked shot that ends the step
	/// early. introTime is the fallback delay, in seconds, scheduled when that shot is fired.
	/// </summary>
	public int introRebounds = 5;
	public float introTime = 4f;
	public GameObject tutorialUi;
	public Image tutorialInfoBg;
	public Text tutorialInfoText;
	public CanvasGroup uiButtonsCanvasGroup;
	public PowerUpsButtonsManager powerUpsButtonsManager;
	public Button settingsButton;
	public GameObject continueButton;
	public GameObject elsaObject;
	public Renderer elsaDress;

    /// <summary>
    /// Prefab spawned from Resources for the current tutorial; Clean destroys it. The animator is
    /// fetched from it in the steps that play clips.
    /// </summary>
    private GameObject instantiatedTutorial;
    private Animator instantiatedTutorialAnimator;
	/// <summary>
	/// Toggled by MoveInYInfoText. When true at FinalTutorialsStep, the last shift (lastQuantity)
	/// is undone.
	/// </summary>
	private bool resetInfoTextPosition;
	private float lastQuantity;
	/// <summary>
	/// Time.time of the last tap OnTap handled, used to drop a second tap in the same frame.
	/// </summary>
	private float lastTapNextBtnInput = 0;
	/// <summary>
	/// Time.time when RegisterTapListener last ran; OnTap ignores taps in the next 0.1 s.
	/// NextButtonClicked sets it to -2 so its own call is never blocked.
	/// </summary>
	private float tapListenerRegisterTime;
	/// <summary>
	/// elsaDress sorting order saved before the sun blast tutorial raises it to 100; restored in
	/// that tutorial's step 4.
	/// </summary>
	private int elsaDressSortingOrder;

	// Super Aim tutorial
	private SuperAimTutorial superAimTutorialUtil;
	/// <summary>
	/// Kinematic, collider-less ball that SuperAimCannonAnimation moves along the drawn trajectory;
	/// destroyed in super aim step 3.
	/// </summary>
	private Ball superAimDummyBall;

	// Intro tutorial
	private List<SpriteRenderer> introGoalRenderers;
	/// <summary>
	/// Renderers lifted by HighlightGoalsIntroTutorial and kept so RestoreHighlightedGoals can put
	/// them back. The glow list only holds goals that have a child particle renderer.
	/// </summary>
	private List<ParticleSystemRenderer> introGoalGlowRenderers;

	// Data set
	private LevelData levelData;
	/// <summary>
	/// Tutorial kind of the loaded level, set once in OnLevelToLoad; every switch in the step logic
	/// keys off it.
	/// </summary>
	private Tutorials levelTutorial;
	/// <summary>
	/// Set once SuperAimCannonAnimation has reached its target rotation. Super aim step 3 uses it
	/// to choose between hiding the indicator at once and enabling it.
	/// </summary>
	private bool CannonAnimationEnded;
	public Renderer cannonRenderer;
	public SpriteRenderer ballSprite;
	public Canvas canvasWorld;
	public GameObject scoreContainer;

	/// <summary>
	/// Counts FingerMoved messages; both intro step 1 and the aim-snap drag handler increment it.
	/// </summary>
	private int fingerMovedCounter = 0;
	/// <summary>
	/// ObjectHit count for the tracked colored-tutorial shot, reset when that shot is fired.
	/// </summary>
	private int hitsCounter = 0;
	/// <summary>
	/// Guards the BallShot subscription so it is added only once, whether by the first snap or
	/// after six drags.
	/// </summary>
	private bool onceFingerMoveAim = false;

	// Snap logic
	private bool aimShooted = false;
	/// <summary>
	/// Set when CheckForAimSnap locks the cannon at aimFixedAngle. Cleared when the angle is back
	/// inside the threshold while a new snap is not yet allowed.
	/// </summary>
	private bool aimFixed = false;
	private float aimFixedAngle = 0;
	/// <summary>
	/// Starts true so the first approach can snap. Cleared at each snap and set again by
	/// OnAimFingerMoved after eight drag messages.
	/// </summary>
	private bool aimMovedAfterFixed = true;
	/// <summary>
	/// Drag messages since the last snap; it must reach 8 before the lock is released.
	/// </summary>
	private int snapFingerMovedCounter = 0;
	/// <summary>
	/// The onUnfix callback given to BeginAimSnapStep, run when the player drags out of a snap.
	/// </summary>
	private System.Action onAimFingerMovedCallback;

	// Active tutorial
	private TutorialsSteps activeTutorial = TutorialsSteps.None;
	/// <summary>
	/// Incremented at the start of every PlayNextTutorialStep call, so the first call runs step 1;
	/// Clean does not reset it.
	/// </summary>
	private int tutorialStep = 0;
	
	/**
	 * Called when the script instance is being loaded.
	 */
	void Awake()
	{
		// The check only logs an error; execution continues and the subscription below is still
		// made.
		if (tutorialUi == null || tutorialInfoBg == null || tutorialInfoText == null || uiButtonsCanvasGroup == null)
		{
			Debug.LogError("TutorialManager is NOT set correctly");
		}
		// LevelToLoad is the entry point. Each handler in this load chain removes itself, so the
		// chain runs once per component instance.
		Messenger.AddListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
	}

	/// <summary>
	/// Unsubscribes the load-chain handlers plus the Tap, PowerUpSelected and StartAnimationEnded
	/// handlers before the component is destroyed.
	/// </summary>
	void OnDestroy()
	{
		Messenger.RemoveListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
		Messenger.RemoveListener<Vector3>("Tap", OnTap);
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.RemoveListener("StartAnimationEnded", OnStartAnimationEnded);
	}
		
	/// <summary>
	/// Reads the level from Level.Instance.SelectedLevel, not from its parameters, and resolves the
	/// tutorial through its codifiedIndex.
	/// </summary>
	void OnLevelToLoad(LevelData levelData, string levelName)
	{
		Messenger.RemoveListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
		this.levelData = Level.Instance.SelectedLevel;
		this.levelTutorial = Level.Instance.GetTutorialByLevel(this.levelData.codifiedIndex);

		// For these three power-up tutorials, the button row is locked as soon as the level is
		// chosen. Step 1 of each sets it interactable again with only its own button enabled.
		if (levelTutorial == Tutorials.SUPER_AIM || levelTutorial == Tutorials.BOOSTERS_PACK || levelTutorial == Tutorials.FIRE_BALL_POWERUP)
		{
			uiButtonsCanvasGroup.interactable = false;
		}		
		// LevelLoaded is subscribed only after levelTutorial is known, so OnLevelLoaded can switch
		// on it.
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	void OnLevelLoaded(Camera camera)
	{
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
		// Control is disabled for every level here, NONE included, before the tutorial kind is
		// checked.
		Messenger.Broadcast<bool>("EnableControl", false);

		if (levelTutorial == Tutorials.NONE)
		{
			Clean();
			return;
		}

		switch (this.levelTutorial)
		{
		// Above the lowest quality, HEART, HOLES and PAINT wait for a character intro: the delay
		// is that intro's delay plus a margin, SkipIntro can shorten it, and the buttons stay
		// locked meanwhile. At the lowest quality they start after 0.4 s.
		case Tutorials.HEART:
			if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
			{
				Messenger.AddListener("SkipIntro", OnSkipIntro);
                uiButtonsCanvasGroup.interactable = false;
				Invoke("LaunchTutorial", GameController.instance.introTutorial.kristoffIntroDelay + 1.4f);
			}
			else
			{
				Invoke("LaunchTutorial", 0.4f);
			}
			break;
		case Tutorials.HOLES:
			if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
			{
				Messenger.AddListener("SkipIntro", OnSkipIntro);
                uiButtonsCanvasGroup.interactable = false;
                Invoke("LaunchTutorial", GameController.instance.introTutorial.olafIntroDelay + 3.4f); // +3.4f for the extra delay
			}
			else
			{
				Invoke("LaunchTutorial", 0.4f);
			}
			break;
		case Tutorials.PAINT:
			if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
			{
				Messenger.AddListener("SkipIntro", OnSkipIntro);
                uiButtonsCanvasGroup.interactable = false;
				Invoke("LaunchTutorial", GameController.instance.introTutorial.svenIntroDelay + 1.4f);
			}
			else
			{
				Invoke("LaunchTutorial", 0.4f);
			}
			break;
		// These kinds start after a fixed 0.4 s. Every other kind, the power-up tutorials
		// included, starts in this same frame through the default branch.
		case Tutorials.INTRO:
		case Tutorials.TORCH:
		case Tutorials.BLIZZARD:
		case Tutorials.COLORED:
		case Tutorials.PULL_SNOWGIES:
			Invoke("LaunchTutorial", 0.4f);
			break;
		default:
			LaunchTutorial();
			break;
		}
	}

	/// <summary>
	/// Entry into the step machine; the first PlayNextTutorialStep call runs step 1 of the current
	/// kind.
	/// </summary>
	void LaunchTutorial()
	{
		if (this.levelTutorial != Tutorials.NONE)
		{
			SubtitlesController.instance.StopSubtitles(0);
		}
		PlayNextTutorialStep();
	}

	public static bool noRestoreControlAfterPause = false;

	/// <summary>
	/// One-shot. The pending LaunchTutorial is replaced by one 1.8 s from now. Example: a skip 1 s
	/// into a 5 s wait starts the tutorial at 2.8 s instead of 5 s.
	/// </summary>
	void OnSkipIntro()
	{
		Messenger.RemoveListener("SkipIntro", OnSkipIntro);
		CancelInvoke("LaunchTutorial");
		Invoke("LaunchTutorial", 1.8f);
	}
		
	/// <summary>
	/// Continue-button handler. With the timestamp at -2, Time.time minus it is at least 2 s, so
	/// OnTap's 0.1 s guard cannot drop this click.
	/// </summary>
	public void NextButtonClicked()
	{
		tapListenerRegisterTime = -2;
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.tutorialClick);
		// In intro step 2 the click only hides the hand cursor, prompt and background; that step
		// advances on the Shoot message, not on a click.
		if (activeTutorial == TutorialsSteps.Introduction_step_2)
		{
			instantiatedTutorial.GetComponent<IntroSecuence>().RemoveHandCursorOnShoot();
			continueButton.SetActive(false);
			tutorialInfoText.text = string.Empty;
			tutorialInfoBg.enabled = false;
		}
		else
		{
			// Every other step advances through OnTap, which also applies the same-frame check and
			// removes the Tap listener.
			OnTap(Vector3.zero);
		}
	}
		
	/// <summary>
	/// Tap handler for steps that wait on a tap. RegisterTapListener adds it and it removes itself
	/// before advancing, so each registration advances at most one step.
	/// </summary>
	void OnTap(Vector3 worldPosition)
	{
		// If there has been two taps within the same frame, ignore the outer one.
		if (lastTapNextBtnInput == Time.time)
		{
			return;	
		}
		// Take timestamp.
		lastTapNextBtnInput = Time.time;

		// The previous next button click event could trigger this same event if this is called before the timer is disabled and we listen to touches.
		if (Time.time - this.tapListenerRegisterTime < 0.1f)
		{
			// Example: registered at 5.00 s, a tap at 5.05 s returns here and keeps the listener,
			// while a tap at 5.20 s advances.
			return;
		}
		// Remove listener.
		Messenger.RemoveListener<Vector3>("Tap", OnTap);
		// Next step.
		PlayNextTutorialStep();
	}

	/**
	 * INTRO TUTORIAL
	 */
	void NewIntroTutorial()
	{
		// INTRO step 1 only locks the buttons, settings and control; everything else waits for the
		// StartAnimationEnded message.
		uiButtonsCanvasGroup.interactable = false;
		settingsButton.interactable = false;
		Messenger.Broadcast("EnableControl", false);
		Messenger.AddListener("StartAnimationEnded", OnStartAnimationEnded);
		Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_anna_elsa_animation_started");
	}

	/// <summary>
	/// One-shot continuation of intro step 1. It spawns the prefab, shows the first prompt with the
	/// cannon lifted to the foreground, turns control on with a FingerMoved/FingerUp filter, and
	/// starts counting drags in OnFingerMoved.
	/// </summary>
	void OnStartAnimationEnded() 
	{
		Messenger.RemoveListener("StartAnimationEnded", OnStartAnimationEnded);
		instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + introTutorial)) as GameObject;
		activeTutorial = TutorialsSteps.Introduction_step_1;
		continueButton.SetActive(true);		
		tutorialInfoBg.enabled = false;
		tutorialUi.SetActive(true);
		tutorialInfoText.text = Singleton<Localization>.Instance.Get("intro0_step1");
		HighlightCannon();

		Messenger.Broadcast("EnableControl", true);
		Messenger.Broadcast("FilterMessages", new string[2]{"FingerMoved", "FingerUp"}, false);
		Messenger.AddListener<Vector3>("FingerMoved", OnFingerMoved);
		Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_swipe_tutorial_displayed");
	}

	/// <summary>
	/// Called from COLORED step 3. It collects every MortalObject with isGoal, puts its
	/// SpriteRenderer at Foreground order 12 and any child particle renderer at 11 (just below the
	/// goal), then forces the goal glow.
	/// </summary>
	public void HighlightGoalsIntroTutorial()
	{
		// Get all goals
		MortalObject[] mortalObjects = FindObjectsOfType<MortalObject>();
		List<MortalObject> goals = new List<MortalObject>();
		for (int i = 0, count = mortalObjects.Length; i < count; i++)
		{
			if (mortalObjects[i].isGoal) goals.Add(mortalObjects[i]);
		}

		// Change goals sprite renderer
		introGoalRenderers = new List<SpriteRenderer>();
		introGoalGlowRenderers = new List<ParticleSystemRenderer>();
		ParticleSystemRenderer psRenderer = null;

		for (int i = 0, count = goals.Count; i < count; i++)
		{
			introGoalRenderers.Add(goals[i].GetComponent<SpriteRenderer>());
			introGoalRenderers[i].sortingLayerName = "Foreground";
			introGoalRenderers[i].sortingOrder = 12;

			psRenderer = introGoalRenderers [i].GetComponentInChildren<ParticleSystemRenderer>();
			if (psRenderer != null)
				{
					introGoalGlowRenderers.Add(psRenderer);
					psRenderer.sortingLayerName = "Foreground";
					psRenderer.sortingOrder = 11;
				}
		}
		GameController.instance.ForceGoalGlow();
	}

	/// <summary>
	/// Reverses HighlightGoalsIntroTutorial: sprites go back to Default 0 and glows to Default 1.
	/// Entries are null-checked because goals can be destroyed while lifted. The glow list is
	/// indexed with the same i and bounds-checked because it can be shorter.
	/// </summary>
	void RestoreHighlightedGoals()
	{
		if (introGoalRenderers != null)
		{
			for (int i = 0, count = introGoalRenderers.Count; i < count; i++)
			{
				if (introGoalRenderers[i] != null)
				{
					introGoalRenderers[i].sortingLayerName = "Default";
					introGoalRenderers[i].sortingOrder = 0;
					if (introGoalGlowRenderers != null && introGoalGlowRenderers.Count > i && introGoalGlowRenderers[i] != null)
					{
						introGoalGlowRenderers[i].sortingLayerName = "Default";
						introGoalGlowRenderers[i].sortingOrder = 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a Canvas with overrideSorting to scoreContainer so the score UI draws at Foreground
	/// order 3. RestoreHighlightBlocksIntroTutorial destroys that Canvas, so the two calls go in
	/// pairs.
	/// </summary>
	public void HighlightBlocksIntroTutorial()
	{
		Canvas canvas = scoreContainer.AddComponent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingLayerName = "Foreground";
		canvas.sortingOrder = 3;
	}

	/// <summary>
	/// Resets every MortalObject's renderer: a SpriteMeshRenderer gets layerId and orderInLayer 0;
	/// otherwise a SpriteRenderer, if present, gets Default order 0.
	/// </summary>
	public void RestoreHighlightBlocksIntroTutorial()
	{
		MortalObject[] mortalObjects = FindObjectsOfType<MortalObject>();
		SpriteRenderer spriteRenderer = null;
		SpriteMeshRenderer meshRenderer = null;
		for (int i = 0, count = mortalObjects.Length; i < count; i++)
		{
			meshRenderer = mortalObjects[i].GetComponent<SpriteMeshRenderer>();
			if (meshRenderer != null)
			{
				meshRenderer.layerId = 0;
				meshRenderer.orderInLayer = 0;
			}
			else
			{
				spriteRenderer = mortalObjects[i].GetComponent<SpriteRenderer>();
				if (spriteRenderer != null)
				{
					spriteRenderer.sortingLayerName = "Default";
					spriteRenderer.sortingOrder = 0;
				}
			}
			// Cleared so a renderer found on one object is never reused for the next.
			spriteRenderer = null;
			meshRenderer = null;
		}
		Destroy(scoreContainer.GetComponent<Canvas>());
	}

	/// <summary>
	/// Lifts the cannon (4), ball (5) and trajectory drawer (6) into Foreground, keeping their
	/// stacking. RestoreHighlightedCannon puts them back at Default 0, 1, 2, the same relative
	/// order.
	/// </summary>
	public void HighlightCannon()
	{
		cannonRenderer.sortingLayerName = "Foreground";
		cannonRenderer.sortingOrder = 4;
		ballSprite.sortingLayerName = "Foreground";
		ballSprite.sortingOrder = 5;
		GameController.instance.cannon.drawer.SetDrawerSortingLayerName("Foreground");
		GameController.instance.cannon.drawer.SetDrawerSortingOrder(6);
	}

	public void RestoreHighlightedCannon()
	{
		cannonRenderer.sortingLayerName = "Default";
		cannonRenderer.sortingOrder = 0;
		ballSprite.sortingLayerName = "Default";
		ballSprite.sortingOrder = 1;
		GameController.instance.cannon.drawer.SetDrawerSortingLayerName("Default");
		GameController.instance.cannon.drawer.SetDrawerSortingOrder(2);
	}

	/// <summary>
	/// Raises elsaDress by one sorting step and moves elsaObject 10 units down z.
	/// RestoreHighlightedElsa undoes exactly this offset, so each highlight needs one restore; a
	/// repeated call would stack the offsets.
	/// </summary>
	public void HighlightElsa()
	{
		elsaDress.sortingOrder++;
		Vector3 elsaPosition = elsaObject.transform.position;
		elsaPosition.z -= 10f;
		elsaObject.transform.position = elsaPosition;
	}

	public void RestoreHighlightedElsa()
	{
		elsaDress.sortingOrder--;
		Vector3 elsaPosition = elsaObject.transform.position;
		elsaPosition.z += 10f;
		elsaObject.transform.position = elsaPosition;
	}

	/// <summary>
	/// Acts only in intro step 1. Each FingerMoved message counts once: the 6th plays a cheer on
	/// elsaController, and the 12th unsubscribes and runs step 2 after 0.7 s.
	/// </summary>
	void OnFingerMoved(Vector3 fingerDelta)
	{
		if (activeTutorial == TutorialsSteps.Introduction_step_1)
		{
			fingerMovedCounter++;
			if (fingerMovedCounter == 6)
			{
				GameController.instance.elsaController.Play("Congrats1");
			}
			if (fingerMovedCounter >= 12)
			{
				Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
				Invoke("PlayNextTutorialStep", 0.7f);
			}
		}
	}

	/// <summary>
	/// Waits for the RotateRotator time on the prefab, then plays the shoot clip only if intro step
	/// 2 is still active when the wait ends.
	/// </summary>
	IEnumerator CannonShotDummyBalls()
	{
        yield return new WaitForSeconds(instantiatedTutorial.GetComponent<RotateRotator>().time);
		if (activeTutorial == TutorialsSteps.Introduction_step_2)
		{
			instantiatedTutorialAnimator.Play("Intro_Shoot");
		}
	}

	/// <summary>
	/// One-shot Shoot handler of intro step 2. It clears the prompt and cheers the tagged object if
	/// it exists, then waits for the ball to reach a hole or die; either leads through
	/// NextStepRemovingListeners to step 3.
	/// </summary>
	void OnShoot()
	{
		Messenger.RemoveListener("Shoot", OnShoot);
		instantiatedTutorial.GetComponent<IntroSecuence>().RemoveHandCursorOnShoot();
		tutorialInfoText.text = string.Empty;
		tutorialInfoBg.enabled = false;
		continueButton.SetActive(false);

		// Cheer Anna
		GameObject anna = GameObject.FindWithTag("Anna");
		if (anna != null)
		{
			anna.GetComponent<Animator>().Play("Congrats1");
		}

		Messenger.Broadcast("FilterMessages", new string[3]{"FingerMoved", "FingerUp", "Tap"}, true);
		Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		// Whichever outcome comes first advances; NextStepRemovingListeners then removes both
		// handlers, so a later one is not counted.
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_tap_tutorial_completed");
	}

	/**
	 * COLORED TUTORIAL
	 */
	void OnShootColoredTutorial() 
	{
		// Only the shot that leaves 5 balls in the cannon is tracked; other Shoot messages keep
		// the listener. Once matched, hits, holes and deaths are watched and introTime starts a
		// fallback timer, unless the game is already won.
		if (GameController.instance.cannon.RemainingBalls() == 5) 
		{
			Messenger.RemoveListener("Shoot", OnShootColoredTutorial);
			if (!GameController.instance.GameWon)
			{
				hitsCounter = 0;
				Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
				Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
				Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
				Invoke("NextStepByTime", introTime);
			}
		}
	}

	/// <summary>
	/// Fallback after introTime seconds. It advances only if the hit count is still below
	/// introRebounds, since OnObjectHit advances and cancels this timer once the count is reached.
	/// </summary>
	void NextStepByTime()
	{
		if (hitsCounter < introRebounds)
		{
			NextStepRemovingListeners();
		}
	}
	
	void OnObjectHit(CollisionableObject objectHit, Ball ball)
	{
		hitsCounter ++;
		// With introRebounds at 5, the fifth ObjectHit cancels the timer and advances.
		if (hitsCounter >= introRebounds)
		{
			CancelInvoke("NextStepByTime");
			NextStepRemovingListeners();
		}
	}
	
	void OnBallInTheHole(Hole hole, Ball ball)
	{		
		// A hole or a death ends the tracked shot early: the timer is cancelled and the step
		// advances.
		CancelInvoke("NextStepByTime");
		NextStepRemovingListeners();
	}
	
	void OnBallDied(Ball ball, bool normalDeath)
	{
		CancelInvoke("NextStepByTime");
		NextStepRemovingListeners();
	}

	/// <summary>
	/// Shared exit for the shot-watching phases of INTRO and COLORED. It removes all three
	/// handlers, then, unless the game is won, pauses physics and advances. Intro step 2 skips the
	/// pause because intro step 3 pauses physics itself. When the game is won, the tutorial does
	/// not advance.
	/// </summary>
	void NextStepRemovingListeners()
	{
		Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
		Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
		if (!GameController.instance.GameWon)
		{
			if (activeTutorial != TutorialsSteps.Introduction_step_2)
			{
				Messenger.Broadcast<bool>("PausePhysics", true);
			}
			PlayNextTutorialStep();
		}
	}

	/**
	 * SUPER AIM, BOOSTERS_PACK AND FIRE_BALL_POWERUP TUTORIAL
	 */
	void OnPowerUpSelected(PowerUpType powerUp) 
	{
		// Snowgies
		if (powerUp != PowerUpType.SNOWGIES)
		{
			// PowerUpSelected is one-shot for every power-up except SNOWGIES, which keeps the
			// listener unless the level's tutorial is SNOWGIES.
			Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		}

		if (powerUp == PowerUpType.SNOWGIES)
		{
			if (levelTutorial == Tutorials.SNOWGIES)
			{
				Invoke("ShowSnowgiesTutorial", 3.2f);		// This is very specific to the sequence and delay used after selecting Snowgies
				Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
			}
		}
		else if (powerUp == PowerUpType.BOOSTERS_PACK)
		{
			// Completes BOOSTERS_PACK: hides the fake overlay, unblocks settings and the other
			// buttons, attaches the tutorial Animator, makes the selection particles play once on
			// awake, then finishes.
			fakeBoostersPackButton.SetActive(false);
			settingsButton.interactable = true;
			
			Singleton<FTUELogsManager>.Instance.LogFTUE("_boosters_pack_activated", this.levelData);
			
			powerUpsButtonsManager.superAimButton.button.interactable = true;
			powerUpsButtonsManager.sunBlastButton.button.interactable = true;
			(powerUpsButtonsManager.fireballButton as BoostersPackPowerUpButton).blockedByTutorial = false;
			
			// The Animator is added to the button's grandparent and runs buttonsTutorialAnimator.
			// The fireball, super aim and sun blast completions use the same pattern.
			powerUpsButtonsManager.boostersPackButton.transform.parent.parent.gameObject.AddComponent<Animator>().runtimeAnimatorController = buttonsTutorialAnimator;
			ParticleSystem[] particles = powerUpsButtonsManager.boostersPackButton.selectParticles.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0, count = particles.Length; i < count; i++)
			{
				particles[i].playOnAwake = true;
				particles[i].loop = false;
			}
			
			FinalTutorialsStep();
		}
		else if (powerUp == PowerUpType.FIREBALL)
		{
			// Same completion as BOOSTERS_PACK, with the fireball button as the target and the
			// boosters pack button unblocked.
			fakeFireballButton.SetActive(false);
			settingsButton.interactable = true;
			
			Singleton<FTUELogsManager>.Instance.LogFTUE("_fireball_powerup_activated", this.levelData);
			
			powerUpsButtonsManager.superAimButton.button.interactable = true;
			powerUpsButtonsManager.sunBlastButton.button.interactable = true;
			(powerUpsButtonsManager.boostersPackButton as BoostersPackPowerUpButton).blockedByTutorial = false;
			
			powerUpsButtonsManager.fireballButton.transform.parent.parent.gameObject.AddComponent<Animator>().runtimeAnimatorController = buttonsTutorialAnimator;
			ParticleSystem[] particles = powerUpsButtonsManager.fireballButton.selectParticles.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0, count = particles.Length; i < count; i++)
			{
				particles[i].playOnAwake = true;
				particles[i].loop = false;
			}
			
			FinalTutorialsStep();
		}
		else if (powerUp == PowerUpType.SUN_BLAST)
		{
			// After SPIRAL tutorial, user press SUN_BLAST during free blizzard level
			if (activeTutorial == TutorialsSteps.Spiral)
			{
				Clean();
				return;
			}
			
			// With a white disabledColor, the button is not tinted while it is non-interactable,
			// as it is once step 1's selection locks the button row.
			ColorBlock buttonColors = powerUpsButtonsManager.sunBlastButton.button.colors;
			buttonColors.disabledColor = Color.white;
			powerUpsButtonsManager.sunBlastButton.button.colors = buttonColors;
			
			fakeSunBlastButton.SetActive(false);
			
			// In sun blast step 1, the selection dims the masked background to alpha 0.6 and moves
			// it 11 units along z. It also moves the companion 7.32 units along z and raises
			// elsaDress to order 100 after saving its order; step 4 reverses each of these. The
			// next step comes from OnBombAdded.
			if (activeTutorial == TutorialsSteps.Sun_Blast_step1)
			{
				instantiatedTutorialAnimator = instantiatedTutorial.GetComponent<Animator>();
				instantiatedTutorialAnimator.Play("Sun_Blast_3");	
				
				Color opacityColor = (powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.BackgroundColor;
				opacityColor.a = 0.6f;
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.BackgroundColor = opacityColor;
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.HideMask();
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.gameObject.SetActive(true);
				
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).opacityFromAlpha = 0.6f;
				
				Vector3 bgPosition = (powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.transform.position;
				bgPosition.z += 11f;
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.transform.position = bgPosition;
				
				Vector3 companionPosition = GameController.instance.companionController.transform.position;
				companionPosition.z += 7.32f;
				GameController.instance.companionController.transform.position = companionPosition;
				
				elsaDressSortingOrder = elsaDress.sortingOrder;
				elsaDress.sortingOrder = 100;
				
				uiButtonsCanvasGroup.interactable = false;
				tutorialUi.SetActive(false); 
				
				Singleton<FTUELogsManager>.Instance.LogFTUE("_sun_burst_activated", this.levelData);
			}
			else
			{
				// In any later sun blast step, such as after step 4 adds this listener again, a
				// selection finishes the tutorial.
				FinalTutorialsStep();
			}
		}
	}

	/// <summary>
	/// Runs 3.2 s after SNOWGIES is selected. It spawns the snowgies prefab, shifts the prompt up
	/// by 0.2 anchor units and waits for a tap; that tap runs SNOWGIES step 2, which finishes and
	/// stores the seen flag.
	/// </summary>
	void ShowSnowgiesTutorial()
	{
		activeTutorial = TutorialsSteps.Snowgies;
		tutorialInfoText.text = Singleton<Localization>.Instance.Get("snowgies_tuto_step1");
		instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + snowgiesTutorial)) as GameObject;
		MoveInYInfoText (0.2f);
		uiButtonsCanvasGroup.interactable = false;
		tutorialInfoBg.enabled = false;
		tutorialUi.SetActive(true); 
		Messenger.Broadcast("FilterMessages", new string[]{"Tap"}, true);
		RegisterTapListener();
		Singleton<FTUELogsManager>.Instance.LogFTUE("_snowgies_tutorial_displayed", this.levelData);
	}
	
	/// <summary>
	/// One-shot handler for super aim step 1. It lifts elsaObject and the cannon; hides the prefab,
	/// prompt and fake button; locks the buttons; and runs step 2 after 2.5 s. activeTutorial
	/// becomes SuperAim_step_2 here, before tutorialStep reaches 2.
	/// </summary>
	void OnSuperAimSelected()
	{
		Messenger.RemoveListener("SuperAimSelected", OnSuperAimSelected);
		HighlightElsa ();
		HighlightCannon ();
		activeTutorial = TutorialsSteps.SuperAim_step_2;
		instantiatedTutorial.SetActive(false);
		tutorialUi.SetActive(false); 
		uiButtonsCanvasGroup.interactable = false;

		fakeSuperAimButton.SetActive(false);
		
		ColorBlock buttonColors = powerUpsButtonsManager.superAimButton.button.colors;
		buttonColors.disabledColor = Color.white;
		powerUpsButtonsManager.superAimButton.button.colors = buttonColors;

		Invoke("PlayNextTutorialStep",2.5f);

		Singleton<FTUELogsManager>.Instance.LogFTUE("_super_aim_activated", this.levelData);
	}

	/// <summary>
	/// Coroutine for super aim step 2; it runs until step 3 calls StopAllCoroutines. It turns the
	/// cannon to cannonPosition, then flies a dummy ball along the drawer's points while hiding the
	/// drawn trajectory behind it.
	/// </summary>
	IEnumerator SuperAimCannonAnimation(float cannonPosition)
	{
		tutorialUi.SetActive(true);
		tutorialInfoText.text = Singleton<Localization>.Instance.Get("superaim_tuto_step1b");		
		continueButton.SetActive(true);

		RectTransform rectTransform;
		rectTransform = tutorialInfoText.gameObject.GetComponent<RectTransform>();
		if (rectTransform != null)
		{
			// Narrows the prompt text by 300 units and lifts it 30 units for this step.
			rectTransform.sizeDelta = new Vector2(-300, 0);
			rectTransform.localPosition = new Vector3(rectTransform.localPosition.x,rectTransform.localPosition.y + 30.0f,rectTransform.localPosition.z);
		}

		// Lerp over 0.7 s: at 0.35 s elapsed the rotation is halfway between the start angle and
		// cannonPosition. The SetRotation after the loop lands exactly on the target whatever the
		// last frame's time was.
		float duration = 0.7f;
		float elapsedTime = 0;
		float startingRotation = GameController.instance.cannon.rotator.localRotation.eulerAngles.z;

		// fixedDeltaTime doubles as the time per trajectory point below: timeSteps is elapsed /
		// 0.02, so the ball advances 50 points per second.
		Time.fixedDeltaTime = 0.02f;
		while (elapsedTime < duration)
		{
		    GameController.instance.cannon.SetRotation(Mathf.Lerp(startingRotation, cannonPosition, (elapsedTime / duration)));
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameController.instance.cannon.SetRotation(cannonPosition);
		CannonAnimationEnded = true;

		yield return new WaitForSeconds(0.5f);

		// Dummy ball that will follow the shot trajectory
		List<Vector3> trajectory = GameController.instance.cannon.drawer.CurrentDrawerPoints;
		GameObject ballObj = Instantiate(GameController.instance.cannon.pool.ball);
		ballObj.transform.position = new Vector3(trajectory[0].x, trajectory[0].y, - 25); // this is the z position of the destination image
		superAimDummyBall = ballObj.GetComponent<Ball>();
		// Kinematic with its collider disabled, so the ball only moves where the loop below places
		// it and does not collide.
		superAimDummyBall.RigidBody.isKinematic = true;
		superAimDummyBall.Collider.enabled = false;
		superAimDummyBall.trail.SetActive(true);
		Renderer[] particleRenderers = superAimDummyBall.GetComponentsInChildren<Renderer>();
		foreach (Renderer particleRenderer in particleRenderers)
		{
			particleRenderer.sortingLayerName = "Foreground";
			particleRenderer.sortingOrder = 4;
		}
		GameObject trail = Instantiate(Resources.Load("OnDemand/Particles/TutorialTrail")) as GameObject;
		trail.transform.SetParent(ballObj.transform);
		trail.transform.localPosition = Vector3.zero;
		// The stationary trail stays hidden until the ball is within 20 points of the end.
		GameObject trailStationary = (GameObject)Instantiate(Resources.Load("OnDemand/Particles/SnowballTrailStationary"));
        trailStationary.SetActive(false);
		trailStationary.transform.SetParent(ballObj.transform);
        trailStationary.transform.localPosition = Vector3.zero;

		// Animate ball
		int i = 1;
		// i starts at 1 and timeSteps at 0, so the first pass sees them differ and places the ball
		// on point 0.
		int timeSteps = 0;
		elapsedTime = 0;
		GameController.instance.cannon.drawer.StartOnDemandHide(false);
		GameController.instance.cannon.drawer.OnDemandHideStep(1);
		bool firstSection = true;
		bool secondSection = true;
		while (true)
		{
			if (i != timeSteps)
			{
				// The loop ends once the elapsed time maps past the last point; for example, 60
				// points at 0.02 s each end after about 1.2 s.
				if (timeSteps >= trajectory.Count)
				{
					break;
				}
				// Leave the current trail behind and start a new one after point 11 and again after point 36.
				if (timeSteps > 11 && firstSection)
				{
					firstSection = false;
					trail.transform.parent = null;
					trail = Instantiate(Resources.Load("OnDemand/Particles/TutorialTrail")) as GameObject;
					trail.transform.SetParent(ballObj.transform);
					trail.transform.localPosition = Vector3.zero;
				}
				else if (timeSteps > 36 && secondSection)
				{
					secondSection = false;
					trail.transform.parent = null;
					trail = Instantiate(Resources.Load("OnDemand/Particles/TutorialTrail")) as GameObject;
					trail.transform.SetParent(ballObj.transform);
					trail.transform.localPosition = Vector3.zero;
				}
				// Passes the drawer the number of points passed since the last move, then jumps
				// the ball to the current point; a slow frame can skip several points.
				GameController.instance.cannon.drawer.OnDemandHideStep(timeSteps - i);
				i = timeSteps > 0 ? timeSteps : 0;

				ballObj.transform.position = new Vector3(trajectory[i].x, trajectory[i].y, -25); // this is the z position of the destination image
				// With 60 points, the stationary trail appears from point 40 (40 + 20 >= 60).
				if ((i + 20) >= trajectory.Count)
				{
					trailStationary.SetActive(true);
				}
			}
			elapsedTime += Time.deltaTime;
			// Convert.ToInt32 rounds to the nearest integer, with ties going to the even one.
			timeSteps = System.Convert.ToInt32(elapsedTime / Time.fixedDeltaTime);
			yield return null;
		}
		// Hide last points
		GameController.instance.cannon.drawer.OnDemandHideStep(5);
	}

	/// <summary>
	/// In sun blast step 1, the bomb added by the selection is handed to the hand-movement helper
	/// in the prefab, and step 2 starts 1 s later.
	/// </summary>
	void OnBombAdded(GameObject newBomb)
	{
		if (activeTutorial == TutorialsSteps.Sun_Blast_step1)
		{
			TutoSunBlastHandMovement movement = instantiatedTutorial.GetComponentsInChildren<TutoSunBlastHandMovement>(true)[0];
			movement.OnBombAdded(newBomb);
			Invoke("PlayNextTutorialStep", 1.0f);
		}
	}

	/// <summary>
	/// A tap runs the target check 0.1 s later instead of right away.
	/// </summary>
	void OnBombTap(Vector3 pos)
	{
		Invoke("OnBombDragFinished", 0.1f);
	}
	
	/// <summary>
	/// Step 2 check, run on FingerUp and after a tap. A bomb within 1.5 units of the tutorial
	/// target is snapped onto it, locked against dragging and armed, and step 3 follows. Farther
	/// away, the error prompt and clip play and the step stays. With no object tagged Bomb, nothing
	/// happens.
	/// </summary>
	void OnBombDragFinished()
	{
		// Check if the bomb is in the red area
		GameObject bomb = GameObject.FindWithTag("Bomb");
		
		if (bomb != null)
		{
			Vector3 bombPosition = bomb.transform.position;
			Vector3 redAreaPosition = instantiatedTutorial.GetComponent<SunBlastTutorial>().sunBlastTutorialTarget.position;
			
			if (Vector3.Distance(bombPosition, redAreaPosition) < 1.5f)
			{
				// Move the bomb to the exact position of the pointer and explode it.
				DraggableBomb draggableBomb = bomb.GetComponent<DraggableBomb>();
				draggableBomb.MoveBombOnDemand(redAreaPosition);
				draggableBomb.EnableDrag(false);
				draggableBomb.EnableExplode(true);
				
				PlayNextTutorialStep();
			}
			else
			{
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("sunblast_2_error");
				instantiatedTutorialAnimator.Play("Sun_Blast_2_Error");
			}
		}
	}
	
	/// <summary>
	/// Sun blast step 3 ends when the bomb explodes; this runs step 4.
	/// </summary>
	void OnBombExploded()
	{
		PlayNextTutorialStep();
	}
		
	/** 
	 * SUPER AIM CANNON SNAP
	 */
	void BeginAimSnapStep(float angle, System.Action onFix, System.Action onUnfix, bool skipFirst = false)
	{
		// Starts the snap loop for the target angle and routes drags to OnAimFingerMoved. onFix
		// runs on each snap, except the first when skipFirst is set; onUnfix runs when the player
		// drags out of a snap.
		aimFixedAngle = angle;
		onAimFingerMovedCallback = onUnfix;
		StartCoroutine(CheckForAimSnap(onFix, skipFirst));
		Messenger.Broadcast("FilterMessages", new string[]{"FingerMoved"}, false);
		Messenger.AddListener<Vector3>("FingerMoved", OnAimFingerMoved);
	}
	
	IEnumerator CheckForAimSnap(System.Action onFix, bool skipFirst = false)
	{
		// The threshold adds hysteresis: it starts at 5 degrees, drops to 0 at a snap, then
		// follows the cannon's distance from the target up to 5. Example: after a snap, dragging
		// to 3 degrees away sets it to 3, then 4 (4 >= 3.3) sets 3.7, then 10 sets 5. Coming back
		// to 3 first clears aimFixed, and the next frame snaps again if aimMovedAfterFixed is set.
		float maxAngleThreshold = 5.0f;
		float angleThreshold = maxAngleThreshold;
		bool once = skipFirst;
		
		while (true) 
		{
			// The distance uses the rotator's world z Euler angle in degrees, read every frame.
			float currentAngle = Mathf.Abs(GameController.instance.cannon.rotator.rotation.eulerAngles.z - aimFixedAngle);

			// Snap only when not already snapped, not yet shot, released since the last snap, and
			// inside the threshold.
			if (!aimFixed && !aimShooted && aimMovedAfterFixed && currentAngle < angleThreshold)
			{
				// The first snap also makes the shot count: BallShot is subscribed once and
				// OnBallShotSnap advances the step.
				if (!onceFingerMoveAim)
				{
					onceFingerMoveAim = true;
					Messenger.AddListener<GameObject>("BallShot", OnBallShotSnap);
				}

				snapFingerMovedCounter = 0;
				// At zero no snap branch can fire until the cannon leaves the target and the
				// branch below widens the threshold again.
				angleThreshold = 0;
				aimFixed = true;
				aimMovedAfterFixed = false;
				Messenger.Broadcast("FilterMessages", new string[1]{"Shoot"}, true);
				
				if (SoundManager.Instance.GameSounds != null)
				{
				    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
                }

				GameController.instance.cannon.SetRotation(aimFixedAngle);
				
				// With skipFirst, the first snap skips onFix; every later snap calls it.
				if (once)
				{
					once = false;
				}
				else
				{
					onFix();
				}
				//Reactivate drawing
				if (GameController.instance.cannon.drawer != null)
				{
					GameController.instance.cannon.drawer.attenuate = false;
					if (GameController.instance.cannon.drawer.hitIndicator != null)
					{
						GameController.instance.cannon.drawer.hitIndicator.SetActive(true);
					}
				}

				// Restore control after time
				Invoke("RestoreSnapControl", 1f);
			}
			else if (currentAngle >= (angleThreshold + 0.1f*angleThreshold)) 
			{
				// Widening stays 10% of the old threshold behind the current distance and is
				// capped at maxAngleThreshold.
				angleThreshold = Mathf.Min(maxAngleThreshold, (currentAngle - 0.1f*angleThreshold));
			}
			else if (currentAngle < angleThreshold)
			{
				// Inside the threshold but not allowed to snap: the lock flag is dropped so a
				// later frame can snap once aimMovedAfterFixed is set.
				aimFixed = false;
			}
			
			// Once the ball is shot, the loop exits after this frame's checks.
			if (aimShooted) break;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Drag handler during aim snap; ignored after the shot. After six drags in total, the shot is
	/// possible even without a snap (BallShot subscribed once, filters cleared). While snapped, the
	/// cannon is pinned back to the target for seven drags; the eighth releases it, resets the
	/// counter and runs onUnfix.
	/// </summary>
	void OnAimFingerMoved(Vector3 fingerDelta) 
	{
		if (!aimShooted) 
		{
			fingerMovedCounter++;
			snapFingerMovedCounter++;
			
			if (!onceFingerMoveAim && fingerMovedCounter >= 6) 
			{
				onceFingerMoveAim = true;
				Messenger.AddListener<GameObject>("BallShot", OnBallShotSnap);
				Messenger.Broadcast("FilterMessages", new string[0], false);
			}
			
			if (!aimMovedAfterFixed)
			{
				if (snapFingerMovedCounter >= 8) 
				{
					aimMovedAfterFixed = true;
					snapFingerMovedCounter = 0;
					onAimFingerMovedCallback();
				}
				else
				{
					GameController.instance.cannon.SetRotation(aimFixedAngle);
				}
			}
		}
	}
	
	/// <summary>
	/// One-shot. It marks the shot, which stops both the snap loop and the drag handler, then
	/// advances: to super aim step 4, or to SPIRAL's finishing step.
	/// </summary>
	void OnBallShotSnap(GameObject ball)
	{
		Messenger.RemoveListener<GameObject>("BallShot", OnBallShotSnap);
		aimShooted = true;
		PlayNextTutorialStep();
	}
	
	/// <summary>
	/// Runs 1 s after a snap and clears the message filter the snap set, unless the ball has been
	/// shot by then.
	/// </summary>
	void RestoreSnapControl()
	{
		if (!aimShooted)
		{
			Messenger.Broadcast("FilterMessages", new string[0], false);
		}
	}

	/// <summary>
	/// Records the time that OnTap's 0.1 s guard compares against. TOUCH3D step 1 and sun blast
	/// step 4 add the Tap listener directly, so their guard uses the previous registration's time.
	/// </summary>
	void RegisterTapListener()
	{
		tapListenerRegisterTime = Time.time;
		Messenger.AddListener<Vector3>("Tap", OnTap);
	}

	/// <summary>
	/// Invoked 0.1 s after FinalTutorialsStep; clears every message filter and turns control on.
	/// </summary>
	void UnlockControl()
	{
		Messenger.Broadcast("FilterMessages", new string[0], false);
		Messenger.Broadcast("EnableControl", true);
	}
		
	/**
	 * Clean things up
	 */
	void Clean()
	{
		// Resets the active tutorial, destroys the prefab if any and hides the UI; tutorialStep
		// and any remaining listeners are left as they are.
		activeTutorial = TutorialsSteps.None;
		if (instantiatedTutorial != null)
		{
			Destroy(instantiatedTutorial);
		}
		tutorialUi.SetActive(false);
	}
	
	/// <summary>
	/// Shifts anchorMin and anchorMax of the prompt background and continue button by quantity, in
	/// normalized anchor units: 0.2 moves a 0.1–0.3 band to 0.3–0.5. The flag flips on every call,
	/// so a move followed by the reverse move in FinalTutorialsStep leaves it false.
	/// </summary>
	void MoveInYInfoText (float quantity) 
	{
		lastQuantity = quantity;
		tutorialInfoBg.rectTransform.anchorMin = tutorialInfoBg.rectTransform.anchorMin + new Vector2(0, quantity);
		tutorialInfoBg.rectTransform.anchorMax = tutorialInfoBg.rectTransform.anchorMax + new Vector2(0, quantity);
		(continueButton.transform as RectTransform).anchorMin = (continueButton.transform as RectTransform).anchorMin + new Vector2(0, quantity);
		(continueButton.transform as RectTransform).anchorMax = (continueButton.transform as RectTransform).anchorMax + new Vector2(0, quantity);
		resetInfoTextPosition = !resetInfoTextPosition;
	}

	/**
	 * TUTORIALS STEPS
	 */
	public void PlayNextTutorialStep() 
	{
		// Step numbers are per tutorial kind. A step number past the branches a kind defines does
		// nothing, and kinds absent from this switch, NONE included, only increment the counter.
		tutorialStep++;

		switch (this.levelTutorial) 
		{
		case Tutorials.INTRO: // Elsa and Anna
			// Step 1 only starts the opening animation; the prefab appears in
			// OnStartAnimationEnded.
			if (tutorialStep == 1) 
			{
				NewIntroTutorial();
			} 
			else if (tutorialStep == 2) 
			{
				// Step 2 follows twelve drags: the cannon highlight is removed and the
				// tap-to-shoot clip plays. Only OnShoot moves on, through the ball reaching a hole
				// or dying.
				Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
				activeTutorial = TutorialsSteps.Introduction_step_2;
				instantiatedTutorialAnimator = instantiatedTutorial.GetComponent<Animator>();
				instantiatedTutorialAnimator.Play("Tutorial_03");
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("intro0_step2");
				tutorialInfoBg.enabled = true;

				RestoreHighlightedCannon();
				
				Messenger.Broadcast("FilterMessages", new string[3]{"FingerMoved", "FingerUp", "Shoot"}, true);
				Messenger.AddListener("Shoot", OnShoot);
				Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_swipe_tutorial_completed");
				Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_tap_tutorial_displayed");
			} 
			else if (tutorialStep == 3) 
			{
				// Step 3 runs once the first shot's ball is resolved. Physics is paused, the score
				// is brought forward, masking is used above the lowest quality, and a tap on the
				// screen or the continue button advances.
				activeTutorial = TutorialsSteps.Introduction_step_3;
				IntroSecuence introSecuence = instantiatedTutorial.GetComponent<IntroSecuence>();

				introSecuence.ShowOpacity();
				introSecuence.ShowBall();
				introSecuence.MoveArrow();
				if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
				{
					introSecuence.Mask();
				}

				instantiatedTutorialAnimator.Play("Tutorial_02in");
				HighlightBlocksIntroTutorial();
				
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("intro0_step3");
				continueButton.SetActive(true);

				uiButtonsCanvasGroup.interactable = false;
				settingsButton.interactable = false;

				Messenger.Broadcast("PausePhysics", true);
				
				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, true);
				RegisterTapListener();

				Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_tap_tutorial_completed");
			} 
			else 
			{	
				// Step 4 reverses step 3 and finishes.
				RestoreHighlightBlocksIntroTutorial();
				Messenger.Broadcast("PausePhysics", false);		
				uiButtonsCanvasGroup.interactable = true;
				settingsButton.interactable = true;

				Singleton<FTUELogsManager>.Instance.LogFTUE("_level0_break_tutorial_completed");
				FinalTutorialsStep();
			}
			break;
		case Tutorials.COLORED:
			if (tutorialStep == 1) 
			{
				// Step 1 shows the colored prefab and locks the buttons and settings until a tap.
				activeTutorial = TutorialsSteps.Colored_step_1;
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + coloredTutorial)) as GameObject;

				tutorialInfoText.text = Singleton<Localization>.Instance.Get("colored_step1");

				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true);

				uiButtonsCanvasGroup.interactable = false;
				settingsButton.interactable = false; // Small bug. Pausing breaks the guiding.

				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, true);
				RegisterTapListener();

				Singleton<AnalyticsManager>.Instance.LogFTUE("_level" + levelData.codifiedIndex + "_break_tutorial_displayed");
			} 
			else if (tutorialStep == 2) 
			{
				// Step 2 unlocks the UI and waits for the tracked shot in OnShootColoredTutorial.
				// That shot's hits, hole, death or timer runs step 3 with physics paused.
				activeTutorial = TutorialsSteps.Colored_step_2;
				instantiatedTutorialAnimator = instantiatedTutorial.GetComponent<Animator>();
				instantiatedTutorialAnimator.Play("Tutorial_Colored_2");

				uiButtonsCanvasGroup.interactable = true;
				settingsButton.interactable = true;
				tutorialUi.SetActive(false);

				Messenger.Broadcast("FilterMessages", new string[0], false);
				Messenger.AddListener("Shoot", OnShootColoredTutorial);

				Singleton<AnalyticsManager>.Instance.LogFTUE("_level" + levelData.codifiedIndex + "_break_tutorial_completed");
			} 
			else if (tutorialStep == 3) 
			{
				// Step 3 lifts the goals, hides the power-ups and score and waits for a tap; step
				// 4 restores them and resumes physics.
				activeTutorial = TutorialsSteps.Colored_step_3;
				instantiatedTutorialAnimator.Play("Tutorial_Colored_3");
				HighlightGoalsIntroTutorial ();
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("intro0_reminder");
				tutorialUi.SetActive(true);
				powerUpsButtonsManager.gameObject.SetActive(false);
				scoreContainer.SetActive(false);
				settingsButton.interactable = false;
				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, false);
				RegisterTapListener();
			} 
			else 
			{		
				powerUpsButtonsManager.gameObject.SetActive(true);
				scoreContainer.SetActive(true);
				settingsButton.interactable = true;
				FinalTutorialsStep();
				RestoreHighlightedGoals ();
				Messenger.Broadcast("PausePhysics", false);
			}
			break;
		case Tutorials.SUPER_AIM:
			if (tutorialStep == 1) 
			{
				// Step 1 places the fake button over the real one and waits for SuperAimSelected.
				// Control is off and only the super aim button is enabled, marked free and
				// refreshed.
				activeTutorial = TutorialsSteps.SuperAim_step_1;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("superaim_tuto_step1");
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + superAimTutorial)) as GameObject;
				superAimTutorialUtil = instantiatedTutorial.GetComponent<SuperAimTutorial>();
				superAimTutorialUtil.SetTutorialInitialStep(powerUpsButtonsManager.superAimButton.transform);

				uiButtonsCanvasGroup.interactable = true;
				fakeSuperAimButton.SetActive(true);
				fakeSuperAimButton.transform.position = powerUpsButtonsManager.superAimButton.transform.position;
				// The world position is copied and then local z is set to 0, so the overlay
				// matches the real button's x and y at local depth 0.
				Vector3 fakeButtonPosition = fakeSuperAimButton.transform.localPosition;
				fakeButtonPosition.z = 0.0f;
				fakeSuperAimButton.transform.localPosition = fakeButtonPosition;
				(fakeSuperAimButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (powerUpsButtonsManager.superAimButton.transform as RectTransform).rect.width);
				(fakeSuperAimButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (powerUpsButtonsManager.superAimButton.transform as RectTransform).rect.height);
				powerUpsButtonsManager.EnableExclusiveSuperAim();
				continueButton.SetActive(false);
				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true); 

				Messenger.Broadcast("EnableControl", false); 
				Messenger.AddListener("SuperAimSelected", OnSuperAimSelected);

				settingsButton.interactable = false;

				powerUpsButtonsManager.superAimButton.free = true;
				powerUpsButtonsManager.superAimButton.Refresh();
				
				Singleton<FTUELogsManager>.Instance.LogFTUE("_super_aim_activation_displayed", this.levelData);
			} 
			else if (tutorialStep == 2) 
			{
				// Step 2 (2.5 s after selection) runs the cannon animation while waiting for a tap
				// or the continue button.
				instantiatedTutorial.SetActive(true);
				superAimTutorialUtil.SetTutorialIntermediateStep();
				StartCoroutine(SuperAimCannonAnimation(SUPERAIM_ANGLE));
				
				Messenger.Broadcast("EnableControl", true);
				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, false);
				RegisterTapListener();
			} 
			else if (tutorialStep == 3) 
			{
				// Step 3 stops the animation coroutine, possibly before it finished, which is why
				// CannonAnimationEnded chooses how the indicator is shown. Objects tagged
				// TrailSuperAimTutorial and the dummy ball are destroyed here.
				StopAllCoroutines();
				activeTutorial = TutorialsSteps.SuperAim_step_3;

				// Hide the “invisible cannon” dummy balls
				GameObject[] objs = GameObject.FindGameObjectsWithTag("TrailSuperAimTutorial");
				for (int i = 0; i < objs.Length; i++)
				{
					Destroy (objs [i]);
				}
				
				instantiatedTutorial.SetActive(true);

				superAimTutorialUtil.SetTutorialFinalStep();
				if (CannonAnimationEnded)
				{
					superAimTutorialUtil.DisableIndicatorInstant();
				} else {
					superAimTutorialUtil.EnableIndicator();
				}

				tutorialInfoText.text = Singleton<Localization>.Instance.Get("superaim_tuto_step2");

				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(false);
				GameController.instance.cannon.drawer.draw = true;

				GameController.instance.cannon.drawer.ShowTrajectory();

				if (superAimDummyBall != null) 
				{
					Destroy (superAimDummyBall.gameObject);
				}

				RestoreHighlightedCannon();
				RestoreHighlightedElsa();

                // Filters are cleared, then the snap loop starts with skipFirst. The first snap
                // leaves the indicator as set above; later snaps hide it and releases show it
                // again.
                Messenger.Broadcast("FilterMessages", new string[0], false);
				
				// Begin snap logic
				this.BeginAimSnapStep(SUPERAIM_ANGLE, 
				                      () => {superAimTutorialUtil.DisableIndicator();},
				                      () => {superAimTutorialUtil.EnableIndicator();},
				                      true);
			} 
			else if (tutorialStep == 4) 
			{
				// Step 4 follows the shot from OnBallShotSnap. It sets the cannon to 1 simulated
				// bounce and 3 super aim drawer steps, removes the drag listener, animates the
				// button and enables all buttons.
				GameController.instance.cannon.defaultSimulatedBounces = 1;
				GameController.instance.cannon.drawer.superAimSteps = 3;
				Singleton<FTUELogsManager>.Instance.LogFTUE("_super_aim_shot_used", this.levelData);
				settingsButton.interactable = true;
				Messenger.RemoveListener<Vector3>("FingerMoved", OnAimFingerMoved);
				powerUpsButtonsManager.superAimButton.transform.parent.parent.gameObject.AddComponent<Animator>().runtimeAnimatorController = buttonsTutorialAnimator;
				ParticleSystem[] particles = powerUpsButtonsManager.superAimButton.selectParticles.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0, count = particles.Length; i < count; i++)
				{
					particles[i].playOnAwake = true;
					particles[i].loop = false;
				}
				uiButtonsCanvasGroup.interactable = true;
				continueButton.SetActive(true);
				powerUpsButtonsManager.EnableAllButtons();
				FinalTutorialsStep();
			}
			break;
		case Tutorials.BOOSTERS_PACK:
			if (tutorialStep == 1) 
			{
				// BOOSTERS_PACK has only this step; OnPowerUpSelected finishes it. The fireball
				// button is blocked meanwhile.
				activeTutorial = TutorialsSteps.Boosters_Pack;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("airdrop_1");
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + boostersPackTutorial)) as GameObject;
				instantiatedTutorial.GetComponent<BoostersPackTutorial>().SetTutorialInitialStep(powerUpsButtonsManager.boostersPackButton.transform);
				
				uiButtonsCanvasGroup.interactable = true;
				fakeBoostersPackButton.SetActive(true);
				fakeBoostersPackButton.transform.position = powerUpsButtonsManager.boostersPackButton.transform.position;
				Vector3 fakeButtonPosition = fakeBoostersPackButton.transform.localPosition;
				fakeButtonPosition.z = 0.0f;
				fakeBoostersPackButton.transform.localPosition = fakeButtonPosition;
				(fakeBoostersPackButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (powerUpsButtonsManager.boostersPackButton.transform as RectTransform).rect.width);
				(fakeBoostersPackButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (powerUpsButtonsManager.boostersPackButton.transform as RectTransform).rect.height);
				powerUpsButtonsManager.EnableExclusiveBoostersPack();
				continueButton.SetActive(false);
				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true); 
				
				Messenger.Broadcast("EnableControl", false); 
				Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
				
				settingsButton.interactable = false;
				powerUpsButtonsManager.superAimButton.button.interactable = false;
				(powerUpsButtonsManager.fireballButton as BoostersPackPowerUpButton).blockedByTutorial = true;
				
				powerUpsButtonsManager.boostersPackButton.free = true;
				powerUpsButtonsManager.boostersPackButton.Refresh();
				
				Singleton<FTUELogsManager>.Instance.LogFTUE("_boosters_pack_activation_displayed", this.levelData);
			}
			break;
		case Tutorials.FIRE_BALL_POWERUP:
			if (tutorialStep == 1) 
			{
				// Same flow as BOOSTERS_PACK, using the fireball button, with the boosters pack
				// button blocked and the same BoostersPackTutorial helper on the prefab.
				activeTutorial = TutorialsSteps.Fireball_PowerUp;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("fireball_powerup");
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + fireballPowerupTutorial)) as GameObject;
				instantiatedTutorial.GetComponent<BoostersPackTutorial>().SetTutorialInitialStep(powerUpsButtonsManager.fireballButton.transform);
				
				uiButtonsCanvasGroup.interactable = true;
				fakeFireballButton.SetActive(true);
				fakeFireballButton.transform.position = powerUpsButtonsManager.fireballButton.transform.position;
				Vector3 fakeButtonPosition = fakeFireballButton.transform.localPosition;
				fakeButtonPosition.z = 0.0f;
				fakeFireballButton.transform.localPosition = fakeButtonPosition;
				(fakeFireballButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (powerUpsButtonsManager.fireballButton.transform as RectTransform).rect.width);
				(fakeFireballButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (powerUpsButtonsManager.fireballButton.transform as RectTransform).rect.height);
				powerUpsButtonsManager.EnableExclusiveFireball();
				continueButton.SetActive(false);
				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true); 
				
				Messenger.Broadcast("EnableControl", false);
				Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
				
				settingsButton.interactable = false;
				powerUpsButtonsManager.superAimButton.button.interactable = false;
				(powerUpsButtonsManager.boostersPackButton as BoostersPackPowerUpButton).blockedByTutorial = true;
				
				powerUpsButtonsManager.fireballButton.free = true;
				powerUpsButtonsManager.fireballButton.Refresh();
				
				Singleton<FTUELogsManager>.Instance.LogFTUE("_fireball_powerup_activation_displayed", this.levelData);
			}
			break;
		case Tutorials.SUN_BLAST:
			if (tutorialStep == 1) 
			{
				// Step 1 waits for the sun blast selection (OnPowerUpSelected) and the bomb it
				// adds (OnBombAdded), which runs step 2.
				activeTutorial = TutorialsSteps.Sun_Blast_step1;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("sunblast_1");
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + sunBlastTutorial)) as GameObject;
				instantiatedTutorial.GetComponent<SunBlastTutorial>().SetTutorialInitialStep(powerUpsButtonsManager.sunBlastButton.transform);
				
				fakeSunBlastButton.SetActive(true);
				fakeSunBlastButton.transform.position = powerUpsButtonsManager.sunBlastButton.transform.position;
				Vector3 fakeButtonPosition = fakeSunBlastButton.transform.localPosition;
				fakeButtonPosition.z = 0.0f;
				fakeSunBlastButton.transform.localPosition = fakeButtonPosition;
				(fakeSunBlastButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (powerUpsButtonsManager.sunBlastButton.transform as RectTransform).rect.width);
				(fakeSunBlastButton.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (powerUpsButtonsManager.sunBlastButton.transform as RectTransform).rect.height);
				powerUpsButtonsManager.EnableExclusiveSunBlast();
				continueButton.SetActive(false);
				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true); 
				
				Messenger.Broadcast("EnableControl", false);
				Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
				Messenger.AddListener<GameObject>("BombAdded", OnBombAdded);
				
				settingsButton.interactable = false;

				powerUpsButtonsManager.sunBlastButton.free = true;
				powerUpsButtonsManager.sunBlastButton.Refresh();
				
				Singleton<FTUELogsManager>.Instance.LogFTUE("_sun_burst_activation_displayed", this.levelData);
			} 
			else if (tutorialStep == 2) 
			{
				// Step 2 turns control on for dragging; releasing or tapping checks the bomb
				// against the target.
				activeTutorial = TutorialsSteps.Sun_Blast_step2;
				tutorialUi.SetActive(true);
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("sunblast_2");
				instantiatedTutorialAnimator.Play("Sun_Blast_2");
				
				Messenger.Broadcast("EnableControl", true); 
				Messenger.AddListener("FingerUp", OnBombDragFinished);
				Messenger.AddListener<Vector3>("Tap", OnBombTap);
			} 
			else if (tutorialStep == 3) 
			{
				// Listeners
				Messenger.RemoveListener("FingerUp", OnBombDragFinished);
				Messenger.RemoveListener<Vector3>("Tap", OnBombTap);

				// Step 3 runs once the bomb is on target, and it waits for BombExploded.
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
				
				activeTutorial = TutorialsSteps.Sun_Blast_step3;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("sunblast_3");
				instantiatedTutorialAnimator.Play("Sun_Blast_3");
				instantiatedTutorial.GetComponent<SunBlastTutorial>().MoveClic();

				Messenger.AddListener("BombExploded", OnBombExploded);
			} 
			else if (tutorialStep == 4) 
			{
				// Step 4 undoes the z offsets, opacity and dress order set at selection and
				// unblocks the other power-ups. It then waits for a tap or another sun blast
				// selection; either one finishes the tutorial.
				Messenger.RemoveListener("BombExploded", OnBombExploded);

				Vector3 bgPosition = (powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.transform.position;
				bgPosition.z -= 11f;
				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).maskedBackground.transform.position = bgPosition;

				(powerUpsButtonsManager.sunBlastButton as SunBlastPowerUpButton).opacityFromAlpha = 0;
				
				Vector3 companionPosition = GameController.instance.companionController.transform.position;
				companionPosition.z -= 7.32f;
				GameController.instance.companionController.transform.position = companionPosition;
				
				elsaDress.sortingOrder = elsaDressSortingOrder;
								
				activeTutorial = TutorialsSteps.Sun_Blast_step4;
				tutorialInfoText.text = Singleton<Localization>.Instance.Get("sunblast_4");
				uiButtonsCanvasGroup.interactable = true;
				settingsButton.interactable = true;
				tutorialInfoBg.enabled = true;
				continueButton.SetActive(true);
				
				instantiatedTutorial.GetComponent<SunBlastTutorial>().DisableClic();
				
				powerUpsButtonsManager.superAimButton.button.interactable = true;
				(powerUpsButtonsManager.boostersPackButton as BoostersPackPowerUpButton).blockedByTutorial = false;
				(powerUpsButtonsManager.fireballButton as BoostersPackPowerUpButton).blockedByTutorial = false;
				
				powerUpsButtonsManager.sunBlastButton.transform.parent.parent.gameObject.AddComponent<Animator>().runtimeAnimatorController = buttonsTutorialAnimator;
				ParticleSystem[] particles = powerUpsButtonsManager.sunBlastButton.selectParticles.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0, count = particles.Length; i < count; i++)
				{
					particles[i].playOnAwake = true;
					particles[i].loop = false;
				}
				
				Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
				
				Messenger.Broadcast("FilterMessages", new string[]{"FingerMoved", "Tap"}, false);
				Messenger.AddListener<Vector3>("Tap", OnTap);
			} 
			else 
			{		
				FinalTutorialsStep();
			}
			break;
		case Tutorials.SPIRAL:
			if (tutorialStep == 1) 
			{
				Messenger.RemoveListener("SkipIntro", OnSkipIntro);
				activeTutorial = TutorialsSteps.Spiral;
				
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + spiralTutorial)) as GameObject;
				
				
				// SPIRAL snaps without skipFirst: each snap hides the prefab and sends FingerUp,
				// and each release shows it again. The shot runs step 2, which finishes.
				BeginAimSnapStep(SPIRAL_ANGLE, 
				( () => {instantiatedTutorial.SetActive(false); Messenger.Broadcast("FingerUp");} ), 
				( () => 
				 { 
					instantiatedTutorial.SetActive(true);
				 } ),
				false);
			} 
			else 
			{	
				FinalTutorialsStep();
			}
			break;
		case Tutorials.SNOWGIES:
			if (tutorialStep == 1) 
			{
				// The SNOWGIES explanation shows only while snowgies are in play and the stored
				// flag is still 0; only then does selecting snowgies lead to ShowSnowgiesTutorial.
				if (GameController.playWithSnowgies && Singleton<SaveManager>.Instance.User.GetIntProgressPref("SnowgiesTutorial") == 0) 
				{
					Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
				}
			} 
			else
			{	
				Singleton<FTUELogsManager>.Instance.LogFTUE("_snowgies_tutorial_completed", this.levelData);
				FinalTutorialsStep();
			}
			break;
		case Tutorials.TORCH:
		case Tutorials.HEART:
		case Tutorials.HOLES:
		case Tutorials.BLIZZARD:
		case Tutorials.PAINT:
		case Tutorials.PULL_SNOWGIES:
			if (tutorialStep == 1) 
			{
				// Drops the SkipIntro subscription that OnLevelLoaded makes for HEART, HOLES and
				// PAINT, in case the intro was not skipped.
				Messenger.RemoveListener("SkipIntro", OnSkipIntro);

				switch (levelTutorial)
				{
				case Tutorials.TORCH:
					activeTutorial = TutorialsSteps.Torch;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("torch_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + torchTutorial)) as GameObject;
					Singleton<FTUELogsManager>.Instance.LogFTUE("_torch_tutorial_displayed", this.levelData);
					break;
				case Tutorials.HEART:
					activeTutorial = TutorialsSteps.Heart;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("heart_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + heartTutorial)) as GameObject;
					Singleton<FTUELogsManager>.Instance.LogFTUE("_trollgem_tutorial_displayed", this.levelData);
					break;
				case Tutorials.HOLES:
					activeTutorial = TutorialsSteps.Holes;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("holes_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + holesTutorial)) as GameObject;
					break;
				case Tutorials.BLIZZARD:
					activeTutorial = TutorialsSteps.Blizzard_step_1;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("blizzard_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + fightBlizzardTutorial)) as GameObject;
					break;
				case Tutorials.PAINT:
					activeTutorial = TutorialsSteps.Paint_step_1;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("paint_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + paintTutorial)) as GameObject;
					break;
				case Tutorials.PULL_SNOWGIES:
					activeTutorial = TutorialsSteps.Pull_Snowgies_1;
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("pull_snowgies_tuto_step1");
					instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + pullSnowgiesTutorial)) as GameObject;
					break;
				}

				// Every kind in this group then locks the buttons and waits for a tap.
				uiButtonsCanvasGroup.interactable = false;
				tutorialInfoBg.enabled = false;
				tutorialUi.SetActive(true);
				Messenger.Broadcast("FilterMessages", new string[]{"Tap"}, true);
				RegisterTapListener();
			} 
			else if (tutorialStep == 2) 
			{
				// BLIZZARD has a second prompt: the out clip plays, the second text shows and
				// child 10 of the prefab is activated. Another tap then leads to step 3, which
				// broadcasts BlizzardTutorialEnd; the other kinds finish at step 2.
				if (levelTutorial == Tutorials.BLIZZARD)
				{
					activeTutorial = TutorialsSteps.Blizzard_step_2;
					instantiatedTutorialAnimator = instantiatedTutorial.GetComponent<Animator>();
					instantiatedTutorialAnimator.Play("Tutorial_Snow_normal_out");
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("blizzard_tuto_step2");
					instantiatedTutorial.transform.GetChild(10).gameObject.SetActive(true);
					RegisterTapListener();
				}
				else
				{
					switch (this.activeTutorial)
					{
					    case TutorialsSteps.Heart:
						    Singleton<FTUELogsManager>.Instance.LogFTUE("_trollgem_tutorial_completed", this.levelData);
						    break;
					    case TutorialsSteps.Torch:
						    Singleton<FTUELogsManager>.Instance.LogFTUE("_torch_tutorial_completed", this.levelData);
						    break;
					}
					FinalTutorialsStep();
				}
			} 
			else
			{	
				Messenger.Broadcast("BlizzardTutorialEnd");
				FinalTutorialsStep();
			}
			break;
		case Tutorials.SCORE_MULTIPLIER: // No clic tutorials or with normal clic
		case Tutorials.GROWING_BALL:
		case Tutorials.DOUBLE_BALL:
		case Tutorials.FIRE_BALL:
		case Tutorials.SHOCK_WAVE:
			if (tutorialStep == 1) 
			{
				// FirstBoostersTutorialsStep shows the prefab and registers the tap listener; that
				// tap runs step 2.
				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, false);
				Invoke("FirstBoostersTutorialsStep", 1.1f);	// 1.1f used to delay booster popover, so that there is no overlap with HowToHowTo.
			} 
			else if (tutorialStep == 2) 
			{
				// Step 2 plays each kind's out clip and fills its text with a value from
				// specialShotsManager; for example, growing_tuto_step3 gets
				// FloorToInt(timeColossalBall), so 7.9 becomes 7. SHOCK_WAVE has no second prompt:
				// it finishes here and registers no tap.
				instantiatedTutorialAnimator = instantiatedTutorial.GetComponent<Animator>();
				
				switch (this.levelTutorial) 
				{
				case Tutorials.DOUBLE_BALL:
					instantiatedTutorialAnimator.Play("Tutorial_Doubleball_Out");
					tutorialInfoText.text = string.Format(Singleton<Localization>.Instance.Get("doubleball_tuto_step3"),GameController.instance.specialShotsManager.hitsCrackCeiling);
					break;
				case Tutorials.FIRE_BALL:
					instantiatedTutorialAnimator.Play("Tutorial_Fireball_Out");
					tutorialInfoText.text = Singleton<Localization>.Instance.Get("fireball_tuto_step3");
					break;
				case Tutorials.GROWING_BALL:
					instantiatedTutorialAnimator.Play("Tutorial_Growingball_Out");
					tutorialInfoText.text = string.Format(Singleton<Localization>.Instance.Get("growing_tuto_step3"),Mathf.FloorToInt(GameController.instance.specialShotsManager.timeColossalBall));
					break;
				case Tutorials.SCORE_MULTIPLIER:
					instantiatedTutorialAnimator.Play("Tutorial_ScoreMultiplier_Out");
					tutorialInfoText.text = string.Format(Singleton<Localization>.Instance.Get("score_tuto_step3"),GameController.instance.specialShotsManager.hitsScoreMultiplier);
					break;
				case Tutorials.SHOCK_WAVE:
					FinalTutorialsStep();
					break;
				}

				if (levelTutorial != Tutorials.SHOCK_WAVE) 
				{
					RegisterTapListener();
				}

				switch (levelTutorial)
				{
				case Tutorials.DOUBLE_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_double_howto_tutorial_displayed", this.levelData);
					break;
				case Tutorials.FIRE_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_fireball_howto_tutorial_displayed", this.levelData);
					break;
				case Tutorials.GROWING_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_growing_howto_tutorial_displayed", this.levelData);
					break;
				case Tutorials.SCORE_MULTIPLIER:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_multiplier_howto_tutorial_displayed", this.levelData);
					break;
				case Tutorials.SHOCK_WAVE:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_shockwave_hit_tutorial_completed", this.levelData);
					break;
				}
			} 
			else 
			{	
				// Step 3 finishes and logs completion; SHOCK_WAVE never reaches it.
				FinalTutorialsStep();

				switch (levelTutorial)
				{
				case Tutorials.DOUBLE_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_double_howto_tutorial_completed", this.levelData);
					break;
				case Tutorials.FIRE_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_fireball_howto_tutorial_completed", this.levelData);
					break;
				case Tutorials.GROWING_BALL:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_growing_howto_tutorial_completed", this.levelData);
					break;
				case Tutorials.SCORE_MULTIPLIER:
					Singleton<FTUELogsManager>.Instance.LogFTUE("_multiplier_howto_tutorial_completed", this.levelData);
					break;
				}
			}
			break;
		case Tutorials.TOUCH3D: // OTHER
			if (tutorialStep == 1) 
			{
				// TOUCH3D waits for one tap, then clears filters, hides the popover and finishes.
				Messenger.Broadcast("FilterMessages", new string[1]{"Tap"}, true);
				Messenger.AddListener<Vector3>("Tap", OnTap);
				instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + touch3DTutorial)) as GameObject;
			} 
			else 
			{	
				Messenger.Broadcast("FilterMessages", new string[0], false);
				instantiatedTutorial.GetComponent<Touch3DTutorial>().HideTouch3DPopover();
				FinalTutorialsStep();
			}
			break;
		}
	}

	/// <summary>
	/// Shared ending for every tutorial. It removes the Tap handler, undoes a pending prompt shift,
	/// unlocks control 0.1 s later, enables the button row, then calls Clean. For snowgies it also
	/// stores the seen flag, saves the user and broadcasts SnowgiesTutorialFinished.
	/// </summary>
	void FinalTutorialsStep()
	{
		Messenger.RemoveListener<Vector3>("Tap", OnTap);
		if (this.resetInfoTextPosition) 
		{
			MoveInYInfoText (- this.lastQuantity);
		}

		Invoke("UnlockControl", 0.1f); 
		uiButtonsCanvasGroup.interactable = true;
		powerUpsButtonsManager.EnableAllButtons();

		if (activeTutorial == TutorialsSteps.Snowgies)
		{
			// player has watched the snowgies explanation, not more than once.
			Singleton<SaveManager>.Instance.User.SetIntProgressPref("SnowgiesTutorial", 1);
			Singleton<SaveManager>.Instance.SaveUser();
			Messenger.Broadcast("SnowgiesTutorialFinished");
		}
		
		Clean();
	}

	/// <summary>
	/// Runs 1.1 s after step 1 of the no-click tutorials. It spawns the kind's prefab and text,
	/// locks the buttons, logs, and waits for a tap.
	/// </summary>
	void FirstBoostersTutorialsStep() 
	{
		switch (this.levelTutorial) 
		{
		case Tutorials.DOUBLE_BALL:
			instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + doubleBallTutorial)) as GameObject;
			tutorialInfoText.text = Singleton<Localization>.Instance.Get("doubleball_tuto_step2");
			break;
		case Tutorials.FIRE_BALL:
			instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + fireBallTutorial)) as GameObject;
			tutorialInfoText.text = Singleton<Localization>.Instance.Get("fireball_tuto_step2");
			break;
		case Tutorials.GROWING_BALL:
			instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + growingBallTutorial)) as GameObject;
			tutorialInfoText.text = Singleton<Localization>.Instance.Get("growing_tuto_step2");
			break;
		case Tutorials.SCORE_MULTIPLIER:
			instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + scoreMultiplierTutorial)) as GameObject;
			tutorialInfoText.text = Singleton<Localization>.Instance.Get("score_tuto_step2");
			break;
		case Tutorials.SHOCK_WAVE:
			instantiatedTutorial = Instantiate(Resources.Load("OnDemand/Game/Tutorial/" + shockwaveTutorial)) as GameObject;
			tutorialInfoText.text = Singleton<Localization>.Instance.Get("shockwave_tuto_step2");
			break;
		}

		tutorialInfoBg.enabled = false;
		tutorialUi.SetActive(true);
		uiButtonsCanvasGroup.interactable = false;

		switch (levelTutorial)
		{
		case Tutorials.DOUBLE_BALL:
			Singleton<FTUELogsManager>.Instance.LogFTUE("_double_hit_tutorial_displayed", this.levelData);
			break;
		case Tutorials.FIRE_BALL:
			Singleton<FTUELogsManager>.Instance.LogFTUE("_fireball_hit_tutorial_displayed", this.levelData);
			break;
		case Tutorials.GROWING_BALL:
			Singleton<FTUELogsManager>.Instance.LogFTUE("_growing_hit_tutorial_displayed", this.levelData);
			break;
		case Tutorials.SCORE_MULTIPLIER:
			Singleton<FTUELogsManager>.Instance.LogFTUE("_multiplier_hit_tutorial_displayed", this.levelData);
			break;
		case Tutorials.SHOCK_WAVE:
			Singleton<FTUELogsManager>.Instance.LogFTUE("_shockwave_hit_tutorial_displayed", this.levelData);
			break;
		}

		RegisterTapListener();
	}
}
