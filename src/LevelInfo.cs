/*
 * Editor-side model of one level, held as a ScriptableObject with editable fields next to a
 * snapshot of their original values. ResetOriginalValues takes the snapshot, and Dirty compares
 * every field plus the rewards and snowgies dictionaries against it. Serialize writes the current
 * values into a dictionary with the keys Level's constructor reads, plus difficulty. The static
 * helpers recognise scene assets by the type suffix in their ToString text and check that a scene
 * sits in one of the two level folders.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;

[System.Serializable]
public class LevelInfo : ScriptableObject
{

    // SCENE
    public const string PRODUCTION_LEVELS_PATH = "Assets/Data/Scenes/Levels/";
    public const string INPROGRESS_LEVELS_PATH = "Assets/Data/Scenes/Levels/InProgress/";
    /// <summary>
    /// Set only through LevelScene, which accepts scene assets only.
    /// </summary>
    private Object levelScene;
    private Object originalLevelScene;
    private string originalName;

    // BASIC INFO
    private int number;

    private int originalBranchStart;
    private int branchStart;

    private int originalType;
    private LevelType type;

    private int originalDifficulty;
    private Difficulty difficulty;

    private int originalBalls;
    private int balls;

    // SCORES
    private int[] originalScores = new int[3];
    /// <summary>
    /// Fixed at three entries. The Scores setter writes into this same array.
    /// </summary>
    private int[] scores = new int[3];

    // EXTRA
    private string originalExtra;
    private string extra;

    // RANDOM
    private int originalRandomGoals;
    private int randomGoals;

    //TUTORIAL
    private int originalTutorial;
    private Tutorials tutorial;

    //REWARDS
    private Dictionary<int, int> originalRewards;
    /// <summary>
    /// Key -1 stands for coins; any other key is a PowerUpType value, as Serialize shows.
    /// </summary>
    private Dictionary<int, int> rewards;

    //SNOWGIES
    private Dictionary<int, int> originalSnowgies;
    /// <summary>
    /// Keys -1, 0, 1 and 2 become TOTAL, MAX, TURNS and MOVE in Serialize. MOVE holds 1 or 0.
    /// </summary>
    private Dictionary<int, int> snowgies;

    public bool Dirty
    {
        get
        {
            // Reports a change when any field differs from the snapshot that ResetOriginalValues
            // took. The scene's name is compared through LevelName.
            return (originalLevelScene != levelScene ||
                    originalName != LevelName ||
                    originalBranchStart != branchStart ||
                    originalType != (int)type ||
                    originalDifficulty != (int)difficulty ||
                    originalBalls != balls ||
                    originalExtra != extra ||
                    originalScores[0] != scores[0] ||
                    originalScores[1] != scores[1] ||
                    originalScores[2] != scores[2] ||
                    originalRandomGoals != randomGoals ||
                    originalTutorial != (int)tutorial ||
                    RewardsChanged() ||
                    SnowgiesChanged());
        }
    }

    public Object LevelScene
    {
        get
        {
            return levelScene;
        }

        set
        {
            // Ignores null and objects whose text lacks the scene-asset suffix, so the scene can
            // be replaced but never cleared.
            if (levelScene != value && value != null)
            {
                string newName = value.ToString();
                if (newName.Contains(" (UnityEngine.SceneAsset)"))
                {
                    levelScene = value;
                }
            }
        }
    }

    public Object OriginalLevelScene
    {
        get
        {
            return originalLevelScene;
        }
    }

    public string LevelName
    {
        get
        {
            // Strips the type suffix from the asset's text; an unset scene reads as "New Level".
            return ((levelScene == null) ? "New Level" : levelScene.ToString().Substring(0, levelScene.ToString().IndexOf(" (UnityEngine.SceneAsset)")));
        }
    }

    public string OriginalName
    {
        get
        {
            // Before the first ResetOriginalValues, the original name falls back to the current
            // name.
            return ((originalName != null) ? originalName : LevelName);
        }
    }

    public int Number
    {
        get
        {
            return number;
        }

        set
        {
            if (number != value)
            {
                number = value;
            }
        }
    }

    public int BranchStart
    {
        get
        {
            return branchStart;
        }

        set
        {
            if (branchStart != value)
            {
                branchStart = value;
            }
        }
    }

    public LevelType Type
    {
        get
        {
            return type;
        }

        set
        {
            if (type != value)
            {
                type = value;
            }
        }
    }

    public Difficulty Difficulty
    {
        get
        {
            return difficulty;
        }

        set
        {
            if (difficulty != value)
            {
                difficulty = value;
            }
        }
    }

    public int Balls
    {
        get
        {
            return balls;
        }

        set
        {
            if (balls != value)
            {
                balls = value;
            }
        }
    }

    public int[] Scores
    {
        get
        {
            return scores;
        }

        set
        {
            // The value must hold at least three elements. They are copied into the existing
            // array, so the array returned by the getter stays current.
            for (int i = 0; i < 3; i++)
            {
                if (scores[i] != value[i])
                {
                    scores[i] = value[i];
                }
            }
        }
    }

    public string Extra
    {
        get
        {
            return extra;
        }

        set
        {
            if (extra != value)
            {
                extra = value;
            }
        }
    }

    public int RandomGoals
    {
        get
        {
            return randomGoals;
        }

        set
        {
            if (randomGoals != value)
            {
                randomGoals = value;
            }
        }
    }

    public Tutorials Tutorial
    {
        get
        {
            return tutorial;
        }

        set
        {
            if (tutorial != value)
            {
                tutorial = value;
            }
        }
    }


    public Dictionary<int, int> Rewards
    {
        get
        {
            return rewards;
        }

        set
        {
            // Stores the caller's dictionary itself, not a copy.
            if (rewards != value)
            {
                rewards = value;
            }
        }
    }

    public Dictionary<int, int> Snowgies
    {
        get
        {
            return snowgies;
        }

        set
        {
            if (snowgies != value)
            {
                snowgies = value;
            }
        }
    }


    public void ResetOriginalValues()
    {
        originalLevelScene = levelScene;
        originalName = LevelName;
        // Uses the same in-progress rule as Serialize. When it applies, Dirty reports a change
        // unless branchStart is also -1.
        originalBranchStart = LevelName.Contains(INPROGRESS_LEVELS_PATH) ? -1 : branchStart;
        originalType = (int)type;
        originalDifficulty = (int)difficulty;
        originalBalls = balls;
        for (int i = 0; i < 3; i++)
        {
            // Copied element by element, so later edits to the scores array show up in Dirty.
            originalScores[i] = scores[i];
        }

        originalExtra = extra;
        originalRandomGoals = randomGoals;
        originalTutorial = (int)tutorial;
        // Keeps a reference, not a copy. Because RewardsChanged treats the same reference as
        // unchanged, edits made in place to this dictionary do not register; only assigning a
        // different dictionary does. The same holds for snowgies.
        originalRewards = rewards;
        originalSnowgies = snowgies;
    }

    public Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> levelObject = new Dictionary<string, object>();

        // basic info
        levelObject["number"] = number;
        // In-progress scenes are written with branch -1, which makes Level's constructor skip
        // loading saved progress for them.
        levelObject["branch"] = LevelName.Contains(INPROGRESS_LEVELS_PATH) ? -1 : branchStart;
        levelObject["type"] = (int)type;
        levelObject["difficulty"] = (int)difficulty;
        levelObject["balls"] = balls;

        // scores
        levelObject["scores"] = scores;

        // extra
        levelObject["extra"] = extra;

        // random
        levelObject["random"] = randomGoals;

        // tutorial
        levelObject["tutorial"] = (int)tutorial;

        //rewards
        var serializedRewards = new Dictionary<string, object>();
        if (rewards != null)
        {
            foreach (KeyValuePair<int, int> reward in rewards)
            {
                if (reward.Key == -1)
                {
                    serializedRewards.Add("COINS", reward.Value);
                }
                else
                {
                    // Any key other than -1 is written under its PowerUpType name, and a duplicate
                    // name would make Add throw.
                    serializedRewards.Add(((PowerUpType)reward.Key).ToString(), reward.Value);
                }
            }

            // Null rewards leave the "rewards" key out entirely, and Level's constructor then
            // creates no rewards dictionary.
            levelObject["rewards"] = serializedRewards;
        }

        //snowgies
        var serializedSnowgies = new Dictionary<string, object>();
        if (snowgies != null)
        {
            foreach (KeyValuePair<int, int> snowgie in snowgies)
            {
                if (snowgie.Key == -1)
                {
                    serializedSnowgies.Add("TOTAL", snowgie.Value);
                }
                else if (snowgie.Key == 0)
                {
                    serializedSnowgies.Add("MAX", snowgie.Value);
                }
                else if (snowgie.Key == 1)
                {
                    serializedSnowgies.Add("TURNS", snowgie.Value);
                }
                else if (snowgie.Key == 2)
                {
                    // MOVE is written as a bool, which Level's constructor turns back into 1 or 0.
                    // Keys outside -1 to 2 are dropped.
                    serializedSnowgies.Add("MOVE", snowgie.Value == 1 ? true : false);
                }
            }

            levelObject["snowgies"] = serializedSnowgies;
        }
        else if (type == LevelType.SNOWGIE)
        {
            // A snowgie level without snowgie settings serializes to null, so callers must handle
            // a null result.
            return null;
        }

        return levelObject;
    }

    public static bool IsValidLevelSceneAsset(Object o)
    {
        // Recognises a scene asset only by the type suffix in its ToString text.
        return (o != null && o.ToString().Contains(" (UnityEngine.SceneAsset)"));
    }

    public static bool IsInCorrectPath(string path, string name)
    {
        // Compares the part of the path before the name with the two folders. Example:
        // "Assets/Data/Scenes/Levels/Lvl1.unity" with name "Lvl1" matches the production folder.
        // If the name is not in the path, IndexOf returns -1 and Substring throws.
        return (path.Substring(0, path.IndexOf(name)) == PRODUCTION_LEVELS_PATH || path.Substring(0, path.IndexOf(name)) == INPROGRESS_LEVELS_PATH);
    }

    public static string CleanLevelSceneAssetName(Object o)
    {
        // Requires the scene-asset suffix; without it IndexOf returns -1 and Substring throws.
        return o.ToString().Substring(0, o.ToString().IndexOf(" (UnityEngine.SceneAsset)"));
    }


    #region private methods

    /// <summary>
    /// Determines if there is something different from original rewards
    /// </summary>
    /// <returns></returns>
    private bool RewardsChanged()
    {
        // is the same reference
        if (rewards == originalRewards)
        {
            return false;
        }

        // rwards null and original not null
        if (rewards == null && originalRewards != null)
        {
            return true;
        }

        // originals null and rewards not null
        if (rewards != null && originalRewards == null)
        {
            // but rewards is empty
            if (rewards.Count == 0)
                return false;
            else
                return true;
        }

        // count are not the same
        if (rewards.Count != originalRewards.Count)
        {
            // Once counts are equal, finding every current key with the same original value proves
            // both dictionaries have the same contents.
            return true;
        }

        // something changed
        foreach (var key in rewards.Keys)
        {
            int originalValue;
            if (!originalRewards.TryGetValue(key, out originalValue) || rewards[key] != originalValue)
            {
                return true;
            }
        }

        // everthing is the same
        return false;
    }

    /// <summary>
    /// Determines if there is something different from original snowgies
    /// </summary>
    /// <returns></returns>
    private bool SnowgiesChanged()
    {
        // is the same reference
        if (snowgies == originalSnowgies)
        {
            return false;
        }

        // snowgies null and original not null
        if (snowgies == null && originalSnowgies != null)
        {
            return true;
        }

        // originals null and snowgies not null
        if (snowgies != null && originalSnowgies == null)
        {
            // but snowgies is empty
            if (snowgies.Count == 0)
                return false;
            else
                return true;
        }

        // count are not the same
        if (snowgies.Count != originalSnowgies.Count)
        {
            // Same reasoning as for rewards: equal counts plus matching keys and values mean the
            // contents are unchanged.
            return true;
        }

        // something changed
        foreach (var key in snowgies.Keys)
        {
            int originalValue;
            if (!originalSnowgies.TryGetValue(key, out originalValue) || snowgies[key] != originalValue)
            {
                return true;
            }
        }

        // everthing is the same
        return false;
    }

    #endregion

}
