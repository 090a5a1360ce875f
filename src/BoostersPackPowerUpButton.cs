/*
 * Turns one power-up use into booster tiles that burst from a point and fly into the cannon's
 * normal balls, each landing turning one normal ball into a booster ball. OnTap shuffles the
 * booster list and passes it to AnimateTiles, which starts one AnimateTile coroutine per tile.
 * animationsPending counts tiles still flying. While it is above zero, taps are ignored and the
 * button stays disabled. The last tile to land calls Refresh, which is also run by the messenger
 * events subscribed in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BoostersPackPowerUpButton : PowerUpButton
{
	protected const float minX = -6.17f;

	protected const float maxX = 5.96f;

	public Vector2 maskSize = new Vector2(2.46f, 2.08f);

	public int boostersCount = 4;

	public TileToBooster tileToBooster;

	public AnimationCurve explosionCurve;

	public AnimationCurve dampingCurve;

	public float attractionDelay = 1f;

	public GameObject board;

	public GameObject particles;

    public ParticleSystem glowParticlesLeft;

    public ParticleSystem glowParticlesRight;

	protected int animationsPending;

	protected bool overrideTutorial;

	public bool blockedByTutorial;

	protected int canBeCreatedCounter;

	/// <summary>
	/// True when at least one pool slot holds a non-null Ball of type NORMAL; empty slots and balls
	/// already turned into boosters are skipped, so an empty pool gives false.
	/// </summary>
	public bool CanBeUsed {
		get {
			for (int i = 0; i < GameController.instance.cannon.pool.GetBalls().Count; i++)
			{
				GameObject ballObject = GameController.instance.cannon.pool.GetBalls() [i];
				Ball ball = ballObject != null ? GameController.instance.cannon.pool.GetBalls() [i].GetComponent<Ball>() : null;
				if (ball != null && ball.type == BallType.NORMAL)
					return true;
			}

			return false;
		}
	}

	protected override void Start()
	{
		base.Start();

        Messenger.AddListener<Vector3>("Tap", OnTap);
		Messenger.AddListener("BoosterCandidateAvailable", Refresh);
		Messenger.AddListener("RemainingBallsUpdated", Refresh);
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();

        Messenger.RemoveListener<Vector3>("Tap", OnTap);
		Messenger.RemoveListener("BoosterCandidateAvailable", Refresh);
		Messenger.RemoveListener("RemainingBallsUpdated", Refresh);
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	protected void OnLevelLoaded(Camera mainCamera)
	{
		Refresh();
	}

	/// <summary>
	/// Clickability and tint are decided separately: the button is interactable only with no
	/// tutorial block, game not won, no tile in flight and a normal ball present, while the child
	/// images only check the won state and IsAvailable.
	/// </summary>
	public override void Refresh()
	{
		OnPowerUpsAdded(powerUpType);

		// Interactable state
		button.interactable = !blockedByTutorial && !GameController.instance.GameWon && animationsPending == 0 && CanBeUsed;

		// Color state
		Image[] childrenImages = GetComponentsInChildren<Image>();
		for (int i = 0; i < childrenImages.Length; i++)
		{
			childrenImages[i].color = (!GameController.instance.GameWon && IsAvailable) ? button.colors.normalColor : disabledColor;
		}
	}

	protected override void PowerUpSelected()
	{
		base.PowerUpSelected();

		// The fixed point handed to OnTap becomes the burst origin for every tile.
		if (IsAvailable && animationsPending == 0 && CanBeUsed) {
			ScaleUp();
			button.interactable = false;
			OnTap(new Vector3(0f, 10.14f, 0f));
		}
	}

	protected override void Deactivate()
	{
		// On the boosters pack and fire ball tutorial levels, deactivation is held back until
		// OnTap sets overrideTutorial after a real use.
		Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		if ((tutorial != Tutorials.BOOSTERS_PACK && tutorial != Tutorials.FIRE_BALL_POWERUP) || overrideTutorial) {
			Messenger.Broadcast<bool>("CannonLoseFocus", false);
			ScaleDown();
			base.Deactivate();
		}
	}

	/// <summary>
	/// The list length caps how many balls one use converts (four here); OnTap shuffles this list
	/// in place.
	/// </summary>
	protected virtual void LoadBoosterTypes(out List<Booster> boosterTypes)
	{
		List<Booster> types = new List<Booster>();
		types.Add(Booster.growingBall);
		types.Add(Booster.fireBall);
		types.Add(Booster.doubleBall);
		types.Add(Booster.scoreMultBall);
        boosterTypes = types;
	}

	public void OnTap(Vector3 worldPosition)
	{
		if (active && animationsPending == 0) {
			if (CanBeUsed) {
				List<Booster> boosterTypes;
				LoadBoosterTypes(out boosterTypes);
				// In-place shuffle: the int overload of Random.Range excludes its upper bound, so
				// slot i swaps with a random index from i to Count-1, itself included.
				for (int i = 0; i < boosterTypes.Count; i++) {
					Booster temp = boosterTypes [i];
					int randomIndex = Random.Range(i, boosterTypes.Count);
					boosterTypes [i] = boosterTypes [randomIndex];
					boosterTypes [randomIndex] = temp;
				}

				AnimateTiles(boosterTypes, worldPosition);
			} else {
				// Free this use automatically for not decreasing amount
				this.freeOneUse = true;
			}
			Messenger.Broadcast<bool>("CannonLoseFocus", false);
			StartCoroutine(AnimateGlow(0.2f, 0f, 0.3f));
			ScaleDown();
			overrideTutorial = true;
			OnPowerUpUsed(powerUpType);
		}
	}

	public void AnimateTiles(List<Booster> boosterTypes, Vector2 initialPosition)
	{
		List<Transform> tiles = new List<Transform>();
		List<Vector3> ballsPositions = new List<Vector3>();
		int currentCandyCount = 0;
		// Pairs the k-th normal ball found with boosterTypes[k]; a slot where CreateBoosterTile
		// returns null uses up no booster type.
		for (int i = 0; i < GameController.instance.cannon.pool.GetBalls().Count; i++) {
			Ball ball = GameController.instance.cannon.pool.GetBalls () [i] != null ? GameController.instance.cannon.pool.GetBalls () [i].GetComponent<Ball> () : null;
			if (ball != null && ball.type == BallType.NORMAL) {
				Transform tile = tileToBooster.CreateBoosterTile(null, boosterTypes[currentCandyCount], false);
				if (tile == null) {
					continue;
				}
				tiles.Add(tile);
				ballsPositions.Add(ball.transform.position);
				currentCandyCount++;
			}
			if (currentCandyCount >= boosterTypes.Count) {
				break;
			}
		}

		if (tiles == null || tiles.Count == 0) {
			return;
		}

		for (int i = 0; i < tiles.Count; i++) {
			// Spreads exit directions evenly, clockwise from up. With 4 tiles the step is 360 / 4
			// = 90, giving 0, 90, 180 and 270 degrees; integer division gives 7 tiles a step of
			// 51.
			int angle = (360 / tiles.Count) * i;
			StartCoroutine(AnimateTile(tiles[i], Quaternion.Euler(0f, 0f, -angle) * Vector2.up, initialPosition, ballsPositions[i], boosterTypes[i]));
			animationsPending++;
		}

		Instantiate(particles, new Vector3(initialPosition.x, initialPosition.y, 0f), Quaternion.Euler(90f, 0f, 0f));
	}

    protected IEnumerator AnimateTile(Transform tile, Vector2 exitDirection, Vector2 origin, Vector3 destinationBall, Booster boosterType)
	{
		tile.SetParent(null);
		// The tile keeps its own z, and its collider stays off while it flies.
		tile.position = new Vector3(origin.x, origin.y, tile.position.z);
		BoosterObject booster = tile.GetComponent<BoosterObject>();
		booster.GetComponent<Collider2D>().enabled = false;
		booster.trail.SetActive(true);

        float deltaTime = 0f;
        float endTime = explosionCurve.keys[explosionCurve.keys.Length - 1].time;
        Vector2 destinationBallTrunked = destinationBall;

        // Runs once per frame until the tile is within 0.025 units of the target in XY. Until the
        // explosion curve's last key time, each frame adds an outward push of curve value / 100.
        // It then pulls toward the ball by at most 0.4 units, scaled by 1 minus the damping curve
        // read attractionDelay seconds behind.
        while ((destinationBallTrunked - (Vector2)tile.position).magnitude > 0.025f) {
            if (deltaTime < endTime) {
                tile.Translate(exitDirection * explosionCurve.Evaluate(deltaTime) / 100f);
			}
            tile.Translate((destinationBallTrunked - (Vector2)tile.position).normalized * Mathf.Min(0.4f, (destinationBallTrunked - (Vector2)tile.position).magnitude) * (1f - dampingCurve.Evaluate(deltaTime - attractionDelay)));

            deltaTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Select booster type
		BallType ballType = BallType.NORMAL;
		// Booster types not listed leave the ball NORMAL.
		switch (boosterType) {
        case Booster.doubleBall:
            ballType = BallType.DOUBLE_BALL;
            break;
		case Booster.fireBall:
			ballType = BallType.FIRE;
			break;
		case Booster.scoreMultBall:
			ballType = BallType.SCORE_MULTIPLIER;
			break;
		case Booster.growingBall:
			ballType = BallType.GROWING;
			break;
		case Booster.shockWaveBall:
			ballType = BallType.SHOCKWAVE;
			break;
		case Booster.gummyBall:
			ballType = BallType.GUMMY;
			break;
		}

		// Replace the first normal ball with the booster ball
		Ball currentBall = null;
		// Converts the first normal ball still in the pool, not the one that was targeted; each
		// landing converts one, so later tiles take the next remaining normal balls.
		List<GameObject> poolBalls = GameController.instance.cannon.pool.GetBalls();
		for (int i = 0; i < poolBalls.Count; i++) {
			currentBall = poolBalls[i] != null ? poolBalls[i].GetComponent<Ball>() : null;
			if (currentBall != null && currentBall.type == BallType.NORMAL) {

				tileToBooster.ReplaceBall(currentBall, ballType, false);
				break;
			}
		}

		Destroy(booster.gameObject);
		// Only the last tile to land triggers Refresh, which re-enables the button.
		animationsPending--;

		if (animationsPending == 0) {
			Refresh();
		}
	}

	/// <summary>
	/// Fades the board's _Glow_Intensity linearly over 'time' seconds, then writes 'to' exactly so
	/// the final value does not depend on frame timing.
	/// </summary>
	protected IEnumerator AnimateGlow(float from, float to, float time)
	{
		Renderer renderer = board.GetComponent<Renderer>();
		renderer.material.SetFloat("_Glow_Intensity", from);
	
		float elapsedTime = 0f;
		while (elapsedTime < time) {
			yield return null;
			renderer.material.SetFloat("_Glow_Intensity", Mathf.Lerp(from, to, elapsedTime / time));
			elapsedTime += Time.deltaTime;
		}
		renderer.material.SetFloat("_Glow_Intensity", to);
	}
}
