/*
 * Drives one character's animator and its magic effects. Awake picks a RuntimeAnimatorController
 * from the current level's tutorial, Start subscribes to messenger events and OnDestroy
 * unsubscribes, and power-up selections become animator triggers through the DoPowerUp coroutine.
 * The public parameterless methods are called as animation events to spawn, launch or hide effect
 * objects. _superAimMagicInstance is shared: OnSuperAimSelected or LaunchMagicIntroSecuence2
 * create it, and LaunchMagic or LaunchMagicIntroSecuence3 detach it, hand it to a TravelParticle
 * and clear it, so a launch must follow a create.
 */
using UnityEngine;

using System.Collections;

public class ElsaAnimationController : CharacterAnimationController 
{
	public GameObject magic;
	public GameObject superAimMagic;
	public GameObject introMagic;
	public ParticleSystem undoMagic;
	public Transform magicParent;
	public Transform magicDestination;
	public Vector3 magicLocalPosition;
	public ParticleSystem powerUpActivationParticles;
	
	private GameObject _magicInstance;
	private GameObject _superAimMagicInstance;
	
	
	/// MONOBEHAVIOUR FUNCTIONS ///
	
	protected override void Awake()
	{
		base.Awake();
		
		RuntimeAnimatorController controller = null;
		
		Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		// Only INTRO, HEART and HOLES get a tutorial controller; every other value, NONE included,
		// takes the else branch and gets the default controller.
		if (tutorial != Tutorials.NONE && (tutorial == Tutorials.INTRO || tutorial == Tutorials.HEART || tutorial == Tutorials.HOLES))
		{
			switch(tutorial)
			{
				case Tutorials.INTRO:
					controller = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Elsa_With_Tutorial_Intro");
					break;
				
				case Tutorials.HEART:
					controller = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Elsa_With_Kristoff_Intro");
					break;
				
				case Tutorials.HOLES:
					controller = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Elsa_With_Olaf_Intro");
					break;
			}
		}
		else
		{
			controller = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Elsa_AnimationController");
		}
		
		_animator.runtimeAnimatorController = controller;
	}
	
	protected override void Start()
	{
		base.Start();
		
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.AddListener("SuperAimSelected", OnSuperAimSelected);
		Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
		
		this.introTutorial.CharacterLoaded(this._animator, Character.ELSA);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// Removing the same handlers that Start added keeps the messenger from calling back into a
		// destroyed object.
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.RemoveListener("SuperAimSelected", OnSuperAimSelected);
		Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
	}
	
	
	/// CALLBACKS ///
	
