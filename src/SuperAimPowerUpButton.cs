/*
 * Drives the super aim power-up button through Messenger events. Selecting it scales the button up
 * and broadcasts "SuperAimSelected". The next ball shot while it is active counts it as used, and
 * a level load refreshes it.
 */
using UnityEngine;
using ElmeNex.Core;

public class SuperAimPowerUpButton : PowerUpButton {
	protected override void Start()
	{
		base.Start();
		Messenger.AddListener<GameObject>("BallShot",OnBallShot);
		Messenger.AddListener<string>("TravelParticleArrived", OnTravelParticleArrived);
		Messenger.AddListener<Camera>("LevelLoaded",OnLevelLoaded);
		
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		Messenger.RemoveListener<GameObject>("BallShot",OnBallShot);
		Messenger.RemoveListener<string>("TravelParticleArrived", OnTravelParticleArrived);
		Messenger.RemoveListener<Camera>("LevelLoaded",OnLevelLoaded);
	}
	
	private void OnBallShot(GameObject ball)
	{
		if(this.active)
		{
			OnPowerUpUsed(this.powerUpType);
			ScaleDown();
		}
	}

	void OnTravelParticleArrived(string particleInfo)
	{
		// When a "Magic" travel particle arrives while the button is active, the power-up is
		// announced as selected again and the shared one-button flag is cleared.
		if(particleInfo == "Magic" && this.active)
		{
			Messenger.Broadcast<PowerUpType>("PowerUpSelected",this.powerUpType);
			PowerUpButton.oneButtonActiveAtThisTime = false;
		}
	}

	protected override void PowerUpSelected()
	{
		base.PowerUpSelected();
		if(this.IsAvailable)
		{
			ScaleUp();
			Messenger.Broadcast("SuperAimSelected");
			// The sound plays only when the game sound set is loaded.
			if(SoundManager.Instance.GameSounds != null)
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.superAimPowerUp);
		}
	}

	void OnLevelLoaded(Camera mainCamera)
	{
		this.Refresh();
	}
}
