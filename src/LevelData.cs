using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a level info.
/// </summary>
public class LevelData
{
    public string name;
    public int branch;
    public int number;
    public int codifiedIndex;
    public int maxScore;
    /// <summary>
	/// The type of the level.
	/// </summary>
	public LevelType type;
    public int balls;
    public int[] scores; // The three score goals.
    public string extra;
    public int randomGoals;
    public Dictionary<string, int> rewards;
    public Dictionary<string, int> snowgies;

    public int numStars
    {
        get
        {
            // Needs at least three score goals, checked from the highest. For goals {100, 200,
            // 300} and maxScore 250, the rating is 2.
            if (maxScore >= scores[2])
            {
                return 3;
            }

            if (maxScore >= scores[1])
            {
                return 2;
            }

            if (maxScore >= scores[0])
            {
                return 1;
            }

            return 0;
        }
    }

    public bool IsAvailable()
    {
        bool available = false;
        // Condition for branch changing.
        if ((number == 0 && branch == 0)
            || Singleton<SaveManager>.Instance.User.GetScore(codifiedIndex) > 0)
        {
            available = true;
        }
        else
        {
            LevelData previousLevelOfSameBranch = Level.Instance.GetLevel(number, branch);
            available = previousLevelOfSameBranch.numStars > 0;
        }

        // A branch 0 level whose number equals the user's MaxLevel is also opened.
        if (!available && this.branch == 0 && this.number == Singleton<SaveManager>.Instance.User.MaxLevel)
        {
            available = true;
        }

        return available;
    }

    // This index is a convenience for analytics events.
    public int AnalyticsCodifiedIndex()
    {
        // For branch 2, number 5, the index is 2006. It stays distinct per branch only while
        // number is below 1000.
        return this.branch*1000 + this.number + 1;
    }

    /// <summary>
    /// < 0 if it is FTUE level, 0 if it is the max FTUE Level, > 0 if it is after max FTUE level.
    /// If the level is NoBranched compares the number in the level, otherwise compares the branch number.
    /// </summary>
    public int CompareToMaxFTUELevel()
    {
        if (branch == 0)
        {
            // Numbers start at zero, hence the +1. With MaxFTUELevel 5, number 4 gives 0.
            return (number + 1).CompareTo(Singleton<AppConfig>.Instance.MaxFTUELevel);
        }

        return branch.CompareTo(Singleton<AppConfig>.Instance.MaxFTUELevel);
    }
}
