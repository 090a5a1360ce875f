/*
 * Keeps an ordered list of ball GameObjects parented under a spawn point, spawns them one at a
 * time with optional starting boosters, hands them out from the front and keeps an on-screen
 * counter in sync. Initialize stores the text's default look and starts the SpawnBalls coroutine.
 * GetBall removes the front ball, and HideBall moves it to a hide target before calling the
 * callback. When simulate is on, balls are placed kinematically along a spline by
 * MoveBallsAlongCurve instead of by physics, and GetBall hands nothing out until spawning has
 * finished. Most list changes end in UpdateBallCounter, which broadcasts a message and can pulse
 * the text when few balls remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BallPool : MonoBehaviour
{	
	public Transform spawnPoint;
	public float spawnMargin;
	public TextMeshProUGUI remainingBallsText;
	public GameObject ball;
	public Vector2 initialVelocity;
	public Transform ballsHideTarget;
	public AnimationCurve ballsLeftScaleCurve;
	public Color targetColor;
	public SplineBase spline;

	public float timeBetweenSpawns = 0.25f;
	public float timeToHideBall = 0.15f;
	public float ballsLeftAnimationTime = 2.0f;

	private List<GameObject> _balls = new List<GameObject>();
	private bool _spawnFinished = false;
	private bool simulate;
	private Vector3 originalTextScale;
	private Color originalTextColor;

	[HideInInspector] public bool shootingAllLoad;
	private bool animatingRemainingBalls = false;

	public delegate void GetBallCallbackHandler(GameObject ball);

	public void Initialize(int numBalls, List<Booster> startingPowerUps = null)
	{
		originalTextScale = remainingBallsText.transform.localScale;
		originalTextColor = remainingBallsText.color;

		// Simulate is on when the quality setting's integer value is 0 or 1.
		simulate = (int)AppConfig.Instance.Quality <= 1;
		
		// Shows the full target count at once; each AddBall then overwrites it with the list size,
		// so the label counts up from 1 while balls spawn.
		UpdateBallCounter(numBalls);
		
		_balls = new List<GameObject>();
		StartCoroutine(SpawnBalls(numBalls, startingPowerUps));
	}

	IEnumerator SpawnBalls(int amount, List<Booster> startingPowerUps = null)
	{
		// Copies the boosters so that consuming them with RemoveAt leaves the caller's list
		// unchanged.
		List<Booster> _startingPowerUps = new List<Booster>();
		if(startingPowerUps != null)
		{
			_startingPowerUps.AddRange(startingPowerUps);
		}

			
		int ballsSpawned = 0;
		while(ballsSpawned < amount)
		{
			// Each spawn uses at most one booster: amount 5 with [fireBall, doubleBall] gives
			// fire, double, then three normal balls, and boosters beyond amount are never spawned.
			if(_startingPowerUps != null && _startingPowerUps.Count > 0)
			{
				 switch(_startingPowerUps[0])
				 {
				 	case Booster.doubleBall:
				 		AddBall(BallType.DOUBLE_BALL);
				 		break;
				 	case Booster.growingBall:
				 		AddBall(BallType.GROWING);
				 		break;
				 	case Booster.fireBall:
				 		AddBall(BallType.FIRE);
				 		break;
				 	default:
				 		AddBall();
				 		break;
				 }
				 _startingPowerUps.RemoveAt(0);
			}
			else
			{
				AddBall();
			}
			
			ballsSpawned++;
			yield return new WaitForSeconds(timeBetweenSpawns);	
		}

		// In simulate mode GetBall stays blocked until this flag is set.
		_spawnFinished = true;
		
		// Lays the spawned balls on the spline from distance 0; movementAmount 0 means they are
		// placed, not slid.
		if(simulate)
			StartCoroutine(MoveBallsAlongCurve(GetBalls(), spline, 0.0f, 0.01f));
	}

	public void AddBall(BallType type = BallType.NORMAL)
	{
		_balls.Add(InstantiateBall(type));
		UpdateBallCounter(_balls.Count);
	}

	public void RemoveBalls(int ballsToRemove)
	{
		// Trims from the back of the list, destroying each ball; once the list is empty the
		// remaining iterations do nothing.
		for(int ball = 0; ball < ballsToRemove; ball++)
		{
			if(_balls.Count <= 0)
				continue;
			GameObject theBall = _balls[_balls.Count-1];
			_balls.Remove(theBall);
			Destroy(theBall);
		}
		
		UpdateBallCounter(_balls.Count);
	}

	public void AddBalls(int amount)
	{
		// Uses the spawn coroutine without boosters, so the balls arrive spaced out over time.
		StartCoroutine(SpawnBalls(amount));
	}

	public GameObject InstantiateBall(BallType ballType = BallType.NORMAL)
	{
		GameObject prefab = ball;
		// Booster types take their prefab from the special shots manager; any other type uses the
		// ball field.
		switch(ballType)
		{
			case BallType.DOUBLE_BALL:
				prefab = GameController.instance.specialShotsManager.tileToBooster.doubleBoosterBallPrefab;
				break;
			case BallType.GROWING:
				prefab = GameController.instance.specialShotsManager.tileToBooster.growingBoosterBallPrefab;
				break;
			case BallType.FIRE:
				prefab = GameController.instance.specialShotsManager.tileToBooster.fireBoosterBallPrefab;
				break;
			case BallType.GUMMY:
				prefab = GameController.instance.specialShotsManager.tileToBooster.gummyBoosterBallPrefab;
				break;
			case BallType.SCORE_MULTIPLIER:
				prefab = GameController.instance.specialShotsManager.tileToBooster.scoreBoosterBallPrefab;
				break;
			case BallType.SHOCKWAVE:
				prefab = GameController.instance.specialShotsManager.tileToBooster.shockwaveBoosterBallPrefab;
				break;
			default:
				prefab = ball;
				break;
		}

		Vector3 margin = new Vector3(spawnMargin, 0, 0);
		GameObject newBall = Instantiate(prefab);
		// Balls collide with themselves when instantiated, that's why they are put in a separate layer
		newBall.layer = LayerMask.NameToLayer("BallPool");
		newBall.transform.parent = spawnPoint;
		newBall.transform.localRotation = Quaternion.identity;
		// _balls.Count is read before AddBall appends, so it is the new ball's index: with
		// spawnMargin 0.3 and 4 balls already in the list, local x is 1.2.
		newBall.transform.localPosition = (margin * _balls.Count);
		newBall.GetComponent<Rigidbody2D>().velocity = initialVelocity;
		return newBall;
	}

	public void RegisterBall(GameObject newBall, int index = -1)
	{
		if(newBall == null)
			return;
		newBall.layer = LayerMask.NameToLayer("BallPool");
		newBall.transform.parent = spawnPoint;

		// A negative index appends; any other index inserts there and shifts later balls back. The
		// ball's position is left as it is.
		if(index < 0)
		{
			_balls.Add(newBall);
		}
		else
		{
			_balls.Insert(index, newBall);
		}
		UpdateBallCounter(_balls.Count);
	}

	public int RemainingBalls()
	{
		if(_balls != null)
		{
			return _balls.Count;
		}

		return 0;
	}

	public bool GetBall(GetBallCallbackHandler callback)
	{
		bool ok = false;
		
		if(_balls != null && _balls.Count > 0)
		{
			// In simulate mode this returns false until spawning has finished.
			if( (simulate && _spawnFinished) || !simulate)
			{
				// Takes from the front, so balls leave in the order they were added.
				GameObject ball = _balls[0];
				_balls.Remove(ball);
				
				if(ball != null)
				{
					ball.GetComponent<Rigidbody2D>().isKinematic = false;
					ball.GetComponent<Collider2D> ().enabled = true;
					StartCoroutine(HideBall(ball, callback));
				}
				
				// Only this call passes animate, so only handing out a ball can start the
				// low-count pulse.
				UpdateBallCounter(_balls.Count, true);
				ok = true;
			}
		}
		
		return ok;
	}

	public Ball GetFirstBall()
	{
		return _balls != null && _balls.Count > 0 && _balls[0] != null ? 
			_balls[0].GetComponent<Ball>() : null;
	}

	/// <summary>
	/// Returns the live list, not a copy, so callers that change it change the pool.
	/// </summary>
	public List<GameObject> GetBalls()
	{
		return _balls;
	}

	public void ReplaceBall(GameObject oldBall, GameObject newBall)
	{
		// Does nothing if oldBall is not in the pool; otherwise newBall takes its slot and its
		// world position.
		int index = _balls.IndexOf(oldBall);
		if(index >= 0)
		{
			_balls[index] = newBall;
			newBall.transform.position = oldBall.transform.position;
			newBall.transform.parent = spawnPoint;
			// Balls collide with themselves when instantiated, that's why they are put in a separate layer
			newBall.layer = LayerMask.NameToLayer("BallPool");

			oldBall.SetActive(false);
			Destroy(oldBall);
		}
	}

	IEnumerator HideBall(GameObject ball, GetBallCallbackHandler callback)
	{
		var from = ball.transform.position;
		// Elapsed time is measured in real time, and the position is updated in steps of about one
		// sixtieth of a second.
		float initialTime = Time.realtimeSinceStartup;

		Rigidbody2D ballRigidbody = ball.GetComponent<Rigidbody2D>();
		
		if(ballRigidbody != null)
		{
			ballRigidbody.isKinematic = true;
		}

		float t = 0f;
		while(t < timeToHideBall)
		{
			float normalizedTime = Mathf.Clamp01(t / timeToHideBall);
			ball.transform.position = Vector3.Lerp(from, ballsHideTarget.position, normalizedTime);
			yield return new WaitForSeconds(1f / 60f);
			t = Time.realtimeSinceStartup - initialTime;
		}
		
		// Snaps to the target, because the last loop step can stop short of it.
		ball.transform.position = ballsHideTarget.position;

		if(callback != null)
		{
			callback(ball);
		}
		
		// Moves the remaining balls forward one slot in 0.4 s: with gap 1, ball i starts at (i+1)
		// spacings and moves back one spacing of 2.01 radii, ending at slot i.
		if(simulate)
			StartCoroutine(MoveBallsAlongCurve(GetBalls(), spline
				, -GameController.instance.cannon.drawer.ballRadius * 2.01f, 0.4f, 1));
	}

	public void UpdateBallCounter(int amount, bool animate = false)
	{
		Messenger.Broadcast("RemainingBallsUpdated");

		remainingBallsText.text = amount.ToString();

		// Limitando a animación cuando la cantidad de bolas es menor o igual a 3.
		// La idea es: Al subir de nivel debería inicializar las bolas con la cantidad (por ejemplo 15),
		// y si se está mostrando la animación de la restante se empieza a mostrar 5,4,3,2,1.
		// Al limitar cuándo aparece la animación si se agregan aunque sean 2 bolas más se corta la sucesión y no se empieza a bajar de 7 (5 + 2 bolas).

		if ( animate && amount <= 3 && amount != 0 && !shootingAllLoad )
		{
			// Started by name so that StopCoroutine with the same name can cancel it.
			StartCoroutine("AnimateBallsAmountText");
		}
		else
		{
			// Any update that does not pulse cancels a running pulse and restores the scale and
			// color saved in Initialize.
			if ( animatingRemainingBalls )
			{
				StopCoroutine("AnimateBallsAmountText");
				remainingBallsText.transform.localScale = originalTextScale;
				remainingBallsText.color = originalTextColor;
			}
			
			animatingRemainingBalls = false;
		}
	}
	
	private IEnumerator AnimateBallsAmountText()
	{
		float elapsedTime = 0f;
		float parameter = 0f;
		animatingRemainingBalls = true;
		float scaleValue = 0.6f;

		while (elapsedTime < ballsLeftAnimationTime)
		{
			// The curve is sampled over normalized time and remapped to a scale from 0.4 to 0.9,
			// so a curve value of 0.5 gives 0.65; the color blends from white toward targetColor
			// by the same value.
			parameter = ballsLeftScaleCurve.Evaluate(elapsedTime / ballsLeftAnimationTime);
			scaleValue = MathUtils.Remap(parameter, 0, 1, 0.4f, 0.9f);
			remainingBallsText.transform.localScale = new Vector3(scaleValue,scaleValue,scaleValue);
			remainingBallsText.color = Color.Lerp(Color.white, targetColor, parameter);
			
			yield return null;		
			elapsedTime += Time.deltaTime;
		}
		
		remainingBallsText.transform.localScale = originalTextScale;
		remainingBallsText.color = originalTextColor;
		animatingRemainingBalls = false;
	}

	public IEnumerator MoveBallsAlongCurve(List<GameObject> balls, SplineBase curve, float movementAmount
		, float duration, int gap = 0)
	{
		float elapsedTime = 0f;
		// Turns the distance into a rolling angle (distance / radius, in degrees) spread across
		// the duration, using the first frame's deltaTime for every frame.
		float rotationSpeed = movementAmount / GameController.instance.cannon.drawer.ballRadius * 
			Mathf.Rad2Deg / duration * Time.deltaTime;

		// Maps each ball's instance ID to its start and end distance along the curve.
		Dictionary<int, float[]> ballsInfo = new Dictionary<int, float[]>();
		int i = 0;
		
		foreach(var ball in balls)
		{
			// Ball i starts (i + gap) spacings from the curve's start, each spacing being 2.01
			// ball radii.
			float distance = GameController.instance.cannon.drawer.ballRadius * 2.01f * (i + gap);
			// Kinematic bodies with disabled colliders let the script set positions without
			// physics interfering; GetBall turns both back on.
			ball.GetComponent<Rigidbody2D>().isKinematic = true;
			ball.GetComponent<Collider2D> ().enabled = false;
			ballsInfo.Add(ball.GetInstanceID(), new float[2] {distance, distance + movementAmount});

			i++;
		}
		
		while(elapsedTime < duration)
		{
			foreach(var ball in balls)
			{
				float[] distances = new float[2];
				ballsInfo.TryGetValue(ball.GetInstanceID(), out distances);
				
				try
				{
					// Interpolates between the start and end distance stored for this ball, by
					// elapsed time over duration.
					ball.transform.position = curve.PositionAtDistance(Mathf.Lerp(distances[0], distances[1], elapsedTime / duration));
				}
				 
				catch(NullReferenceException ex)
				{
					ex.ToString();
					Debug.LogError("normalizedTime: "+(elapsedTime / duration)+"     maxDistance: "+distances[1]+"   distance: "
						   +Mathf.Lerp(distances[0], distances[1], elapsedTime / duration));
				}

				ball.transform.Rotate(0, 0, -rotationSpeed);
			}
			
			elapsedTime += Time.deltaTime;
			
			yield return null;
		}		
	}
}
