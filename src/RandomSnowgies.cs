using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

/*
 * Random Snowgies System in charge of managing snowgie candidates and assure that we always have movements
 * and no move at the same time.
 * 
 * */

public class RandomSnowgies : MonoBehaviour
{
	/// <summary>
	/// Higher levels include the lower ones, so code may compare them numerically.
	/// </summary>
	public enum LogsLevel
	{
		none = 0,
		essential = 1,
		all = 2
	}
	
	public GameObject snowgiePrefab;

	public List<Snowgie> actualSnowgies;
	
	public bool enableRandomSnowgies = true;
	
	public LogsLevel logs = LogsLevel.essential;
	
	public bool firstMove = true;

	[NonSerialized]
	public float snowgiesRefillTime = 1.1f;

	private int counter;
	
	private int idleSnowgiesCounter;
	
	private int idleSnowgiesType;
	
	private ElsaAnimationController elsaAnimationController;
	
	/// <summary>
	/// Caps the requested count at the number of MortalObject tiles in the scene, so with 2 tiles
	/// and a request of 5 only 2 snowgies are created.
	/// </summary>
	public void Init(int numSnowgies)
	{
		int numPossibleSnowgies = FindObjectsOfType(typeof(MortalObject)).Length;
		if (numPossibleSnowgies < numSnowgies) {
			numSnowgies = numPossibleSnowgies;
		}
		
		actualSnowgies = new List<Snowgie>();

		for (int i = 0; i < numSnowgies; i++) {
			GameObject snowgieGO = Instantiate(snowgiePrefab);
			snowgieGO.name += counter.ToString();
			Snowgie newSnowgie = snowgieGO.GetComponent<Snowgie>();
			newSnowgie.counter = counter;
			counter++;
			actualSnowgies.Add(newSnowgie);
		}
		
		// Snowgies only get their first tiles once the start animation broadcast arrives.
		Messenger.AddListener("StartAnimationEnded", _MoveSnowgies);
		
		//We start a continously idle movement controller;
		StartCoroutine(IdleSnowgies());
		
		//elsa sneezing
		if (elsaAnimationController == null) {
			elsaAnimationController = FindObjectOfType<ElsaAnimationController>();
		}
		if (elsaAnimationController != null && !GameController.playWithSnowgies) {
			StartCoroutine(ElsaSneezing(0.7f));
		}
	}
	
	/// <summary>
	/// Every 3 seconds one live snowgie plays an idle animation, cycling through them in turn and
	/// alternating Balance and Dancing.
	/// </summary>
	private IEnumerator IdleSnowgies()
	{
		while (true) {
			List<Snowgie> liveSnowgies = new List<Snowgie>();
			foreach (Snowgie snowgieCandidate in actualSnowgies) {
				if (!snowgieCandidate.dead) {
					liveSnowgies.Add(snowgieCandidate);
				}
			}
			
			if (liveSnowgies.Count > 0) {
				// Wraps the index because snowgies may have died since the last pass and shrunk
				// the list.
				if (idleSnowgiesCounter >= liveSnowgies.Count) {
					idleSnowgiesCounter = 0;
				}
				
				if ((idleSnowgiesType % 2) == 0) {
					liveSnowgies[idleSnowgiesCounter].Balance();
				}
				else {
					liveSnowgies[idleSnowgiesCounter].Dancing();
				}
				
				idleSnowgiesType++;
				idleSnowgiesCounter++;
			}
			
			yield return new WaitForSeconds(3.0f);
		}		
	}

	/// <summary>
	/// Returns true only when new snowgies were scheduled; creation happens after
	/// snowgiesRefillTime, not during this call.
	/// </summary>
	public bool RefillSnowgies(int maxSnowgies)
	{
		// Free tiles are counted as all MortalObjects minus existing snowgies, dead ones included.
		int numPossibleSnowgies = FindObjectsOfType(typeof(MortalObject)).Length - actualSnowgies.Count;
		if (numPossibleSnowgies < maxSnowgies) {
			maxSnowgies = numPossibleSnowgies;
		}
		
		int aliveSnowgies = 0;
		foreach (Snowgie snowgieCandidate in actualSnowgies) {
			if (!snowgieCandidate.dead) {
				aliveSnowgies++;
			}
		}

		// With 4 allowed and 1 alive, 3 more are created and Elsa sneezes first.
		if (maxSnowgies - aliveSnowgies > 0) {
			//elsa sneezing
			if (elsaAnimationController != null) {
				elsaAnimationController.Sneeze();
			}

			StartCoroutine(CreateMoreSnowgies(maxSnowgies, aliveSnowgies));
		}

		return (maxSnowgies - aliveSnowgies) > 0;
	}
	
