/*
 * Counts TrollGem drops reported through "DroppableObjectDrop" messages and wins once the count
 * reaches the number of gems. When balls run out, NoMoreBalls defers the popover while mortal
 * objects are dying or droppables are moving. It polls through coroutines that call NoMoreBalls
 * again until the objects settle or timeout seconds pass, then shows the popover and makes
 * droppables kinematic. Accepting more balls unfreezes them, and UNDO cancels any pending check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Game Mode Drop: for those levels where the player needs to drop the inital ball into a hole. It can have as objective drop:
/// * gems
/// </summary>
public class GameModeDrop : GameMode {
	private int _numGoals;
    private int _totalGoals;
	private DroppableObject[] _droppables;
	private MortalObject[] _mortals;

	public float timeout = 10f;
	private bool timeOutReached;

	/// <summary>
	/// Initializes the level and populates the list of goals, the color for the collected TrollGem and the map where the Trolls have to appear.
	/// </summary>
	public override void Init () {
		Messenger.AddListener<DroppableObject, Ball> ("DroppableObjectDrop",OnDroppableObjectDrop);
		Messenger.AddListener<bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		TrollGem[] gems = GetComponentsInChildren<TrollGem> ();
		_totalGoals = gems.Length;
		UpdateGoal ();
		gameController.goals = new List<GameObject> ();
		foreach (TrollGem gem in gems) {
			gameController.goals.Add (gem.gameObject);
		}
		// All gems are assumed to share the first gem's color list.
		int colorsCount = (gems.Length > 0 ? gems [0].colors.Count : 0);
		if (gems.Length == 1) {
			gems [0].SetSprite (Random.Range (0, colorsCount));
		} else {
			List<TrollGem> gemsList = new List<TrollGem>();
			gemsList.AddRange (gems);
			// Fisher–Yates shuffle; Random.Range with ints excludes its max, so randomIndex falls
			// in [i, Count-1].
			for (int i = 0; i < gemsList.Count; i ++) {
				TrollGem temp = gemsList [i];
				int randomIndex = Random.Range (i, gemsList.Count);
				gemsList[i] = gemsList[randomIndex];
				gemsList [randomIndex] = temp;
			}
			// Colors are dealt round-robin over the shuffled gems, spreading them evenly at
			// random: 5 gems and 3 colors give colors 0,1,2,0,1.
			for (int j = 0; j < gemsList.Count; j++) {
				gemsList [j].SetSprite (j % colorsCount);
			}
		}
		HoleCovers covers = GetComponentInChildren<HoleCovers> ();
		string extra = Level.Instance.SelectedLevel.extra;
		Dictionary<int, int> trollsMap = new Dictionary<int, int> ();
		// Each character is parsed as a single digit and keyed by its position, so "102" becomes
		// {0:1, 1:0, 2:2}; a non-digit character throws FormatException.
		foreach (char c in extra) {
			int i = trollsMap.Count;
			trollsMap [i] = int.Parse (c.ToString ());
		}
		covers.Init (trollsMap, false);
	}

	protected override void OnDestroy () {
		base.OnDestroy ();
		Messenger.RemoveListener<DroppableObject, Ball> ("DroppableObjectDrop",OnDroppableObjectDrop);
		Messenger.RemoveListener<bool, int, string>("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
	}

	public override bool CanWinInOneMove() {
		return false;
	}

	public override int GetRemainingGoals() {
		return (_totalGoals - _numGoals);
	}

	public override string GetGoalName() {
		return "TrollGems";
	}

	public override float GetRemainingGoalsPercentage() {
		// For example, 1 of 4 gems dropped gives 25, and 100 - 25 = 75 remaining.
		return (100 - Mathf.Round(Mathf.Clamp01 ((float)_numGoals / (float)_totalGoals) * 100));
	}

	public override void NoMoreBalls() {
		if (!_gameWon) {
			// Once a wait has timed out, the popover shows immediately without waiting again.
			if (timeOutReached) {
				gameController.ShowMoreBallsPopover ();
				SetDroppablesKinematic (true);
			} else if (IsObjectDying()) {
				StartCoroutine (CheckMortalsDying());
			} else if (IsDroppableMoving()) {
				StartCoroutine (CheckDroppablesMovement());
			} else {
				gameController.ShowMoreBallsPopover ();
				SetDroppablesKinematic (true);
			}
		}
	}

	private void OnCloseMoreBallsPopUp (bool moreBalls, int balls, string moreBallsInApp) {
		if (moreBalls) {
			// Clearing the flag lets the next round of NoMoreBalls wait for movement again.
			timeOutReached = false;
			SetDroppablesKinematic (false);
		}
	}

	private void OnPowerUpSelected (PowerUpType powerUp) {
		if (powerUp == PowerUpType.UNDO) {
			// Stops pending check coroutines so they cannot open the popover after the state is
			// undone.
			StopAllCoroutines ();
		}
	}

	public override void UpdateGoal() {
		gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numGoals, _totalGoals, -1, -1, -1, -1, -1, -1);
	}

	private void OnDroppableObjectDrop (DroppableObject objectDropped, Ball ball) {
		_numGoals++;
		UpdateGoal ();
		if (!gameAlreadyLost && _numGoals >= _totalGoals) {
			_gameWon = true;
			// Cancels any pending check so a late popover cannot follow the win.
			StopAllCoroutines ();
			gameController.Win (objectDropped.gameObject, ball);
		}
	}

	public bool IsDroppableMoving() {
		// The droppable list is cached, but it is searched again whenever it is empty.
		if (_droppables == null || _droppables.Length == 0) {
			_droppables = GetComponentsInChildren<DroppableObject> ();
		}
		bool isMoving = false;
		foreach (DroppableObject drop in _droppables) {
			isMoving = isMoving || drop.IsMoving;
		}
		return isMoving;
	}

	private void SetDroppablesKinematic (bool kinematic) {
		if (_droppables == null || _droppables.Length == 0) {
			_droppables = GetComponentsInChildren<DroppableObject> ();
		}
		foreach (DroppableObject drop in _droppables) {
			drop.GetComponent<Rigidbody2D> ().isKinematic = kinematic;
		}
	}

	private IEnumerator CheckDroppablesMovement () {
		float time = Time.realtimeSinceStartup;
		// Polls every 0.1 s, measured in real time, so the timeout does not depend on
		// Time.timeScale.
		while (IsDroppableMoving() && (Time.realtimeSinceStartup - time) < timeout) {
			yield return new WaitForSeconds (0.1f);
		}
		if ((Time.realtimeSinceStartup - time) >= timeout) {
			timeOutReached = true;
		}
		yield return new WaitForSeconds (0.25f);
		NoMoreBalls ();
	}

	private bool IsObjectDying() {
		// Unlike droppables, this list is cached once even when empty; inactive children are
		// excluded.
		if (_mortals == null) {
			_mortals = GetComponentsInChildren<MortalObject> (false);
		}
		bool isDying = false;
		foreach (MortalObject mortal in _mortals) {
			isDying = isDying || mortal.IsDying;
		}
		return isDying;
	}

	private IEnumerator CheckMortalsDying () {
		float time = Time.realtimeSinceStartup;
		// Like CheckDroppablesMovement, this loop sets timeOutReached when it hits the
		// timeout.
		while (IsObjectDying () && (Time.realtimeSinceStartup - time) < timeout) {
			yield return new WaitForSeconds (0.1f);
		}
		if ((Time.realtimeSinceStartup - time) >= timeout) {
			timeOutReached = true;
		}
		yield return new WaitForSeconds (0.1f);
		NoMoreBalls ();
	}

	/// <summary>
	/// Saves into a memento class specific for the Drop Game Mode.
	/// </summary>
	protected override void OnSaveToMemento (Caretaker caretaker) {
		// Only the drop count is saved; _totalGoals keeps its value from Init.
		GameModeBaseMemento memento = new GameModeBaseMemento ();
		memento.numGoals = _numGoals;
		caretaker.AddMemento (this, memento);
	}

	/// <summary>
	/// Sets the counters and max of goals
	/// </summary>
	/// <param name="memento">Memento.</param>
	public override void RestoreFromMemento (Memento memento) {
		GameModeBaseMemento mem = memento as GameModeBaseMemento;
		_numGoals = mem.numGoals;
		UpdateGoal ();
	}
}
