using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Memento for the Build Game Mode
/// </summary>
public class GameModeBuildMemento : Memento {
	public int numBuildingGoals;
	public int totalBuildingGoals;
	public List<int> sculpture;
}

/// <summary>
/// Level for planning the blocks to destroy to build a sculpture
/// </summary>
public class GameModeBuild : GameMode {
	private int _numBuildingGoals;
	private int _totalBuildingGoals;
	/// <summary>
	/// Order values of the hit building pieces, in hit order; a repeated piece moves to the end.
	/// </summary>
	private List<int> sculpture;
	/// <summary>
	/// Time.time of the last counted hit; -1 lets the first hit through.
	/// </summary>
	private float lastHit = -1;

	/// <summary>
	/// Initialize the list of goals with the different Building Objects on the level. 
	/// </summary>
	public override void Init() {
		sculpture = new List<int> ();
		Messenger.AddListener<CollisionableObject, Ball> ("ObjectHit", OnObjectHit);
		BuildingObject[] buildings = GetComponentsInChildren<BuildingObject> ();
		// The win needs every BuildingObject child to be hit.
		_totalBuildingGoals = buildings.Length;
		gameController.goals = new List<GameObject> ();
		foreach (BuildingObject building in buildings) {
			gameController.goals.Add (building.gameObject);
		}
		UpdateGoal ();
	}


	public override bool CanWinInOneMove() {
		return true;
	}

	public override int GetRemainingGoals() {
		return (_totalBuildingGoals - _numBuildingGoals);
	}

	public override string GetGoalName() {
		return string.Empty;
	}

	public override float GetRemainingGoalsPercentage() {
		// Percentage of pieces still unhit, for example 3 of 4 hit gives 100 - 75 = 25. With zero
		// pieces, 0/0 gives NaN.
		return (100 - Mathf.Round(Mathf.Clamp01 ((float)_numBuildingGoals / (float)_totalBuildingGoals) * 100));
	}

	/// <summary>
	/// Sends the information about the remaining blocks to hit to the GoalContainer as two numbers for the game to show.
	/// </summary>
	public override void UpdateGoal() {
		LevelType levelType = Level.Instance.SelectedLevel.type;
		switch (levelType) {
		case LevelType.BUILD_A_SCULPTURE:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numBuildingGoals, _totalBuildingGoals, -1, -1, -1, -1, -1, -1);
			break;
		default:
			Debug.LogWarning (name + ", GameModeBuild component: level type is different to a build objective.");
			break;
		}
		RemainingGoalsUpdated (GetRemainingGoals ());
	}

	/// <summary>
	/// Callback to notify when a Collisionable Object is hit.
	/// </summary>
	void OnObjectHit (CollisionableObject objectHit, Ball ball) {
		if (_gameWon) {
			return;
		}
		if (objectHit.isGoal) {
			if (objectHit is BuildingObject) {
				int order = (objectHit as BuildingObject).order;
				// A repeat hit on an already-hit piece within 1 second is ignored, which stops one
				// contact from registering several times.
				if (Time.time - lastHit < 1f && sculpture.Contains(order)) {
					return;
				}
				lastHit = Time.time;
				// A re-hit piece is moved to the end of the list without raising the count; only a
				// new piece increments it.
				if (sculpture.Contains (order)) {
					sculpture.Remove (order);
				} else {
					_numBuildingGoals++;
				}
				sculpture.Add (order);
			}
			UpdateGoal ();
			if (!gameAlreadyLost && !_gameWon && IsLevelWon()) {
				_gameWon = true;
				gameController.Win(objectHit.gameObject, ball);
			}
		}
	} 

	/// <summary>
	/// Checks the victory conditions if the last goal have been hit
	/// </summary>
	private bool IsLevelWon() {
		bool won = false;
		if (_numBuildingGoals == _totalBuildingGoals) {
			won = true;
			// The sculpture is won only if the order values are strictly increasing in hit order,
			// for example 1,2,3; 1,3,2 fails.
			if (sculpture.Count >= 2) {
				for (int j = 1; j < sculpture.Count; j++) {
					won = sculpture [j - 1] < sculpture [j];
					if (!won) {
						break;
					}
				}
			}
			if (!won) {
				ResetBuilding ();
			}
		}
		return won;
	}

	/// <summary>
	/// retarts the sculpture order, so it can be playable even if the wrong order is hit
	/// </summary>
	private void ResetBuilding() {
		// Keeps the piece that completed the wrong sequence as the first entry of the new attempt,
		// so the count restarts at 1, not 0.
		int lastEntry = sculpture [sculpture.Count - 1];
		sculpture.Clear ();
		sculpture.Add (lastEntry);
		_numBuildingGoals = 1;
		BuildingObject[] buildings = GetComponentsInChildren<BuildingObject> ();
		for (int i = 0; i < buildings.Length; i++) {
			buildings[i].ResetBuilding ();
		}
		UpdateGoal ();
	}

	/// <summary>
	/// Removes the event listener on destroy
	/// </summary>
	protected override void OnDestroy () {
		base.OnDestroy ();
		Messenger.RemoveListener<CollisionableObject, Ball> ("ObjectHit", OnObjectHit);
	}

	/// <summary>
	/// Saves into a memento class specific for the Build Game Mode. It will save how many building objects are hit and how many are in this Level.
	/// </summary>
	protected override void OnSaveToMemento (Caretaker caretaker) {
		GameModeBuildMemento memento = new GameModeBuildMemento ();
		memento.numBuildingGoals = _numBuildingGoals;
		memento.totalBuildingGoals = _totalBuildingGoals;
		memento.sculpture = new List<int> (sculpture);
		caretaker.AddMemento (this, memento);
	}

	/// <summary>
	/// Sets the number of building objects and the order of these objects. 
	/// </summary>
	/// <param name="memento">Memento.</param>
	public override void RestoreFromMemento (Memento memento) {
		// The sculpture order list is restored from a copy stored in the memento.
		GameModeBuildMemento mem = memento as GameModeBuildMemento;
		_numBuildingGoals = mem.numBuildingGoals;
		_totalBuildingGoals = mem.totalBuildingGoals;
		sculpture = new List<int> (mem.sculpture);
		UpdateGoal ();
	}
}
