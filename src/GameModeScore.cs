/*
 * Runs a score-target level mode. Init parses the target from the level's extra string, and both
 * ScoreChanged and Scored messages check the score against it. Once the target is reached, the win
 * waits until no balls are alive, polling every 0.05 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using UnityEngine.UI;

public class GameModeScore : GameMode {
    private int goalScore;

    public GameModeScore() {
    }

    public override void Init() {
        Messenger.AddListener("ScoreChanged", new Callback(this.OnScored));
        Messenger.AddListener<MonoBehaviour, Ball>("Scored", new Callback<MonoBehaviour, Ball>(this.OnScored));
        string extra = Level.Instance.SelectedLevel.extra;
        // int.Parse throws if the extra text is not a whole number.
        goalScore = int.Parse(extra);
        OnScored();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Messenger.RemoveListener("ScoreChanged", new Callback(this.OnScored));
        Messenger.RemoveListener<MonoBehaviour, Ball>("Scored", new Callback<MonoBehaviour, Ball>(this.OnScored));
    }

    public override bool CanWinInOneMove() {
        return false;
    }

    public override int GetRemainingGoals() {
        // Goes negative once the score passes the target.
        return goalScore - this.gameController.scoreManager.Score;
    }

    public override string GetGoalName() {
        return string.Empty;
    }

    public override float GetRemainingGoalsPercentage() {
        // Returns the raw point gap rather than a percentage.
        return (float)this.goalScore - (float)this.gameController.scoreManager.Score;
    }

    public override void UpdateGoal() {
        RemainingGoalsUpdated(GetRemainingGoals());
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, -1, goalScore, -1, -1, -1, -1, -1, -1);
    }

    private void OnScored() {
        OnScored(null, null);
    }

    private void OnScored(MonoBehaviour objMonobehaviour, Ball ball) {
        UpdateGoal();
        if (!gameAlreadyLost && !_gameWon && gameController.scoreManager.Score >= goalScore) {
            // _gameWon is set before the coroutine starts, so repeated score events start only one
            // wait.
            _gameWon = true;
            StartCoroutine(WaitForBalls(objMonobehaviour, ball));
        }
    }

    private IEnumerator WaitForBalls(MonoBehaviour objMonobehaviour, Ball ball) {
        while (gameController.numBallsAlive > 0) {
            yield return new WaitForSeconds(.05f);

        }
        gameController.Win(objMonobehaviour == null ? null : objMonobehaviour.gameObject, ball);
    }


    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // The memento carries no data; restoring only re-checks the score.
        Memento memento = new Memento();
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        OnScored();
    }
}
