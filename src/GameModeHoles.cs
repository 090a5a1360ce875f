/*
 * Runs a level mode whose goals are ice covers over holes. Init reads each cover's resistance from
 * one digit per character of the level's extra string and counts the covers above 1 as goals. The
 * covers are set up either at once or, when randomGoals is non-zero, after the first
 * StartAnimationInProgress message and a sneeze animation. HoleHit refreshes the display, and each
 * HoleUncovered lowers the count until zero wins the level.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameModeHoles : GameMode
{
    bool _initialized = false;
    bool showSnowgieCovers = false;
    HoleCovers _holeCovers;
    int _coveredHoles;
    int _initialCoveredHoles;

    int lastCoveredHoles;
    int lastRequiredHits;

    Dictionary<int, int> _holeCoversResistances;

    public override void Init()
    {
        Messenger.AddListener("HoleHit", this.UpdateGoal);
        Messenger.AddListener<HoleCover>("HoleUncovered", OnHoleUncovered);

        _holeCovers = GetComponentInChildren<HoleCovers>();

        gameController.goals = new List<GameObject>();
        foreach (HoleCover cover in _holeCovers.covers)
        {
            gameController.goals.Add(cover.gameObject);
        }

        string resistanceString = Level.Instance.SelectedLevel.extra;
        _coveredHoles = 0;
        _initialCoveredHoles = 0;
        _holeCoversResistances = new Dictionary<int, int>();

        // Example: extra "312" gives the resistances {0:3, 1:1, 2:2} and two covered holes. A
        // non-digit character makes int.Parse throw.
        foreach (char c in resistanceString)
        {
            var coverIndex = _holeCoversResistances.Count;
            _holeCoversResistances[coverIndex] = int.Parse(c.ToString());
            if (_holeCoversResistances[coverIndex] > 1)
            {
                _coveredHoles++;
                _initialCoveredHoles++;
            }
        }

        UpdateGoal();

        showSnowgieCovers = Level.Instance.SelectedLevel.randomGoals == 0 ? false : true;

        // El snowgie sopla el hielo -> Mostramos los holeCovers
        if (showSnowgieCovers)
        {
            // The handler removes this listener itself, so the covers are set up only once.
            Messenger.AddListener<float>("StartAnimationInProgress", StartAnimationInProgress);            
        }
        else
        {
            _holeCovers.Init(_holeCoversResistances, showSnowgieCovers);
        }
    }

    private void StartAnimationInProgress(float percentaje)
    {
        // Any non-negative progress triggers the setup; the _initialized flag and the listener
        // removal keep it to a single run.
        if (percentaje >= 0 && !_initialized)
        {
            _initialized = true;

            Messenger.RemoveListener<float>("StartAnimationInProgress", StartAnimationInProgress);
            GameController.instance.elsaController.SneezeHoles(() =>
            {
                _holeCovers.Init(_holeCoversResistances, showSnowgieCovers);
            });

        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("HoleHit", this.UpdateGoal);
        Messenger.RemoveListener<HoleCover>("HoleUncovered", OnHoleUncovered);
    }

    public override bool CanWinInOneMove()
    {
        int remainingHitsRequired = 0;
        int remainingHits = 0;
        for (int i = 0; i < _holeCovers.covers.Length; i++)
        {
            remainingHits = _holeCovers.covers[i].GetLives - _holeCovers.covers[i].GetCurrentHits;
            if (remainingHits > 0)
            {
                remainingHitsRequired += remainingHits;
            }
        }

        // True only when exactly one hit remains now and the last saved memento also recorded one
        // covered hole and one required hit.
        return remainingHitsRequired == 1 && lastCoveredHoles == 1 && lastRequiredHits == 1;
    }

    public override int GetRemainingGoals()
    {
        return _coveredHoles;
    }

    public override string GetGoalName()
    {
        return "IceCovers";
    }

    public override float GetRemainingGoalsPercentage()
    {
        // Example: 4 initially covered with 1 left give 0.25, which becomes 25, so the method
        // returns 75.
        return 100f - Mathf.Round(Mathf.Clamp01((float)this._coveredHoles / (float)this._initialCoveredHoles) * 100f);
    }

    public override void NoMoreBalls()
    {
        // The popover is delayed one second and is skipped if the level was won in the meantime.
        Invoke("DelayedNoMoreBalls", 1f);
    }

    private void DelayedNoMoreBalls()
    {
        if (!_gameWon)
        {
            gameController.ShowMoreBallsPopover();
        }
    }

    private void OnHoleUncovered(HoleCover holeCover)
    {
        _coveredHoles--;
        gameController.goals.Remove(holeCover.gameObject);
        UpdateGoal();

        if (!gameAlreadyLost && !_gameWon && _coveredHoles <= 0)
        {
            _gameWon = true;
            gameController.Win(null, null);
        }
    }

    public override void UpdateGoal()
    {
        // Shows the uncovered count against the initial count.
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _initialCoveredHoles - _coveredHoles, _initialCoveredHoles, -1, -1, -1, -1, -1, -1);
        RemainingGoalsUpdated(GetRemainingGoals());
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeBaseMemento memento = new GameModeBaseMemento();
        memento.numGoals = _coveredHoles;
        // These snapshots taken at save time are what CanWinInOneMove compares against.
        this.lastCoveredHoles = _coveredHoles;

        this.lastRequiredHits = 0;
        for (int i = 0; i < _holeCovers.covers.Length; i++)
        {
            int remainingHits = _holeCovers.covers[i].GetLives - _holeCovers.covers[i].GetCurrentHits;
            if (remainingHits > 0)
            {
                this.lastRequiredHits += remainingHits;
            }
        }
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeBaseMemento myMemento = memento as GameModeBaseMemento;
        // Only the count is restored; lastCoveredHoles and lastRequiredHits keep the values from
        // the latest save.
        _coveredHoles = myMemento.numGoals;
        UpdateGoal();
    }
}
