/*
 * Handles a falling flame drop that ignores its source object and bombs. On contact with anything
 * else, it hits score-multiplier and shock-wave boosters, melts meltables and reports the melt for
 * its parent fireball, and paints canvas objects if it carries a color. It then deactivates
 * itself, with burn particles after a melt and extinguish particles otherwise. The drop also
 * follows the physics-pause messages, and the UNDO power-up makes it disappear.
 */
using UnityEngine;

public class FlameDrop : MonoBehaviour {

	public GameObject toIgnore;

	public GameObject extinguishParticles;
	public GameObject burnParticles;
	public GameObject flameParticles;

	public PaintColor? paintedColor;

	public Ball parentFireball;

	private float startTime;

	// Use this for initialization
	void Start () {
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
		startTime = Time.time;
	}

	void OnDestroy(){
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected",  OnPowerUpSelected);
		Messenger.RemoveListener<bool>("PausePhysics",  OnPausePhysics);
	}

	public void OnPausePhysics(bool pause) {
		// Making the body kinematic stops gravity and forces from moving it while physics is
		// paused.
		GetComponent<Rigidbody2D>().isKinematic = pause;
	}

	protected void OnPowerUpSelected(PowerUpType powerUp) {
		if (powerUp == PowerUpType.UNDO) {
			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (other.gameObject != toIgnore && !other.CompareTag("Bomb")) {
			bool extinguished = true;
			BoosterObject booster = other.GetComponent<BoosterObject>();
			if (booster != null)
			{
				if (booster is ScoreMultiplierObject || booster is ShockWaveObject)
				{
					booster.Hit(null, Vector2.zero, Vector2.zero, 0);
				}
			}

			Meltable meltable = other.GetComponent<Meltable>();
			if (meltable != null) {
				meltable.Melt(2, false);
				// Message the Ball script to melt things on impact
				if(parentFireball != null) {
					Messenger.Broadcast("CoverMelted", parentFireball, meltable.gameObject);
				}
				// A melt counts as a burn, so the burn particles are used instead of the
				// extinguish ones.
				extinguished = false;
			}

			if (paintedColor != null) {
				CanvasObject ccPaintable = other.GetComponent<CanvasObject>();
				if (ccPaintable != null) {
					ccPaintable.Paint((PaintColor) paintedColor);
				}
			}

			Die(extinguished);
		}
	}

	private void Die(bool extinguished) {
		// No particles are spawned in the first 0.2 seconds, so a drop that touches something as
		// soon as it spawns just vanishes.
		if (Time.time - startTime > 0.2f) {
			if (extinguished) {
				GameObject ext = Instantiate(extinguishParticles) as GameObject;
				ext.transform.position = transform.position;
			} else {
				GameObject par = Instantiate(burnParticles) as GameObject;
				par.transform.position = transform.position;	
			}
		}
		
		// The drop is deactivated, not destroyed, so its OnDestroy listener removal does not run
		// here.
		gameObject.SetActive(false);
	}
}
