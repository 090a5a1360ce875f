using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Memento for Game Mode Collisions
/// </summary>
public class GameModeCollisionsMemento : Memento {
	public int numYellowGoals;
	public int numTorchGoals;
	public int numTrollsCrystalsGoals;
	public int numTrollsGoals;
	public int totalTrollsCrystalsGoals;
	/// <summary>
	/// Instance IDs of goals already counted, so a goal is not counted twice.
	/// </summary>
	public int[] processedGoals;

	/// <summary>
	/// Constructor with an initial capacity for an array. This method is not linear in size in memory and removing an entry in an array does not change
	/// the allocated memory size.
	/// </summary>
	public GameModeCollisionsMemento (int initialCapacity) {
		// Sized to the exact number of processed goals at save time; OnSaveToMemento fills every
		// slot.
		processedGoals = new int[initialCapacity];
	}
}

/// <summary>
/// Game Mode Collsions: for those levels where the player needs to destroy some objects on the Level. It can have as objective destroy:
/// * destroy yellow bricks
/// * destroy trolls
/// * destroy torches
/// * destroy trolls crystals
/// * also a level can have a more than one objective (ex destroy yellow bricks and torches) 
/// </summary>
public class GameModeCollisions : GameMode {	
	private int _numYellowGoals;
	private int _numTorchGoals;
	private int _numTrollsCrystalsGoals;
	private int _numTrollsGoals;

	private int _totalYellowGoals;
	private int _totalTorchGoals;
	private int _totalTrollsCrystalsGoals;
	private int _totalTrollsGoals;
	/// <summary>
	/// Number of troll crystals that must be collected to win, which is the total minus the losses
	/// allowed by the level's extra value.
	/// </summary>
	private int _minTrollCrystalGoals;

	private List<int> processedGoals;

	private bool addObjectHit;
	private int lastRemainingYellowGoals;
	private int lastRemainingTorches;


	/// <summary>
	/// Initializes the level and populates the list of goals. It controls the different goals: yellow bricks, torches, trolls crystals and trolls.
	/// </summary>
	public override void Init () {
		Messenger.AddListener<CollisionableObject, Ball> ("ObjectHit", OnObjectHit);
		Messenger.AddListener ("TrollCrystalDestroyed", OnTrollCrystalDestroyed);
		CollisionableObject[] goals = GetComponentsInChildren<CollisionableObject>();
		foreach (CollisionableObject goal in goals) {
			if (goal.isGoal) {
				if (goal is Torch) {
					_totalTorchGoals++;
				} else if (goal is TrollCrystal) {
					_totalTrollsCrystalsGoals++;
				} else if (goal is Troll) {
					_totalTrollsGoals++;
				} else {
					// Every goal that is not a torch, troll crystal or troll counts as a yellow
					// goal.
					_totalYellowGoals++;
				}
				gameController.goals.Add (goal.gameObject);
			}
		}
		processedGoals = new List<int> (_totalTorchGoals + _totalTrollsCrystalsGoals + _totalTrollsGoals + _totalYellowGoals);
		GetExtraInfo(Level.Instance.SelectedLevel.type, Level.Instance.SelectedLevel.extra);
		UpdateGoal ();
	}

	public override bool CanWinInOneMove() {
		// A single shot can win with at most one torch and one yellow goal left, or with up to two
		// yellow goals and no torches. These values are refreshed only in OnSaveToMemento.
		return ((lastRemainingTorches <= 1 && lastRemainingYellowGoals <= 1) || (lastRemainingYellowGoals <= 2 && lastRemainingTorches < 1));
	}

	public override int GetRemainingGoals() {
		int scored = 0;
		int total = 0;
		// Only one goal family is reported, chosen by priority: yellow (plus torches), then
		// trolls, then crystals, then torches. This must match GetGoalName and
		// GetRemainingGoalsPercentage.
		if (_totalYellowGoals != 0) {
			scored = _numYellowGoals;
			total = _totalYellowGoals;
			if (_totalTorchGoals != 0) {
				scored += _numTorchGoals;
				total += _totalTorchGoals;
			}
		} else if (_totalTrollsGoals != 0) {
			scored = _numTrollsGoals;
			total = _totalTrollsGoals;
		} else if (_totalTrollsCrystalsGoals != 0) {
			scored = _numTrollsCrystalsGoals;
			total = _totalTrollsCrystalsGoals;
		} else if (_totalTorchGoals != 0) {
			scored = _numTorchGoals;
			total = _totalTorchGoals;
		}
		return (total - scored);
	}

	public override string GetGoalName() {
		string spriteName = string.Empty;
		if (_totalYellowGoals != 0) {
			if (_totalTorchGoals != 0) {
				spriteName = "Blocks&Torches";
			} else {
				spriteName = "Blocks";
			}
		} else if (_totalTrollsGoals != 0) {
			spriteName = "Trolls";
		} else if (_totalTrollsCrystalsGoals != 0) {
			spriteName = "TrollGems";
		} else if (_totalTorchGoals != 0) {
			spriteName = "Torches";
		}
		return spriteName;
	}

