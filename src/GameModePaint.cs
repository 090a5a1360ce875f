/*
 * Runs a painting level mode with up to four color goals. Init reads target counts from the
 * underscore-separated extra string, one per color slot, and registers every CanvasObject child as
 * a goal. Each TileColored message raises that color's count, refreshes the display and wins once
 * every count reaches its target. UpdateGoal also works out whether exactly one color is
 * unfinished, which enables the final-bounce zoom in RemainingGoalsUpdated and
 * OnTrajectoryPredicted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameModePaintMemento : Memento
{
    /// <summary>
    /// Painted count per color, copied when saved.
    /// </summary>
    public int[] numColorGoals;
}

public class GameModePaint : GameMode
{
    public bool OneColorLeft { get; private set; }
    public PaintColor LastColor { get; private set; }

    /// <summary>
    /// Both arrays are sized to the PaintColor enum, but only slots 0 to 3 are read, which
    /// UpdateGoal maps to GREEN, RED, PURPLE and YELLOW.
    /// </summary>
    int[] _numColorGoals;
    int[] _totalColorGoals;

    public override void Init()
    {
        Messenger.AddListener<CollisionableObject, Ball, PaintColor>("TileColored", OnTileColored);

        string[] extra = Level.Instance.SelectedLevel.extra.Split('_');

        _numColorGoals = new int[Enum.GetValues(typeof(PaintColor)).Length];
        _totalColorGoals = new int[Enum.GetValues(typeof(PaintColor)).Length];

        // Example: extra "5_0_3" sets green 5, red 0, purple 3 and yellow 0; a zero target counts
        // as already met.
        _totalColorGoals[0] = extra.Length >= 1 ? int.Parse(extra[0]) : 0;
        _totalColorGoals[1] = extra.Length >= 2 ? int.Parse(extra[1]) : 0;
        _totalColorGoals[2] = extra.Length >= 3 ? int.Parse(extra[2]) : 0;
        _totalColorGoals[3] = extra.Length >= 4 ? int.Parse(extra[3]) : 0;

        CollisionableObject[] objects = GetComponentsInChildren<CollisionableObject>();
        foreach(CollisionableObject _object in objects)
        {
            if (_object is CanvasObject)
            {
                // Goals are appended rather than reset, so gameController.goals must already
                // exist.
                gameController.goals.Add(_object.gameObject);
            }
        }

        UpdateGoal();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<CollisionableObject, Ball, PaintColor>("TileColored", OnTileColored);
    }

    public void OnTileColored(CollisionableObject collisionable, Ball ball, PaintColor color)
    {
        if (!_gameWon)
        {
            // Counts keep rising past the target; GetRemainingGoals caps them per color.
            _numColorGoals[(int)color]++;
            UpdateGoal();
            if (!gameAlreadyLost && !_gameWon && IsLevelWon)
            {
                if (SoundManager.Instance.GameSounds != null)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.lastHit, 1);
                }

                _gameWon = true;
                gameController.Win(collisionable.gameObject, ball);
            }
        }
    }

    public bool IsLevelWon
    {
        get
        {
            // All four targets must be met, and a zero target is met from the start.
            return _numColorGoals[0] >= _totalColorGoals[0] &&
                _numColorGoals[1] >= _totalColorGoals[1] &&
                _numColorGoals[2] >= _totalColorGoals[2] &&
                _numColorGoals[3] >= _totalColorGoals[3];
        }
    }

    public override bool CanWinInOneMove()
    {
        return false; // Game Mode is too complicated to CanWinInOneMove
    }

    /// <summary>
    /// Example: targets of green 5 and purple 3, with green 7 and purple 1 painted, give 5 + 1 = 6
    /// painted out of 8, so 2 remain.
    /// </summary>
    public override int GetRemainingGoals()
    {
        int paintedGoals = 0;
        int totalGoals = 0;
        if(_totalColorGoals[0] != 0)
        {
            paintedGoals += Mathf.Min(_numColorGoals[0], _totalColorGoals[0]);
            totalGoals += _totalColorGoals[0];
        }
        if (_totalColorGoals[1] != 0)
        {
            paintedGoals += Mathf.Min(_numColorGoals[1], _totalColorGoals[1]);
            totalGoals += _totalColorGoals[1];
        }
        if (_totalColorGoals[2] != 0)
        {
            paintedGoals += Mathf.Min(_numColorGoals[2], _totalColorGoals[2]);
            totalGoals += _totalColorGoals[2];
        }
        if (_totalColorGoals[3] != 0)
        {
            paintedGoals += Mathf.Min(_numColorGoals[3], _totalColorGoals[3]);
            totalGoals += _totalColorGoals[3];
        }
        return totalGoals - paintedGoals;
    }

    public override string GetGoalName()
    {
        return "Paint";
    }

    /// <summary>
    /// Counts are not capped here. With green 7 of 5 and purple 1 of 3, goals/total is 8/8, so this
    /// returns 0 while GetRemainingGoals returns 2.
    /// </summary>
    public override float GetRemainingGoalsPercentage()
    {
        float goals = 0;
        float totalGoals = 0;
        if (_totalColorGoals[0] != 0)
        {
            goals += _numColorGoals[0];
            totalGoals += _totalColorGoals[0];
        }
        if (_totalColorGoals[1] != 0)
        {
            goals += _numColorGoals[1];
            totalGoals += _totalColorGoals[1];
        }
        if (_totalColorGoals[2] != 0)
        {
            goals += _numColorGoals[2];
            totalGoals += _totalColorGoals[2];
        }
        if (_totalColorGoals[3] != 0)
        {
            goals += _numColorGoals[3];
            totalGoals += _totalColorGoals[3];
        }
        return 100f - Mathf.Round(Mathf.Clamp01(goals / totalGoals) * 100f);
    }

    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numColorGoals[0], _totalColorGoals[0], _numColorGoals[1], _totalColorGoals[1], _numColorGoals[2], _totalColorGoals[2], _numColorGoals[3], _totalColorGoals[3]);

        // Calculate OneColorLeft
        int nColorsPending = 0;
        if (_totalColorGoals[0] != 0 && _numColorGoals[0] < _totalColorGoals[0])
        {
            nColorsPending++;
            LastColor = PaintColor.GREEN;
        }
        if (_totalColorGoals[1] != 0 && _numColorGoals[1] < _totalColorGoals[1])
        {
            nColorsPending++;
            LastColor = PaintColor.RED;
        }
        if (_totalColorGoals[2] != 0 && _numColorGoals[2] < _totalColorGoals[2])
        {
            nColorsPending++;
            LastColor = PaintColor.PURPLE;
        }
        if (_totalColorGoals[3] != 0 && _numColorGoals[3] < _totalColorGoals[3])
        {
            nColorsPending++;
            LastColor = PaintColor.YELLOW;
        }
        OneColorLeft = (nColorsPending == 1);
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    public override void RemainingGoalsUpdated(int _remainingGoals)
    {
        remainingGoals = _remainingGoals;
        // Zoom checks run only when there is a final-bounce effect, between 1 and
        // remainingGoalsToActivateZoom goals are left, and a single color is unfinished. Each
        // listed CanvasObject checks against the live balls.
        if ((finalBounceEffect != null) && (remainingGoals > 0) && (remainingGoals <= remainingGoalsToActivateZoom) && OneColorLeft)
        {
            List<CollisionableObject> objectsPending = new List<CollisionableObject>();
            for (int i = 0; i < gameController.goals.Count; i++)
            {
                if (gameController.goals[i] != null)
                {
                    CollisionableObject colObj = gameController.goals[i].GetComponent<CollisionableObject>();
                    if (colObj is CanvasObject)
                    {
                        objectsPending.Add(colObj);
                        colObj.ActivateEffectCheck(gameController.ballsAlive);
                    }
                }
            }

            finalBounceEffect.ActivateEffectCheck(objectsPending);
        }
    }

    /// <summary>
    /// If the predicted path paints at least remainingGoals tiles of LastColor, the view zooms to
    /// the tile at index remainingGoals - 1 in the key order. With fewer tiles it zooms out, unless
    /// a different ball holds the zoom. Without a trajectory it always zooms out.
    /// </summary>
    public override void OnTrajectoryPredicted(Ball ball, TrajectoryData? _trajectoryData)
    {
        if (_trajectoryData.HasValue)
        {
            TrajectoryData trajectoryData = _trajectoryData.Value;
            if ((!_gameWon) && (trajectoryData.paintedTiles[LastColor].Keys.Count >= remainingGoals))
            {
                CollisionableObject _finalCandidate = new List<CollisionableObject>(trajectoryData.paintedTiles[LastColor].Keys)[remainingGoals - 1];
                finalBounceEffect.ZoomIn(ball, _finalCandidate, trajectoryData.paintedTiles[LastColor][_finalCandidate], true);
            }
            else
            {
                if ((!_gameWon) && (trajectoryData.paintedTiles[LastColor].Keys.Count < remainingGoals))
                {
                    if ((!finalBounceEffect.IsZoomed) || (finalBounceEffect.WinningBall == ball))
                    {
                        finalBounceEffect.ZoomOut(false);
                    }
                }
            }
        }
        else
        {
            finalBounceEffect.ZoomOut(false);
        }
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModePaintMemento memento = new GameModePaintMemento();
        // Cloning keeps later painting from changing the saved counts.
        memento.numColorGoals = _numColorGoals == null ? null : (int[])_numColorGoals.Clone();
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModePaintMemento myMemento = memento as GameModePaintMemento;
        _numColorGoals = myMemento.numColorGoals;
        UpdateGoal();
    }
}