	private void OnPowerUpSelected(PowerUpType powerUp)
	{
		switch(powerUp)
		{
			// Nothing happens here for super aim; its effect and trigger come from the separate
			// "SuperAimSelected" message.
			case PowerUpType.SUPER_AIM:
				{
					break;
				}
			
			case PowerUpType.UNDO:
				{
					StartCoroutine(DoPowerUp("Undo", delegate()
					{
					}));
					break;
				}
			
			case PowerUpType.SNOWGIES:
				{
					StartCoroutine(DoPowerUp("Snowgies", delegate
					{
					}));
					break;
				}
			
			case PowerUpType.SUN_BLAST:
				{
					StartCoroutine(DoPowerUp("Sunblast", delegate
					{
						if (SoundManager.Instance.GameSounds != null)
						{
							SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.sunBlastCreation);
						}
					}));
					break;
				}
		}
	}

	private void OnSuperAimSelected()
	{
		// An effect that was created but never launched is destroyed first, so at most one is
		// held.
		if (_superAimMagicInstance != null)
		{
			Destroy(_superAimMagicInstance);
		}
		
		_superAimMagicInstance = Instantiate(superAimMagic);
		_superAimMagicInstance.transform.SetParent(magicParent);
		_superAimMagicInstance.transform.localPosition = magicLocalPosition;
		
		StartCoroutine(DoPowerUp("SuperAim", delegate
		{
		}));
	}
	
	private void OnAnimationEnded(Animator animator, AnimatorStateInfo info)
	{
		// Every animator's end message arrives here; only the "ElsaMagicOut" state destroys that
		// animator's object, which is how an instance told "Out" by HideMagic is finally removed.
		if (info.IsName("ElsaMagicOut"))
		{
			Destroy(animator.gameObject);
		}
	}
	
	
	/// COROUTINES ///
	
	public IEnumerator DoPowerUp(string animation, System.Action callback, float callbackDelay = 0f, float startDelay = 0f)
	{
		// Even with the default 0 this still yields, so the trigger is set no earlier than a later
		// frame.
		yield return new WaitForSeconds(startDelay);
		
		powerUpActivationParticles.Play();
		
		// The match ignores case, so "snowgies" also counts; in holes mode only the trigger is
		// skipped, while the particles still play and the callback still runs.
		if (string.Compare(animation, "Snowgies", System.StringComparison.InvariantCultureIgnoreCase) == 0 && GameController.instance.gameMode is GameModeHoles) {
			// Do nothing.
		} else {
			this._animator.SetTrigger(animation);
		}
		
		// With a delay of 0 the callback runs in the same frame as the trigger.
		if (callbackDelay != 0)
		{
			yield return new WaitForSeconds(callbackDelay);
		}
		
		callback();
	}
	
	
	/// ANIMATION EVENTS ///
	
	public void ShowMagic()
	{
		// Keeps at most one ambient magic instance, and none once the game is won.
		if (_magicInstance == null && !GameController.instance.GameWon)
		{
			_magicInstance = Instantiate(magic);
			_magicInstance.transform.SetParent(transform.parent);
			_magicInstance.GetComponent<Animator>().Play("ElsaMagicIntro", 0, 0.01f);
		}
	}
	
	public void HideMagic()
	{
		if (_magicInstance != null)
		{
			_magicInstance.GetComponent<Animator>().SetTrigger("Out");
			// The reference is cleared at once, so ShowMagic can spawn a new instance while the
			// old one plays its exit and waits for OnAnimationEnded.
			_magicInstance = null;
		}
	}
	
	public void LaunchMagic()
	{
		// Unparenting lets the effect travel in world space, independent of the character.
		_superAimMagicInstance.transform.SetParent(null);
		_superAimMagicInstance.GetComponent<TravelParticle>().destination = magicDestination;
		_superAimMagicInstance = null;
	}

	public void LaunchMagicIntroSecuence1() 
	{
		powerUpActivationParticles.Play ();
	}

	public void LaunchMagicIntroSecuence2() 
	{
		// The intro effect is stored in the super-aim field so LaunchMagicIntroSecuence3 can
		// launch it; any instance already held is overwritten without being destroyed.
		_superAimMagicInstance = Instantiate(introMagic);
		_superAimMagicInstance.transform.SetParent(magicParent);
		_superAimMagicInstance.transform.localPosition = magicLocalPosition;

	}


	public void LaunchMagicIntroSecuence3() 
	{
		_superAimMagicInstance.transform.SetParent(null);
		_superAimMagicInstance.GetComponent<TravelParticle>().destination = magicDestination;
		_superAimMagicInstance = null;
	}
	
	public void ShowUndoMagic()
	{
		if (undoMagic != null)
		{
			undoMagic.Play();
		}
	}
	
	public void ShowBoard()
	{
		this.introTutorial.ElsaShowBoard();		
	}
	
	public void ShowCannon()
	{
		this.introTutorial.ElsaShowCannon();		
	}

	public void HideBands()
	{
		this.introTutorial.ElsaHideBands();		
	}

    public void SneezeHoles(System.Action callback = null)
    {
        // With a callback, the state plays and the callback fires one second later; without one,
        // the state just plays.
        if (callback != null)
            StartCoroutine(_Sneeze(callback));
        else
            _animator.Play("Snowgies");
    }

    private IEnumerator _Sneeze(System.Action callback)
    {
        this._animator.Play("Snowgies");
        yield return new WaitForSeconds(1f);
        callback();
    }

    public void Sneeze()
    {
        // Going through DoPowerUp plays the activation particles and applies its holes-mode rule
        // to the trigger.
        StartCoroutine(DoPowerUp("Snowgies", () => { }));
    }
}