	public override float GetRemainingGoalsPercentage() {
		float scored = 0;
		float total = 0;
		if (_totalYellowGoals != 0) {
			scored = _numYellowGoals;
			total = _totalYellowGoals;
			if (_totalTorchGoals != 0) {
				scored += _numTorchGoals;
				total += _totalTorchGoals;
			}
		} else if (_totalTrollsGoals != 0) {
			scored = _numTrollsGoals;
			total = _totalTrollsGoals;
		} else if (_totalTrollsCrystalsGoals != 0) {
			scored = _numTrollsCrystalsGoals;
			total = _totalTrollsCrystalsGoals;
		} else if (_totalTorchGoals != 0) {
			scored = _numTorchGoals;
			total = _totalTorchGoals;
		}
		return (100 - Mathf.Round(Mathf.Clamp01 (scored / total) * 100));
	}

	protected override void OnDestroy () {
		base.OnDestroy ();
		Messenger.RemoveListener<CollisionableObject, Ball> ("ObjectHit", OnObjectHit);
		Messenger.RemoveListener ("TrollCrystalDestroyed", OnTrollCrystalDestroyed);
	}

	public override void NoMoreBalls() {
		if (!_gameWon) {
			if (lastRemainingTorches > 0) {
				// Delayed by 1.2 s when torches remain, which gives hits still in progress time to
				// count before the popover.
				StartCoroutine (MoreBallsDelayed());
			} else {
				gameController.ShowMoreBallsPopover ();
			}
		}
	}

	private IEnumerator MoreBallsDelayed() {
		yield return new WaitForSeconds (1.2f);
		gameController.ShowMoreBallsPopover ();
	}

	/// <summary>
	/// Gets extra information from levelType ande extra string from Level. This is useful for the Trolls crystals game mode. 
	/// </summary>
	public void GetExtraInfo(LevelType type, string extra) {
		switch (type) {
		case LevelType.TROLLS_CRYSTALS:
			// The level's extra value is the number of crystals that may be lost. For example, 5
			// crystals with extra "2" means 3 must be collected. int.Parse throws on non-numeric
			// text.
			_minTrollCrystalGoals = _totalTrollsCrystalsGoals - (string.IsNullOrEmpty(extra) ? 0 : int.Parse(extra));
			break;
		default:
			break;
		}
	}

	private void OnTrollCrystalDestroyed() {
		// A destroyed crystal leaves both the collected count and the total. When the total falls
		// below the required minimum, the level is lost.
		_numTrollsCrystalsGoals--;
		_totalTrollsCrystalsGoals--;
		UpdateGoal ();
		if (_minTrollCrystalGoals > _totalTrollsCrystalsGoals) {
			gameController.Lose (LoseType.TROLL_CRYSTAL_DESTROYED);
		}
	}

