/*
 * Runs the sun blast power-up. Selecting it plays particles, takes focus from the cannon and,
 * after a delay, spawns a draggable bomb under a circular mask that dims the rest of the screen. A
 * "BombExploded" message while the button is active counts the power-up as used. Deactivate
 * removes the bomb and the mask and gives focus back to the cannon.
 */
using UnityEngine;
using System.Collections;

public class SunBlastPowerUpButton : PowerUpButton 
{
	public GameObject draggableBombPrefab;
	public Transform bombSpawnPoint;
	public Vector2 maskSize = new Vector2(.8f, .8f);
	public MaskedBackground maskedBackground;
	public GameObject particles;
	public float showBombDelay = 1.2f;
	public float opacityFromAlpha;
	public float opacityToAlpha = .6f;

	DraggableBomb bombSpawned;

	int bombTutorialCounter = 0;

	protected override void Start()
	{
		base.Start();
		Messenger.AddListener("BombExploded",OnBombExploded);

		float bombRadius = draggableBombPrefab.GetComponent<CircleCollider2D>().radius / 1.8f;
		// LerpUnclamped from zero scales the mask by the collider radius divided by 1.8: a radius
		// of 0.9 gives 0.5, so the default 0.8 by 0.8 mask becomes 0.4 by 0.4.
		maskSize = Vector2.LerpUnclamped(Vector3.zero, maskSize, bombRadius);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Messenger.RemoveListener("BombExploded",OnBombExploded);
	}

	protected override void PowerUpSelected()
	{
		base.PowerUpSelected();
		if(this.IsAvailable)
		{
			Instantiate(particles);
			Messenger.Broadcast<bool>("CannonLoseFocus",true);
			ScaleUp();
			Invoke("ShowBomb",showBombDelay);
			// Stays false through the delay before ShowBomb and is set back to true once the bomb
			// exists.
			this.deactivable = false;
		}
	}

	void ShowBomb()
	{
		GameObject tempBomb = Instantiate(draggableBombPrefab);
		tempBomb.transform.position = this.bombSpawnPoint.position;
		this.bombSpawned = tempBomb.GetComponent<DraggableBomb>();
		this.bombSpawned.maskedBackground = this.maskedBackground;
		
		Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		this.bombTutorialCounter ++;
		// The counter goes up with every bomb shown, so on the sun blast tutorial level only the
		// first bomb is kept from exploding.
		if(tutorial == Tutorials.SUN_BLAST && this.bombTutorialCounter == 1)
		{
			this.bombSpawned.enableExplode = false;
		}
		Messenger.Broadcast<GameObject>("BombAdded",tempBomb);
		
		this.maskedBackground.SetConfiguration(tempBomb.transform.position,MaskedBackground.MaskShape.CIRCLE,this.maskSize);
		
		StartCoroutine(AnimateOpacity(this.opacityFromAlpha, this.opacityToAlpha,.5f));
		this.deactivable = true;
	}
	
	protected override void Deactivate()
	{
		base.Deactivate();
		if(this.bombSpawned != null)
			this.bombSpawned.Deactivate();
		Messenger.Broadcast<bool>("CannonLoseFocus",false);
		this.maskedBackground.gameObject.SetActive(false);
		ScaleDown();
	}
	
	public void Explode()
	{
		Debug.LogError("EXPLODE!!");
	}
	
	void OnBombExploded()
	{
		if(this.active)
			OnPowerUpUsed(this.powerUpType);
	}
	
	IEnumerator AnimateOpacity(float fromAlpha, float toAlpha, float animationTime)
	{
		float elapsedTime = 0f;
		Color startColor = this.maskedBackground.BackgroundColor;
		// The starting alpha is written before the background is activated, so it appears at the
		// from value rather than at its previous alpha.
		startColor.a = fromAlpha;
		this.maskedBackground.BackgroundColor = startColor;
		this.maskedBackground.gameObject.SetActive(true);
		while(elapsedTime < animationTime)
		{
			yield return null;
			Color color = this.maskedBackground.BackgroundColor;
			color.a = Mathf.Lerp(fromAlpha,toAlpha,elapsedTime/animationTime);
			this.maskedBackground.BackgroundColor = color;
			elapsedTime += Time.deltaTime;
		}
	}
}
