using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Memento for GameMode
/// </summary>
public class GameModeBaseMemento : Memento {
	/// <summary>
	/// Goal counter for modes that track a single count.
	/// </summary>
	public int numGoals;
}


/// <summary>
/// Base class for game modes to be implemented
/// </summary>
public abstract class GameMode : Originator {

	/// <summary>
	/// Zoom checks begin only once the remaining goals drop to this number or fewer.
	/// </summary>
	protected int remainingGoalsToActivateZoom = 3;
	protected bool gameAlreadyLost;
	/// <summary>
	/// Static, so it is shared by every GameMode instance; OnEnable resets it for each new level.
	/// </summary>
	static protected bool _gameWon = false;

	protected int remainingGoals;

	public GameController gameController;
	public FinalBounceEffect finalBounceEffect;

	/// <summary>
	/// Returns if the player can win or not
	/// </summary>
	public abstract bool CanWinInOneMove();
	/// <summary>
	/// Returns how many goals do the player needs to reach the victory
	/// </summary>
	public abstract int GetRemainingGoals ();
	/// <summary>
	/// Gets the name of the sprite asociated to the goals remaining to reach
	/// </summary>
	public abstract string GetGoalName ();
	/// <summary>
	/// Gets the percentage for the goals to score. Example, 100% will be 0 goals, 50% will be some goals and 0% will be all goals scored and victory.
	/// </summary>
	public abstract float GetRemainingGoalsPercentage ();
	/// <summary>
	/// Updates the state of the goals.
	/// </summary>
	public abstract void UpdateGoal ();

	/// <summary>
	/// Static method to know if the Game has been won previously. Useful to exit from coroutines or prevent execution path when a level have been won.
	/// </summary>
	public static bool GameWon () {
		return _gameWon;
	}

	public virtual void Init() {

	}

	/// <summary>
	/// Shows the more balls popover.
	/// </summary>
	public virtual void ShowMoreBallsPopover () {
		gameController.ShowMoreBallsPopover ();
		// Marks the game as lost so that a later win check cannot fire a victory after the
		// popover.
		gameAlreadyLost = true;
	}

	/// <summary>
	/// Event added to OnEnable in case the class extends it. Resets the flag of Game Won.
	/// </summary>
	protected virtual void OnEnable () {
		_gameWon = false;
	}

	/// <summary>
	/// Callback to notify when a ball died.
	/// </summary>
	public virtual void BallDied (Ball ball) {

	}

	/// <summary>
	/// Callback to notify when there are no more balls to show. Activates if the player could not win and shows the popover
	/// </summary>
	public virtual void NoMoreBalls () {
		if (!_gameWon) {
			gameController.ShowMoreBallsPopover ();
		}
	}

	/// <summary>
	/// Callback to notify when the goals are updated. Managed to trigger animations. 
	/// </summary>
	/// <param name="_remainingGoals">the remaining goals to score</param>
	public virtual void RemainingGoalsUpdated (int _remainingGoals) {
		remainingGoals = _remainingGoals;
		// The effect runs only while 1 to remainingGoalsToActivateZoom goals are left; with 0 left
		// the level is already done.
		if (finalBounceEffect != null && remainingGoals > 0 && remainingGoals <= remainingGoalsToActivateZoom) {
			List<CollisionableObject> goalsObjects = new List<CollisionableObject> ();
			for (int i = 0; i < gameController.goals.Count; i++) {
				if (gameController.goals[i] != null) {
					CollisionableObject goal = gameController.goals [i].GetComponent<CollisionableObject> ();
					if (goal.IsAlive) {
						if (goal is MortalObject) {
							// A mortal goal counts only if one more hit kills it and it is not
							// already dying. For example, hitsResistance 3 with 1 current hit
							// gives 2 > 1, so it is skipped.
							if ((goal as MortalObject).IsDying || (goal as MortalObject).hitsResistance - (goal as MortalObject).GetCurrentHits > 1) {
								continue;
							}
						}
						goalsObjects.Add (goal);
						goal.ActivateEffectCheck (gameController.ballsAlive);
					}
				}
			}
			finalBounceEffect.ActivateEffectCheck (goalsObjects);
		}
	}


	/// <summary>
	/// Callback to trigger when the trajectory is triggered.
	/// </summary>
	/// <param name="ball">The ball that contains the trajectory.</param>
	/// <param name="_trajectoryData">the trajectory information.</param>
	public virtual void OnTrajectoryPredicted (Ball ball, TrajectoryData? _trajectoryData) {
		if (!_trajectoryData.HasValue) {
			finalBounceEffect.ZoomOut (false);
		} else {
			TrajectoryData trajectoryData = _trajectoryData.Value;
			// The predicted shot reaches every remaining goal, so the zoom-in is flagged as a
			// certain win.
			if (!_gameWon && trajectoryData.goalsCollided.Count >= remainingGoals) {
				finalBounceEffect.ZoomIn (ball, trajectoryData.lastGoalInTrajectory, trajectoryData.lastGoalPositionIndex, true);
			} else if (!_gameWon && trajectoryData.goalsCollided.Count < remainingGoals && trajectoryData.goalsCollided.Count + trajectoryData.objectsCloseButNotCollided.Count >= remainingGoals && !(ball is Fireball)) {
				// Near-miss zoom is skipped when the last goal comes within the first 5 trajectory
				// positions.
				if (trajectoryData.lastGoalPositionIndex < 5) {
					return;
				}
				finalBounceEffect.ZoomIn (ball, trajectoryData.lastGoalInTrajectory, trajectoryData.lastGoalPositionIndex, false);
			} else if (!_gameWon && trajectoryData.goalsCollided.Count < remainingGoals) {
				// Zoom out only when not zoomed, or when zoomed on this same ball, so that another
				// ball's prediction does not cancel an active zoom.
				if (!finalBounceEffect.IsZoomed || finalBounceEffect.WinningBall == ball) {
					finalBounceEffect.ZoomOut (false);
				}
			}
		}
	}
}