	private void OnObjectHit (CollisionableObject objectHit, Ball ball) {
		if (objectHit.isGoal) {
			// Trolls are never added to processedGoals, because each hit toggles them.
			if (!(objectHit is Troll) && processedGoals.Contains (objectHit.GetInstanceID ())) {
				return;
			}
			addObjectHit = true;
			if (objectHit is Torch) {
				_numTorchGoals++;
			} else if (objectHit is TrollCrystal) {
				// A crystal counts only on a hit where GetActualHits is 0; other hits are not
				// recorded as processed.
				if (((TrollCrystal)objectHit).GetActualHits == 0) {
					_numTrollsCrystalsGoals++;
				} else {
					addObjectHit = false;
				}
			} else if (objectHit is Troll) {
				// Hitting a troll toggles it: an unlit troll counts up, a lit one counts down.
				if (!((Troll)objectHit).isIlluminated) {
					_numTrollsGoals++;
				} else {
					_numTrollsGoals--;
				}
				addObjectHit = false;
			} else if (objectHit is MortalObject) {
				// A mortal counts only on the hit that brings its hits up to hitsResistance;
				// earlier hits are not marked as processed, so it can still be counted later.
				if ((objectHit as MortalObject).GetCurrentHits == (objectHit as MortalObject).hitsResistance) {
					_numYellowGoals++;
				} else {
					addObjectHit = false;
				}
			}

			if (addObjectHit) {
				processedGoals.Add (objectHit.GetInstanceID ());
			}

			UpdateGoal ();

			if (!gameAlreadyLost && !_gameWon && IsLevelWon(Level.Instance.SelectedLevel.type)) {
				if (SoundManager.Instance.GameSounds != null) {
					SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.lastHit, 1f, 0f, null);
				}
				_gameWon = true;
				gameController.Win(objectHit.gameObject, ball);
			}
		}
	} 

	/// <summary>
	/// Checks if a level is won according to the level type and if the number of objectes destroyed.
	/// </summary>
	private bool IsLevelWon(LevelType levelType) {
		bool won = false;
		switch (levelType) {
		case LevelType.COLORED:
			won = (_numYellowGoals >= _totalYellowGoals);
			break;
		case LevelType.TORCH:
			won = (_numTorchGoals >= _totalTorchGoals);
			break;
		case LevelType.COLORED_AND_TORCH:
			won = (_numYellowGoals >= _totalYellowGoals) && (_numTorchGoals >= _totalTorchGoals);
			break;
		case LevelType.TROLLS_CRYSTALS:
			won = (_numTrollsCrystalsGoals >= _minTrollCrystalGoals);
			break;
		case LevelType.TROLLS:
			won = (_numTrollsGoals >= _totalTrollsGoals);
			break;
		default:
			break;
		}
		return won;
	}
		
	/// <summary>
	/// Updates the goals according to the level's objective and the different types
	/// </summary>
	public override void UpdateGoal() {
		// With no selected level, the display falls back to COLORED.
		LevelType levelType = (Level.Instance.SelectedLevel == null ? LevelType.COLORED : Level.Instance.SelectedLevel.type);
		switch (levelType) {
		case LevelType.COLORED:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numYellowGoals, _totalYellowGoals, -1, -1, -1, -1, -1, -1);
			break;
		case LevelType.TORCH:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numTorchGoals, _totalTorchGoals, -1, -1, -1, -1, -1, -1);
			break;
		case LevelType.COLORED_AND_TORCH:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numYellowGoals, _totalYellowGoals, _numTorchGoals, _totalTorchGoals, -1, -1, -1, -1);
			break;
		case LevelType.TROLLS_CRYSTALS:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numTrollsCrystalsGoals, _minTrollCrystalGoals, -1, -1, -1, -1, -1, -1);
			break;
		case LevelType.TROLLS:
			gameController.goalContainer.SetGoal (Level.Instance.SelectedLevel, _numTrollsGoals, _totalTrollsGoals, -1, -1, -1, -1, -1, -1);
			break;
		default:
			break;
		}
		RemainingGoalsUpdated (GetRemainingGoals ());
	}

	/// <summary>
	/// Saves into a memento class specific for the Collisions Game Mode.
	/// </summary>
	protected override void OnSaveToMemento (Caretaker caretaker) {
		GameModeCollisionsMemento memento = new GameModeCollisionsMemento (processedGoals.Count);
		memento.numTorchGoals = _numTorchGoals;
		memento.numTrollsCrystalsGoals = _numTrollsCrystalsGoals;
		memento.numTrollsGoals = _numTrollsGoals;
		memento.numYellowGoals = _numYellowGoals;
		memento.totalTrollsCrystalsGoals = _totalTrollsCrystalsGoals;

		// Starts from the yellow total, adds each active mortal that is covered or needs two or
		// more hits, then subtracts the destroyed count. For example, 4 total with 1 needing more
		// hits and 2 destroyed gives 4+1-2=3.
		lastRemainingYellowGoals = _totalYellowGoals;
		foreach (GameObject goal in gameController.goals) {
			MortalObject mortal = goal.GetComponent<MortalObject> ();
			if (mortal != null && goal.activeSelf) {
				if (mortal.IsCovered || mortal.GetCurrentHits < mortal.hitsResistance - 1) {
					lastRemainingYellowGoals++;
				}
			}
		}
		lastRemainingYellowGoals -= _numYellowGoals;
		lastRemainingTorches = _totalTorchGoals - _numTorchGoals;

		for (int i = 0, count = processedGoals.Count; i < count; i++) {
			memento.processedGoals [i] = processedGoals [i];
		}
		caretaker.AddMemento (this, memento);
	}

	/// <summary>
	/// Sets the counters of the remaining objects to destroy, the ammount of objects destroyed and what objects have been destroyed.
	/// </summary>
	/// <param name="memento">Memento.</param>
	public override void RestoreFromMemento (Memento memento) {
		GameModeCollisionsMemento mem = memento as GameModeCollisionsMemento;
		_numTorchGoals = mem.numTorchGoals;
		_numTrollsCrystalsGoals = mem.numTrollsCrystalsGoals;
		_numTrollsGoals = mem.numTrollsGoals;
		_numYellowGoals = mem.numYellowGoals;
		_totalTrollsCrystalsGoals = mem.totalTrollsCrystalsGoals;
		// Rebuilt from the saved IDs so that goals counted after the snapshot can be counted
		// again.
		processedGoals.Clear ();
		for (int i = 0, count = mem.processedGoals.Length; i < count; i++) {
			processedGoals.Add (mem.processedGoals [i]);
		}
		UpdateGoal ();
	}
}
