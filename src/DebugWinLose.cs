/*
 * Debug buttons that force game outcomes through GameController: a win, a loss, 10000 extra
 * points, or a coroutine that fires a burst of shockwaves.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;
using System.Collections;

public class DebugWinLose : DebugElement
{
	public GameObject shockwave;

	public void Win() {
		GameController.instance.Win (null, null);
	}

	public void Lose() {
		Messenger.Broadcast<int, float> ("GameLost", 0, 1f);
		GameController.instance.gameMode.NoMoreBalls ();
	}

	public void BranchEffect() {

	}

	public void AddPoints() {
		GameController.instance.scoreManager.AddScore (10000, false);
	}

	public void StartArmageddon()
	{
		StartCoroutine (Armageddon ());
	}

	IEnumerator Armageddon()
	{
		int i = 0;
		// Each of the 42 passes waits a random 0 to 0.1 seconds, then fires two shockwaves at
		// random points with x from -5 to 5 and y from 5 to 15.
		while (i < 42) {
			yield return new WaitForSeconds (Random.value/10f);
			BoostersManager.Shockwave (null, shockwave, new Vector3(Random.value * 10 - 5, Random.value * 10 +5, 0));
			BoostersManager.Shockwave (null, shockwave, new Vector3(Random.value * 10 - 5, Random.value * 10 +5, 0));
			i++;
		}
	}
}
