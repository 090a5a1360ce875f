/*
 * Carries one predicted trajectory result: the sampled points, goals collided, objects passed
 * nearby, the last goal with an index, an int per object for each paint colour, and the visual
 * line data. As a struct, copies share the same list and dictionary instances, so a change made
 * through one copy shows in all of them.
 */
using UnityEngine;
using System.Collections.Generic;

public struct TrajectoryData
{
    public List<Vector3> trajectory;
    public List<CollisionableObject> goalsCollided;
    public List<CollisionableObject> objectsCloseButNotCollided;
    public CollisionableObject lastGoalInTrajectory;
    public int lastGoalPositionIndex;
    public Dictionary<PaintColor, Dictionary<CollisionableObject, int>> paintedTiles;
    public TrajectoryLineData lineData;  // toda la data para la linea, visual

    public TrajectoryData(List<Vector3> _trajectory, List<CollisionableObject> _goalsCollided, List<CollisionableObject> _objecsCloseButNotCollided, CollisionableObject _lastGoalInTrajectory, int _lastGoalPositionIndex, Dictionary<PaintColor, Dictionary<CollisionableObject, int>> _paintedTiles)
    {
        trajectory = _trajectory;
        goalsCollided = _goalsCollided;
        objectsCloseButNotCollided = _objecsCloseButNotCollided;
        lastGoalInTrajectory = _lastGoalInTrajectory;
        lastGoalPositionIndex = _lastGoalPositionIndex;
        paintedTiles = _paintedTiles;
        // This shorter constructor leaves line data with null lists and a zero indicator position;
        // the other constructor supplies real line visuals.
        lineData = new TrajectoryLineData(null, null, null, default(Vector2));
    }
    public TrajectoryData(List<Vector3> _trajectory, List<CollisionableObject> _goalsCollided, List<CollisionableObject> _objecsCloseButNotCollided, CollisionableObject _lastGoalInTrajectory, int _lastGoalPositionIndex, Dictionary<PaintColor, Dictionary<CollisionableObject, int>> _paintedTiles, TrajectoryLineData _lineData)
    {
        trajectory = _trajectory;
        goalsCollided = _goalsCollided;
        objectsCloseButNotCollided = _objecsCloseButNotCollided;
        lastGoalInTrajectory = _lastGoalInTrajectory;
        lastGoalPositionIndex = _lastGoalPositionIndex;
        paintedTiles = _paintedTiles;
        lineData = _lineData;
    }
}