	private IEnumerator CreateMoreSnowgies(int maxSnowgies, int aliveSnowgies) 
	{
		yield return new WaitForSeconds(snowgiesRefillTime);
		for (int i = 0; i < (maxSnowgies - aliveSnowgies); i++) {
			GameObject snowgieGO = Instantiate(snowgiePrefab);
			snowgieGO.name += counter.ToString();
			Snowgie newSnowgie = snowgieGO.GetComponent<Snowgie>();
			newSnowgie.counter = counter;
			counter++;
			actualSnowgies.Add(newSnowgie);
		}
	}
	
	private void _MoveSnowgies()
	{
		MoveSnowgies();
	}
	
	/*
	 * Chooses tiles for all Snowgies
	 * */
	public bool MoveSnowgies(bool moveAll = false)
	{
		List<UnityEngine.Object> candidatesBases = new List<UnityEngine.Object>();
		
		List<UnityEngine.Object> snowgieCandidates = FindObjectsOfType(typeof(SnowgieCandidate)).ToList();
		foreach (UnityEngine.Object snowgieCandidateObject in snowgieCandidates) {
			MortalObject snowgieMortalObject = (snowgieCandidateObject as SnowgieCandidate).gameObject.GetComponent<MortalObject>();
			// Tiles that are dying or melting are skipped so snowgies never land on them.
			if (snowgieMortalObject.IsDying || snowgieMortalObject.IsMelting) {
				//dont allow candidates in the way
				continue;
			}
			candidatesBases.Add(snowgieCandidateObject);
		}
		
		List<Snowgie> actualAliveSnowgies = new List<Snowgie>();
		foreach (Snowgie snowgieCandidate in actualSnowgies) {
			if (!snowgieCandidate.dead) {
				actualAliveSnowgies.Add(snowgieCandidate);
			}
		}
		
		int actualCount = actualAliveSnowgies.Count;
		int currentIndex = 0;
		for (int i = 0; i < actualCount; i++) {
			Snowgie currentSnowgie = actualAliveSnowgies[i];
			//si no se mueven todos, y ya existen, no pasa nada:
			if (!moveAll && currentSnowgie.tile != null) {
				continue;
			}
			
			//creamos una lista nueva a partir de los tiles, removiendo del mismo y actual si es que alguno lo esta usando
			List<UnityEngine.Object> validCandidates = new List<UnityEngine.Object>();
			validCandidates.AddRange(candidatesBases);

			// Tiles held by other snowgies are left in when moveAll is true, because those
			// snowgies are moving too.
			if (!moveAll) {
				//only remove tiles not actual snowgies, if we are updating all we keep the old ones for later calculations.
				foreach (Snowgie otherSnowgie in actualAliveSnowgies) {
					if (otherSnowgie.tile != null) {
						validCandidates.Remove(otherSnowgie.tile.GetComponent<SnowgieCandidate>());
					}
				}
			}
			
			//remove the actual tile to avoid repeated tiles.
			if (currentSnowgie.tile != null) {
				validCandidates.Remove(currentSnowgie.tile.GetComponent<SnowgieCandidate>());
			}
			
			// A lone snowgie with no other candidate stays where it is instead of falling back to
			// a random tile.
			if (candidatesBases.Count > 0 && validCandidates.Count == 0 && actualCount <= 1) {
				continue;
			}
			
			//nos la jugamos y devolvemos la los tiles.
			MortalObject newSnowgieCandidate;
			if (validCandidates.Count <= 0) {
				newSnowgieCandidate = GetRandomValidTile(currentSnowgie, !moveAll);
			}
			else {
				//Calculate Total Weight Value
				float totalWeight = 0f;
				foreach (var choice in validCandidates) {
					totalWeight += (choice as SnowgieCandidate).weight;
				}
				
				//Roll the dice
				float random = Random.Range(0f, 1f) * totalWeight;

				//Iterate over to see where the value lands
				totalWeight = 0f;
				for (int j = 0; j < validCandidates.Count; j++) {
					totalWeight += (validCandidates[j] as SnowgieCandidate).weight;
					//Chose the thing!
					if (random <= totalWeight) {
						currentIndex = j;
						break;
					}
				}
				
				SnowgieCandidate newSnowgieCandidateReference = validCandidates[currentIndex] as SnowgieCandidate;
				// Removing the chosen tile keeps later snowgies in this pass off the same tile.
				candidatesBases.Remove(newSnowgieCandidateReference);
				newSnowgieCandidate = newSnowgieCandidateReference.gameObject.GetComponent<MortalObject>();
			}
			
			// A null result comes from GetRandomValidTile finding nothing, which then falls back
			// to any tile with no snowgie on it.
			if (newSnowgieCandidate != null) {
				AddSnowgieToCandidate(newSnowgieCandidate, currentSnowgie);
			}
			else {
				newSnowgieCandidate = GetAnyTile();
				if (newSnowgieCandidate == null) {
					return false;
				}
				AddSnowgieToCandidate(newSnowgieCandidate, currentSnowgie);
			}
		}
		
		//free all tiles:
		foreach (Snowgie snowgieCandidate in actualSnowgies) {
			// Clears the per-pass markers that GetRandomValidTile uses to avoid swapping onto a
			// snowgie already handled.
			snowgieCandidate.addedTile = false;
		}
		
		firstMove = false;
		
		return true;
	}

