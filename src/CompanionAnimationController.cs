/*
 * Companion variant that replaces the animator controller from Resources in Awake, hands its
 * animator to the intro tutorial in Start, and reacts to power-up selection. The swap must come
 * after base.Awake, which fetches the animator it writes to.
 */
using UnityEngine;

public class CompanionAnimationController : CharacterAnimationController
{
	private float wowTime;

	protected override void Awake()
	{
		base.Awake();
		// Only Anna, Kristoff and Olaf get a controller here; other characters keep the one
		// already on the animator.
		if(character == Character.ANNA || character == Character.KRISTOFF || character == Character.OLAF)
		{
			RuntimeAnimatorController randomController = null;
			Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

			// In a HEART, HOLES or PAINT tutorial level, Anna always loads her tutorial intro and
			// Olaf his holes intro, while Kristoff's controller depends on which of the three it
			// is.
			if(tutorial == Tutorials.HEART || tutorial == Tutorials.HOLES || tutorial == Tutorials.PAINT)
			{
				switch (character)
				{
					case Character.ANNA:
						randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Anna_With_Tutorial_Intro");
					break;
					case Character.KRISTOFF:
						// For a KRISTOFF tutorial other than HEART or PAINT, the normal
						// controller is used.
						if(tutorial == Tutorials.HEART)
							randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Kristoff_With_Heart_Intro");
						else if(tutorial == Tutorials.PAINT)
							randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Kristoff_With_Sven_Intro");
						else
							randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Kristoff_AnimationController");
					break;
					case Character.OLAF:
						randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Olaf_With_Holes_Intro");
					break;
				}
			}
			else
			{
				switch (character)
				{
					case Character.ANNA:
						randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Anna_AnimationController");
					break;
					case Character.KRISTOFF:
						randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Kristoff_AnimationController");
					break;
					case Character.OLAF:
						randomController = Resources.Load<RuntimeAnimatorController>("OnDemand/Controllers/Olaf_AnimationController");
					break;
				}
			}

			// If the Resources path does not exist, Load returns null and that null is assigned.
			_animator.runtimeAnimatorController = randomController;
		}
	}

	protected override void Start() 
	{
		base.Start();
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		// Gives the animator and character to the intro tutorial; GameController.instance must
		// exist by now.
		GameController.instance.introTutorial.CharacterLoaded(_animator, this.character);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
	}

	/// <summary>
	/// Reacts at most once per 20 seconds and never for snowgies; because wowTime starts at 0,
	/// nothing happens until Time.time passes 20.
	/// </summary>
	private void OnPowerUpSelected(PowerUpType powerUp)
	{
		if(Time.time - wowTime > 20f)
			if (powerUp != PowerUpType.SNOWGIES)
			{
				wowTime = Time.time;
				Invoke("DoImpressed", 0.25f);
			}
	}

	private void DoImpressed()
	{
		_animator.SetTrigger("PowerUp");
	}

	public void IntroAnimLoaded()
	{

	}
}
