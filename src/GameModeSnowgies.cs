/*
 * Runs a level mode whose goal is destroying snowgies. Each "SnowgieDestroyed" message bumps the
 * goal count and wins the level once the total from the level's snowgie table is reached. When the
 * last ball of a turn dies, the turn counter advances. After "TURNS" turns, or when no snowgie is
 * alive, RandomSnowgies refills up to a capped number. A coroutine then optionally moves them
 * while finger input is filtered. Mementos save the count, the turn counter and a copy of the
 * current snowgie list so undo can destroy snowgies spawned later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameModeSnowgies : GameModeCollisions
{
    public int SnowgiesInFloor;

    protected int _totalSnowgiesGoals;
    protected int _numSnowgiesGoals;
    protected int _maxRamdonSnowgies;
    protected bool _moveSnowgies;

    private int _turns;

    private RandomSnowgies _randomSnowgies;

    /// <summary>
    /// Needs a RandomSnowgies child under gameController. Every Snowgie found in the scene at this
    /// point is registered as a goal. A missing "TOTAL" key leaves the total at its previous value,
    /// 0 on a fresh instance, while "MAX" is read straight into the field.
    /// </summary>
    public override void Init()
    {
        Messenger.AddListener<Snowgie>("SnowgieDestroyed", OnSnowgieDestroyed);
        Messenger.AddListener("SnowgieInFloor", OnSnowgieInFloor);

        int snowgies;
        if (Level.Instance.SelectedLevel.snowgies.TryGetValue("TOTAL", out snowgies))
        {
            _totalSnowgiesGoals = snowgies;
        }

        Level.Instance.SelectedLevel.snowgies.TryGetValue("MAX", out _maxRamdonSnowgies);

        _moveSnowgies = Level.Instance.SelectedLevel.snowgies["MOVE"] != 0;

        _randomSnowgies = gameController.GetComponentInChildren<RandomSnowgies>();
        _randomSnowgies.Init(_maxRamdonSnowgies);

        var allSnowgies = FindObjectsOfType(typeof(Snowgie));
        foreach (var snowgie in allSnowgies)
        {
            var go = (snowgie as Snowgie).gameObject;
            gameController.goals.Add(go);
        }

        GetExtraInfo(Level.Instance.SelectedLevel.type, Level.Instance.SelectedLevel.extra);

        UpdateGoal();
    }

    private void OnSnowgieInFloor()
    {
        SnowgiesInFloor++;
    }

    public override void UpdateGoal()
    {
        // With no selected level the fallback type is COLORED, so only SNOWGIE levels push counts
        // to the goal container, but the remaining count is always reported.
        LevelType levelType = Level.Instance.SelectedLevel == null ? LevelType.COLORED : Level.Instance.SelectedLevel.type;
        switch (levelType)
        {
            case LevelType.SNOWGIE:
                gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numSnowgiesGoals, _totalSnowgiesGoals);
                break;
        }

        this.RemainingGoalsUpdated(this.GetRemainingGoals());
    }

    public override int GetRemainingGoals()
    {
        return _totalSnowgiesGoals - _numSnowgiesGoals;
    }

    public override string GetGoalName()
    {
        return string.Empty;
    }

    public int CurrentGoals()
    {
        return _numSnowgiesGoals;
    }

    public override bool CanWinInOneMove()
    {
        return true;
    }

    public override float GetRemainingGoalsPercentage()
    {
        // Reports the percentage still to go. Example: 3 of 4 destroyed gives 0.75, rounded to 75,
        // so 25 is returned. Clamp01 keeps the result at 0 once the goal count passes the total.
        return 100.0f - Mathf.Round(Mathf.Clamp01((float)_numSnowgiesGoals / _totalSnowgiesGoals) * 100);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<Snowgie>("SnowgieDestroyed", OnSnowgieDestroyed);
        Messenger.RemoveListener("SnowgieInFloor", OnSnowgieInFloor);
    }

    public override void BallDied(Ball ball)
    {
        // Acts only at the end of a turn: no ball alive, game not won, and not inside an undo, so
        // undone deaths do not advance turns.
        if (!GameMode._gameWon && !gameController.undoInProgress && gameController.numBallsAlive == 0)
        {
            var refilledSnowgies = false;
            var moveSnowgies = false;

            ++_turns;

            // Dead snowgies that still exist are found here but are not counted as remaining.
            var activeSnowgies = FindObjectsOfType(typeof(Snowgie));
            var remainingSnowgies = 0;
            foreach (var snowgie in activeSnowgies)
            {
                if (!(snowgie as Snowgie).dead)
                {
                    remainingSnowgies++;
                }
            }

            var turnsForRefill = Level.Instance.SelectedLevel.snowgies["TURNS"];
            // Example: with TURNS = 3 a refill happens when the third turn ends, or sooner as soon
            // as no live snowgie is left; the counter then restarts.
            if (_turns >= turnsForRefill || remainingSnowgies == 0)
            {
                _turns = 0;

                // Counts MortalObjects beyond the number of Snowgie objects found; with none left
                // the level is lost instead of refilling.
                var mortalObjects = FindObjectsOfType(typeof(MortalObject)).Length - activeSnowgies.Length;
                if (mortalObjects == 0)
                {
                    gameController.Lose(LoseType.FRAGILE_OBJECT_BROKEN);
                    return;
                }

                // The refill size is the smallest of the remaining goals, the "MAX" value and the
                // spare mortal objects. Example: 5 remaining, MAX 3, 2 spare gives 2.
                var maxRandomSnowgies = MaxRandomSnowgies();
                if (mortalObjects < maxRandomSnowgies)
                {
                    maxRandomSnowgies = mortalObjects;
                }

                moveSnowgies = _randomSnowgies.RefillSnowgies(maxRandomSnowgies);

                refilledSnowgies = true;
            }

            if (_moveSnowgies)
            {
                // On moving levels snowgies move after every turn. The delay waits out the refill
                // animation only when RefillSnowgies returned true.
                StartCoroutine(MoveSnowgies(true, moveSnowgies ? _randomSnowgies.snowgiesRefillTime + 0.1f : 0));
            }
            else if (refilledSnowgies)
            {
                // On static levels a move pass with false runs only after a refill, once the
                // refill time has passed.
                StartCoroutine(MoveSnowgies(false, _randomSnowgies.snowgiesRefillTime + 0.1f));
            }
        }
    }

    private IEnumerator MoveSnowgies(bool moveSnowgies, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Finger drag and release messages are filtered while snowgies move; the empty array at
        // the end clears the filter on both the win and the lose path.
        Messenger.Broadcast("FilterMessages", new string[] { "FingerMoved", "FingerUp" }, false);

        var canWin = _randomSnowgies.MoveSnowgies(moveSnowgies);
        if (!canWin)
        {
            gameController.Lose(LoseType.FRAGILE_OBJECT_BROKEN);
        }
        else
        {
            yield return new WaitForSeconds(1.3f);
        }

        Messenger.Broadcast("FilterMessages", new string[0], false);
    }

    private void OnSnowgieDestroyed(Snowgie snowgie)
    {
        _numSnowgiesGoals++;
        UpdateGoal();

        // The shared static _gameWon flag and gameAlreadyLost make Win fire once, even if more
        // destroy messages arrive afterward.
        if (!gameAlreadyLost && !GameMode._gameWon && _numSnowgiesGoals >= _totalSnowgiesGoals)
        {
            GameMode._gameWon = true;
            gameController.Win(snowgie.gameObject, null);
        }
    }

    private int MaxRandomSnowgies()
    {
        return GetRemainingGoals() < _maxRamdonSnowgies ? GetRemainingGoals() : _maxRamdonSnowgies;
    }

    #region Memento

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        var memento = new GameModeSnowgiesMemento();

        memento.numSnowgiesGoals = _numSnowgiesGoals;
        memento.turns = _turns;

        // A copy is stored so later changes to the live list do not alter the saved state.
        memento.actualSnowgies = new List<Snowgie>();
        foreach (var snowgie in _randomSnowgies.actualSnowgies)
        {
            memento.actualSnowgies.Add(snowgie);
        }

        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        var actualMemento = memento as GameModeSnowgiesMemento;

        _numSnowgiesGoals = actualMemento.numSnowgiesGoals;
        _turns = actualMemento.turns;

        // Collected first and removed afterward, because removing from a List during its own
        // foreach throws InvalidOperationException.
        var deleteList = new List<Snowgie>();
        foreach (var snowgie in _randomSnowgies.actualSnowgies)
        {
            // Null entries are skipped. Any snowgie not in the saved list appeared after the save
            // and is destroyed.
            if (snowgie != null && !actualMemento.actualSnowgies.Contains(snowgie))
            {
                deleteList.Add(snowgie);
            }
        }
        foreach (var snowgie in deleteList)
        {
            _randomSnowgies.actualSnowgies.Remove(snowgie);
            Destroy(snowgie.gameObject);
        }

        UpdateGoal();
    }

    #endregion
}