	/// <summary>
	/// Fallback search over tiles that are not snowgie candidates. With onlyFreeTiles false, a tile
	/// occupied by another snowgie is allowed unless that snowgie is marked addedTile.
	/// </summary>
	private MortalObject GetRandomValidTile(Snowgie snowgie, bool onlyFreeTiles = false)
	{
		//fallback for when there are no valid candidates
		List<UnityEngine.Object> validMortalObjects = new List<UnityEngine.Object>();
		List<UnityEngine.Object> allMortalObjects = FindObjectsOfType(typeof(MortalObject)).ToList();
		foreach (UnityEngine.Object mortalObject in allMortalObjects) {
			Snowgie snowgieGet = (mortalObject as MortalObject).gameObject.GetComponentInChildren<Snowgie>();
			SnowgieCandidate snowgieCandidateGet = (mortalObject as MortalObject).gameObject.GetComponent<SnowgieCandidate>();

			if (!(mortalObject is Snowgie) && snowgieCandidateGet == null && (snowgieGet == null || (!onlyFreeTiles && snowgie != snowgieGet && !snowgieGet.addedTile))) {
				//obviamos las filas que aun se estan cayendo (IsDying o IsMelting).
				if (!(mortalObject as MortalObject).IsDying && !(mortalObject as MortalObject).IsMelting//obviamos los objetos que tengan colisionador poligonal debido a que son los muros..
				    && (mortalObject as MortalObject).gameObject.GetComponent<PolygonCollider2D>() == null) {
					validMortalObjects.Add(mortalObject);
				}
			}
		}

		if (validMortalObjects.Count == 0) {
			//free tile
			snowgie.addedTile = true;
			return null;
		}
		
		//We may stop movements in the middle of the way so we dont have more available spaces to move
		var newValidTileIndex = Random.Range(0, validMortalObjects.Count);
		return validMortalObjects[newValidTileIndex] as MortalObject;
	}
	
	private MortalObject GetAnyTile()
	{
		//fallback for when there are no valid candidates
		List<UnityEngine.Object> validMortalObjects = new List<UnityEngine.Object>();
		List<UnityEngine.Object> allMortalObjects = FindObjectsOfType(typeof(MortalObject)).ToList();
		foreach (UnityEngine.Object mortalObject in allMortalObjects) {
			Snowgie snowgieGet = (mortalObject as MortalObject).gameObject.GetComponentInChildren<Snowgie>();
			if (!(mortalObject is Snowgie) && snowgieGet == null) {	
				validMortalObjects.Add(mortalObject);
			}
		}

		if (validMortalObjects.Count == 0) {
			return null;
		}
		
		var newValidTileIndex = Random.Range(0, validMortalObjects.Count);
		return validMortalObjects[newValidTileIndex] as MortalObject;
	}
	
	/// <summary>
	/// A snowgie with no tile yet appears on the tile; one that already has a tile jumps there.
	/// </summary>
	private void AddSnowgieToCandidate(MortalObject snowgieCandidate, Snowgie snowgie)
	{
		snowgie.gameObject.SetActive(true);
		
		if (snowgie.tile == null) {
			snowgie.Show(snowgieCandidate);
		}
		else {
			snowgie.JumpToTile(snowgieCandidate);
		}
		
	}
	
	/*
	 * Runs an elsa sneezing animation
	 * */
	private IEnumerator ElsaSneezing(float delay)
	{
		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		
		elsaAnimationController.Sneeze();
	}
}
