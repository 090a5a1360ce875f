using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Snapshot of game controller state restored on undo.
/// </summary>
public class GameControllerMemento : Memento {

	// Public vars needed for the Memento to work

	public int score;
	public int numBalls;
	public List<Vector3> ballsToUndo;

	public int scoreMultiplier;
	public List<GameObject> goals;
}
