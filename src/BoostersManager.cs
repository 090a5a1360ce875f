/*
 * Static helpers run when a booster is hit. They compute a rotation and an angle from two
 * positions, spawn short-lived particle effects, and change balls by duplicating, retyping,
 * raising the score multiplier or dropping a delayed bomb. The four ball-changing methods each
 * increment GameController.instance.usedBoosters and act through the GameController singleton.
 */
using UnityEngine;
using DG.Tweening;

public static class BoostersManager
{
	public static Quaternion CalculateHitRotation (Vector3 movingObjectPosition, Vector3 hitObjectPosition) {
		return Quaternion.LookRotation(Vector3.Normalize(movingObjectPosition - hitObjectPosition), Vector3.back);
	}

	/// <summary>
	/// The rotation from up to the unit direction from the hit object to the mover gives a z euler
	/// angle, which is turned into a clockwise measure. For example, a direction of (1,0,0) gives z
	/// = 270, so the result is 90; straight up gives 360.
	/// </summary>
	public static float CalculateHitAngle (Vector3 movingObjectPosition, Vector3 hitObjectPosition) {
		return 360f - Quaternion.FromToRotation(Vector3.up, Vector3.Normalize(movingObjectPosition - hitObjectPosition)).eulerAngles.z;
	}

	public static void ShowDeathParticles(GameObject deathParticles, GameObject hitParticles, Vector3 boosterPosition, Vector3 hitPosition, Quaternion rotation, float angle) {
		GameObject particlesSystem = Object.Instantiate(deathParticles) as GameObject;
		particlesSystem.transform.position = boosterPosition;
		particlesSystem.transform.rotation = rotation;

		GameObject hitParticlesSystem = Object.Instantiate(hitParticles) as GameObject;
		hitParticlesSystem.transform.position = hitPosition;

		RotableParticles rp = particlesSystem.GetComponent<RotableParticles> ();
		if (rp != null) {
			rp.Rotate (angle);
		}

		// Both spawned copies are destroyed after 5 seconds, whether or not their effects have
		// finished.
		Object.Destroy (particlesSystem, 5f);
		Object.Destroy (hitParticlesSystem, 5f);

	}

	public static void DoubleBall(Ball ball, Vector2 position, Vector2 direction) {
		ball.DuplicateBall (position, direction);
		GameController.instance.usedBoosters++;
	}

	/// <summary>
	/// A BoosterBall is marked used first. GROWING combined with FIRE, in either order, becomes
	/// GROWING_FIRE, and GROWING combined with SCORE_MULTIPLIER becomes GROWING_SCORE. For example,
	/// a FIRE ball hit by GROWING ends as GROWING_FIRE.
	/// </summary>
	public static void ModifyBall(Ball ball, BallType type) {
		if (ball is BoosterBall) {
			(ball as BoosterBall).SetUsed();
		}
		// A GROWING_FIRE ball keeps its type, and so does a GROWING_SCORE ball hit by GROWING. The
		// usedBoosters counter still increments below.
		if (ball.type != BallType.GROWING_FIRE && !(ball.type == BallType.GROWING_SCORE && type == BallType.GROWING)) {
			if ((ball.type == BallType.GROWING && type == BallType.FIRE) || (ball.type == BallType.FIRE && type == BallType.GROWING)) {
				ball.SetBallType (BallType.GROWING_FIRE);
			} else if ((ball.type == BallType.GROWING && type == BallType.SCORE_MULTIPLIER) || (ball.type == BallType.SCORE_MULTIPLIER && type == BallType.GROWING)) {
				ball.SetBallType (BallType.GROWING_SCORE);
			} else {
				ball.SetBallType (type);
			}
		}
		GameController.instance.usedBoosters++;
	}

	public static void ScoreMultiply(Vector3 position, Ball ball, BallType newType) {
		int multiplierIncrease = (int)(ScoreManager.GetDictionaryFromCategory ("misc") ["multiplierIncrease"]);
		
		// While the multiplier is still 1, the amount passed is one less than the configured
		// increase. With an increase of 3, IncreaseMultiplier receives 2 here and 3 on later hits.
		if(GameController.instance.scoreMultiplier == 1 && multiplierIncrease > 1) {
			GameController.instance.IncreaseMultiplier(multiplierIncrease - 1);
		}
		else {
			GameController.instance.IncreaseMultiplier(multiplierIncrease);
		}

		GameController.instance.scoreManager.scoreContainer.OnMultiplierChanged (position);

		if (SoundManager.Instance.GameSounds != null)
		{			
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.scoreMultiplierEffect, 1.0f, 0.0f, null);
		}

		GameController.instance.usedBoosters++;
		// A null ball skips retyping. A BoosterBall is reset even when it already has newType.
		if (ball != null) {
			if (ball.type != newType || ball is BoosterBall) {
				ball.SetBallType (newType);
			}
		}
	}

	/// <summary>
	/// The prefab must carry a Bomb component, which is given the ball and told to explode after
	/// 0.5 seconds.
	/// </summary>
	public static void Shockwave(Ball ball, GameObject bombPrefab, Vector3 position) {
		GameObject bombGO = Object.Instantiate (bombPrefab) as GameObject;
		bombGO.transform.position = position;
		bombGO.GetComponent<Bomb> ().ball = ball;
		bombGO.GetComponent<Bomb> ().ExplodeDelayed (0.5f);
		GameController.instance.usedBoosters++;
	}

}
