using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The level's score. Every hit ("Scored") is worth the object's points for the ball's rebounds
/// so far, times the game's score multiplier; each change is shown in the score container and
/// announced as "ScoreChanged". The point tables come from the "scores" section of the config:
/// {category: {key: number}}.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    public ScoreContainer scoreContainer;
    public GameObject scoreSignPrefab;

    [HideInInspector]
    public int bonusScore;

    private static Dictionary<string, Dictionary<string, float>> tables;
    // Hits made so far by each ball in play, the rebounds its next hit is scored with.
    private readonly Dictionary<Ball, int> rebounds = new Dictionary<Ball, int>();

    public int Score { get; private set; }

    void Start()
    {
        Messenger.AddListener<MonoBehaviour, Ball>("Scored", OnScored);
        Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);

        if (scoreContainer != null)
        {
            int[] stars = Level.Instance.SelectedLevel.scores;
            scoreContainer.introTutorial = GameController.instance.introTutorial;
            scoreContainer.Initialize(stars[0], stars[1], stars[2]);
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<MonoBehaviour, Ball>("Scored", OnScored);
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
    }

    /// <summary>
    /// The table of a score category; an unknown category gives an empty table.
    /// </summary>
    public static Dictionary<string, float> GetDictionaryFromCategory(string category)
    {
        if (tables == null)
        {
            tables = new Dictionary<string, Dictionary<string, float>>();
            TextAsset config = Resources.Load("Config_" + AppConfig.Instance.SegmentChosen) as TextAsset;
            if (config == null)
            {
                config = Resources.Load("Config") as TextAsset;
            }
            Dictionary<string, object> json = config != null ? MiniJSON.Json.Deserialize(config.text) as Dictionary<string, object> : null;
            Dictionary<string, object> scores = json != null && json.ContainsKey("scores") ? json["scores"] as Dictionary<string, object> : null;
            if (scores != null)
            {
                foreach (KeyValuePair<string, object> table in scores)
                {
                    Dictionary<string, float> values = new Dictionary<string, float>();
                    foreach (KeyValuePair<string, object> value in (Dictionary<string, object>)table.Value)
                    {
                        values[value.Key] = Convert.ToSingle(value.Value, CultureInfo.InvariantCulture);
                    }
                    tables[table.Key] = values;
                }
            }
        }
        Dictionary<string, float> result;
        return tables.TryGetValue(category, out result) ? result : new Dictionary<string, float>();
    }

    /// <summary>
    /// basePoints plus an increment per rebound: firstIncrement up to firstCombo rebounds,
    /// secondIncrement beyond. Missing keys count as 0 points, no combo limit and increments of 1.
    /// </summary>
    public static int DefaultScoreMethod(IScoreObject scoreObject, int rebounds)
    {
        Dictionary<string, float> table = GetDictionaryFromCategory(scoreObject.Category);
        float increment = rebounds <= Value(table, "firstCombo", 9999f) ? Value(table, "firstIncrement", 1f) : Value(table, "secondIncrement", 1f);
        return (int)(Value(table, "basePoints", 0f) + increment * rebounds);
    }

    private static float Value(Dictionary<string, float> table, string key, float missing)
    {
        float value;
        return table.TryGetValue(key, out value) ? value : missing;
    }

    public void SetScore(int score)
    {
        Score = score;
        if (scoreContainer != null)
        {
            scoreContainer.SetScore(score);
        }
        Messenger.Broadcast("ScoreChanged");
    }

    /// <summary>
    /// Bonus points (the end-of-level bonus) are also counted apart, for the results screen.
    /// </summary>
    public void AddScore(int points, bool bonus = false)
    {
        Score += points;
        if (bonus)
        {
            bonusScore += points;
        }
        if (scoreContainer != null)
        {
            scoreContainer.Add(points);
        }
        Messenger.Broadcast("ScoreChanged");
    }

    /// <summary>
    /// Floating points sign at a world position.
    /// </summary>
    public void ShowScore(Vector3 position, int score, bool isSpecialShot = false, bool isGoal = false, Color? color = null, bool inCannon = false)
    {
        if (scoreSignPrefab != null)
        {
            GameObject sign = Instantiate(scoreSignPrefab, position, Quaternion.identity);
            sign.GetComponent<ScoreSign>().Initialize(score, isSpecialShot, isGoal, color.HasValue ? color.Value : Color.white, inCannon);
        }
    }

    private void OnScored(MonoBehaviour scored, Ball ball)
    {
        IScoreObject scoreObject = scored as IScoreObject;
        if (scoreObject == null)
        {
            return;
        }
        int ballRebounds = 0;
        if (ball != null)
        {
            rebounds.TryGetValue(ball, out ballRebounds);
            rebounds[ball] = ballRebounds + 1;
        }
        int points = scoreObject.GetScore(ballRebounds) * GameController.instance.scoreMultiplier;
        if (points > 0)
        {
            AddScore(points);
            CollisionableObject hit = scored as CollisionableObject;
            ShowScore(scored.transform.position, points, false, hit != null && hit.isGoal);
        }
    }

    private void OnBallConverted(Ball oldBall, Ball newBall)
    {
        int count;
        if (oldBall != null && rebounds.TryGetValue(oldBall, out count))
        {
            rebounds.Remove(oldBall);
            rebounds[newBall] = count;
        }
    }

    private void OnBallDied(Ball ball, bool normalDeath)
    {
        rebounds.Remove(ball);
    }
}
