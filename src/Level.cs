/*
 * Loads every level definition from the app configuration into a dictionary keyed by LevelIndex,
 * attaches the user's saved best score to each, and records which level introduces each tutorial,
 * power-up and booster. One shared object is reached through Instance and rebuilt by
 * ReloadLevelsInfo. Gameplay code selects a level through SelectedLevel, then reads its data,
 * saves score and stars, and asks for goal, win and lose strings. A level is identified either by
 * a LevelIndex (number plus branch) or by its packed codified integer, and many lookups convert
 * between the two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Level
{
    /// <summary>
    /// Backing field for Instance, created on first access and replaced by ReloadLevelsInfo.
    /// </summary>
    static Level instance;

    #region VARS

    /// <summary>
    /// Static, so it is shared by every Level object and is not reset when ReloadLevelsInfo builds
    /// a new instance.
    /// </summary>
    public static int lastPlayedLevelCodifiedIndex;

    /// <summary>
    /// Value-type key for levelsData, equal when both Number and Branch match. The codified form
    /// packs Branch into the upper 16 bits and Number + 1 into the lower 16 bits of one int.
    /// </summary>
    public struct LevelIndex : IEquatable<LevelIndex>
    {
        public LevelIndex(int number, bool codified = false)
        {
            if (codified == true)
            {
                // Decodes a codified int. Example: 131077 & 0xFFFF = 5, minus 1 gives Number 4,
                // and 131077 >> 16 gives Branch 2.
                Number = ((number & 0xFFFF) - 1);
                Branch = (number >> 16);
            }
            else
            {
                Number = number;
                Branch = 0;
            }
        }

        public LevelIndex(int number, int branch)
        {
            Number = number;
            Branch = branch;
        }

        public int Number { get; private set; }

        public int Branch { get; private set; }

        public int CodifiedIndex
        {
            // Example: Number 4, Branch 2 gives (2 << 16) | 5 = 131077. A Branch of -1 gives a
            // negative code, and the arithmetic shift in the decoding constructor turns it back
            // into -1.
            get { return (Branch << 16) | (Number + 1); }
        }

        public bool Equals(LevelIndex other)
        {
            return Number == other.Number && Branch == other.Branch;
        }

        public override bool Equals(object obj)
        {
            // Routes through operator ==, which calls the typed Equals, so both comparison paths
            // agree.
            return obj is LevelIndex && (LevelIndex) obj == this;
        }

        public override int GetHashCode()
        {
            // Equal indexes always pack to the same codified value, so the hash agrees with
            // Equals.
            return CodifiedIndex;
        }

        public static bool operator ==(LevelIndex index1, LevelIndex index2)
        {
            return index1.Equals(index2);
        }

        public static bool operator !=(LevelIndex index1, LevelIndex index2)
        {
            return !index1.Equals(index2);
        }
    }


    #endregion

    /// <summary>
    /// Keyed by the "number" and "branch" values exactly as they appear in the data, with no offset
    /// applied.
    /// </summary>
    public Dictionary<LevelIndex, LevelData> levelsData;

    /// <summary>
    /// Maps a codified level index to the tutorial that level shows.
    /// </summary>
    public Dictionary<int, Tutorials> tutorialsByLevel = new Dictionary<int, Tutorials>();
    /// <summary>
    /// Maps a power-up to the codified index of the level whose tutorial introduces it.
    /// IsPowerUpUnlocked compares against these values.
    /// </summary>
    protected Dictionary<PowerUpType, int> unlockPowerupInLevel = new Dictionary<PowerUpType, int>();
    /// <summary>
    /// Maps a booster to the codified index of the level whose tutorial explains it.
    /// IsBoosterUnlocked compares against these values.
    /// </summary>
    protected Dictionary<Booster, int> explainBoosterInLevel = new Dictionary<Booster, int>();

    /// <summary>
    /// Defaults to Number 0, Branch 0 until SelectedLevel is assigned.
    /// </summary>
    private LevelIndex selectedLevelIndex;

    #region INIT

    /// <summary>
    /// Every level entry must be a Dictionary&lt;string, object&gt; whose numbers arrive boxed as
    /// long. Any other boxed type makes the (int)(long) casts throw, and a missing number, branch,
    /// type, balls or scores key throws KeyNotFoundException.
    /// </summary>
    public Level()
    {
        var levels = Singleton<AppConfig>.Instance.LoadLevels();

        levelsData = new Dictionary<LevelIndex, LevelData>();

        foreach (var level in levels)
        {
            var data = level.Value as Dictionary<string, object>;
            var levelNumber = (int) (long) data["number"];
            var levelBranch = (int) (long) data["branch"];
            var levelIndex = new LevelIndex(levelNumber, levelBranch);

            // A later entry with the same number and branch replaces the earlier one.
            levelsData[levelIndex] = new LevelData();
            levelsData[levelIndex].name = level.Key;

            // basic info
            levelsData[levelIndex].number = levelNumber;
            levelsData[levelIndex].branch = levelBranch;
            levelsData[levelIndex].codifiedIndex = levelIndex.CodifiedIndex;
            levelsData[levelIndex].type = (LevelType) (int) (long) data["type"];
            levelsData[levelIndex].balls = (int) (long) data["balls"];

            // scores
            var scores = (List<object>) data["scores"];
            // The scores array keeps whatever length the data gives. GetStarsByLevelAndScore reads
            // indexes 1 and 2, so star levels need at least three entries.
            levelsData[levelIndex].scores = new int[scores.Count];

            for (var i = 0; i < scores.Count; i++)
            {
                levelsData[levelIndex].scores[i] = (int) (long) scores[i];
            }

            // extra
            try
            {
                // "extra" may be numeric or text. When the value is not a boxed long the cast
                // throws, and the catch reads it as a string instead.
                levelsData[levelIndex].extra = ((int) (long) data["extra"]).ToString();
            }
            catch (Exception)
            {
                levelsData[levelIndex].extra = (string) data["extra"];
            }

            // randomGoals
            object randomValue;
            if (data.TryGetValue("random", out randomValue))
            {
                levelsData[levelIndex].randomGoals = (int) (long) randomValue;
            }
            else
            {
                levelsData[levelIndex].randomGoals = 0;
            }

            // rewards
            object rewardsObj;
            if (data.TryGetValue("rewards", out rewardsObj))
            {
                var rewards = rewardsObj as Dictionary<string, object>;
                levelsData[levelIndex].rewards = new Dictionary<string, int>();

                foreach (var reward in rewards)
                {
                    // Each reward value must be a boxed long, and a duplicate key makes Add throw.
                    levelsData[levelIndex].rewards.Add(reward.Key, (int) (long) reward.Value);
                }
            }

            // snowgies
            object snowgiesObj;
            if (data.TryGetValue("snowgies", out snowgiesObj))
            {
                var snowgies = snowgiesObj as Dictionary<string, object>;
                levelsData[levelIndex].snowgies = new Dictionary<string, int>();

                foreach (var snowgie in snowgies)
                {
                    if (snowgie.Key == "MOVE")
                    {
                        // MOVE is stored as a bool in the data and kept here as 1 or 0.
                        // LevelInfo.Serialize writes it in the same bool form.
                        levelsData[levelIndex].snowgies.Add(snowgie.Key, (bool) snowgie.Value ? 1 : 0);
                    }
                    else
                    {
                        levelsData[levelIndex].snowgies.Add(snowgie.Key, (int) (long) snowgie.Value);
                    }
                }
            }
            // exceptions, may change soon
            else if (levelsData[levelIndex].type == LevelType.SNOWGIE)
            {
                // Gives snowgie levels without their own settings the same four keys, all zero, so
                // code reading these keys finds them present.
                levelsData[levelIndex].snowgies = new Dictionary<string, int>();
                levelsData[levelIndex].snowgies.Add("TOTAL", 0);
                levelsData[levelIndex].snowgies.Add("MAX", 0);
                levelsData[levelIndex].snowgies.Add("TURNS", 0);
                levelsData[levelIndex].snowgies.Add("MOVE", 0);
            }

            // getting user progress
            if (levelIndex.Branch != -1)
            {
                var score = Singleton<SaveManager>.Instance.User.GetScore(levelIndex.CodifiedIndex);
                // A negative saved score is stored as 0.
                levelsData[levelIndex].maxScore = (score >= 0) ? score : 0;
            }

            // load tutorial info
            object tutorialValue;
            // A tutorial value of -1 means none. The short-circuit keeps the cast from running
            // when the key is absent.
            if (data.TryGetValue("tutorial", out tutorialValue) && (long) tutorialValue != -1)
            {
                var tut = (Tutorials) (int) (long) tutorialValue;
                // If several levels carry the same tutorial, the level processed last wins here
                // and in the unlock maps below.
                tutorialsByLevel[levelsData[levelIndex].codifiedIndex] = tut;

                if (tut == Tutorials.SUPER_AIM)
                {
                    unlockPowerupInLevel[PowerUpType.SUPER_AIM] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.BOOSTERS_PACK)
                {
                    unlockPowerupInLevel[PowerUpType.BOOSTERS_PACK] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.SUN_BLAST)
                {
                    unlockPowerupInLevel[PowerUpType.SUN_BLAST] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.SNOWGIES)
                {
                    unlockPowerupInLevel[PowerUpType.SNOWGIES] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.GROWING_BALL)
                {
                    // One tutorial explains two boosters, so both unlock at the same level.
                    explainBoosterInLevel[Booster.growingBall] = levelsData[levelIndex].codifiedIndex;
                    explainBoosterInLevel[Booster.gummyBall] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.DOUBLE_BALL)
                {
                    explainBoosterInLevel[Booster.doubleBall] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.SHOCK_WAVE)
                {
                    explainBoosterInLevel[Booster.shockWaveBall] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.FIRE_BALL)
                {
                    explainBoosterInLevel[Booster.fireBall] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.SCORE_MULTIPLIER)
                {
                    explainBoosterInLevel[Booster.scoreMultBall] = levelsData[levelIndex].codifiedIndex;
                }
                else if (tut == Tutorials.FIRE_BALL_POWERUP)
                {
                    // This tutorial unlocks both the in-level and the pre-level fireball
                    // power-ups.
                    unlockPowerupInLevel[PowerUpType.FIREBALL] = levelsData[levelIndex].codifiedIndex;
                    unlockPowerupInLevel[PowerUpType.FIREBALL_PRE_LEVEL] = levelsData[levelIndex].codifiedIndex;
                }
            }
        }
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Lazily builds the shared Level on first access, which loads all level data at that moment.
    /// </summary>
    public static Level Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Level();
            }
            return instance;
        }
    }

    public LevelData SelectedLevel
    {
        // Throws KeyNotFoundException when the selected number and branch were not loaded.
        get { return levelsData[selectedLevelIndex]; }
        set
        {
            // Only the number and branch are kept, so the getter returns the object stored in
            // levelsData, not the one that was assigned.
            selectedLevelIndex = new LevelIndex(value.number, value.branch);
        }
    }

    #endregion

    #region FUNCTIONS

    public Tutorials GetTutorialByLevel(int codifiedIndexSearched)
    {
        // Levels without a tutorial report Tutorials.NONE.
        var tutorial = Tutorials.NONE;

        if (tutorialsByLevel.ContainsKey(codifiedIndexSearched))
        {
            tutorial = tutorialsByLevel[codifiedIndexSearched];
        }

        return tutorial;
    }

    public int GetLevelByTutorial(Tutorials tutorial)
    {
        // Returns 0 when no level has the tutorial. Otherwise it returns the first match found
        // while enumerating the dictionary.
        var codifiedIndexSearched = 0;

        foreach (var pair in tutorialsByLevel)
        {
            if (tutorial == pair.Value)
            {
                codifiedIndexSearched = pair.Key;
                break;
            }
        }

        return codifiedIndexSearched;
    }

    /// <summary>
    /// Only four power-ups are checked against their tutorial. Any other power-up yields false.
    /// </summary>
    public bool IsLevelTutorial(PowerUpType powerUp, int codifiedLevelIndex)
    {
        var isTutorial = false;

        switch (powerUp)
        {
            case PowerUpType.SUPER_AIM:
                isTutorial = (GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SUPER_AIM);
                break;
            case PowerUpType.BOOSTERS_PACK:
                isTutorial = (GetTutorialByLevel(codifiedLevelIndex) == Tutorials.BOOSTERS_PACK);
                break;
            case PowerUpType.SNOWGIES:
                isTutorial = (GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SNOWGIES);
                break;
            case PowerUpType.SUN_BLAST:
                isTutorial = (GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SUN_BLAST);
                break;
        }

        return isTutorial;
    }

    public bool IsLevelTutorial(Tutorials tutorial, int codifiedLevelIndex)
    {
        return (GetTutorialByLevel(codifiedLevelIndex) == tutorial);
    }

    /// <summary>
    /// Branch -1 levels have every power-up unlocked. The two pre-level ball power-ups follow their
    /// booster's unlock level, and any other power-up without an unlock entry stays locked.
    /// </summary>
    public bool IsPowerUpUnlocked(PowerUpType powerUp, int codifiedLevelIndex)
    {
        var levelIndex = new LevelIndex(codifiedLevelIndex, true);
        if (levelIndex.Branch == -1)
        {
            return true;
        }

        if (powerUp == PowerUpType.DOUBLE_BALL_PRE_LEVEL)
        {
            return IsBoosterUnlocked(Booster.doubleBall, codifiedLevelIndex);
        }
        if (powerUp == PowerUpType.GROWING_BALL_PRE_LEVEL)
        {
            return IsBoosterUnlocked(Booster.growingBall, codifiedLevelIndex);
        }

        if (unlockPowerupInLevel.ContainsKey(powerUp))
        {
            if (levelIndex.Branch == 0)
            {
                // On branch 0, codified indexes grow with the level number. Example: with an
                // unlock at 10, codified 12 returns true and codified 8 returns false.
                return codifiedLevelIndex >= unlockPowerupInLevel[powerUp];
            }
            // On other branches, the branch number itself is compared with the stored codified
            // index. Example: branch 3 against an unlock at 10 returns false.
            return levelIndex.Branch >= unlockPowerupInLevel[powerUp];
        }

        return false;
    }

    public int UnlockPowerupInLevel(PowerUpType powerUp)
    {
        if (unlockPowerupInLevel.ContainsKey(powerUp))
        {
            return unlockPowerupInLevel[powerUp];
        }
        // -1 means no loaded level unlocks this power-up.
        return -1;
    }

    public bool IsBoosterUnlocked(Booster booster, int codifiedLevelIndex)
    {
        if (explainBoosterInLevel.ContainsKey(booster))
        {
            // The branch bits are part of the comparison. A branch-1 code is at least 65536, so it
            // passes every branch-0 threshold below that.
            return codifiedLevelIndex >= explainBoosterInLevel[booster];
        }
        return false;
    }

    public void ReloadLevelsInfo()
    {
        // The current selection is read before the instance is replaced, and this requires the
        // selected level to exist in levelsData. Afterwards Instance returns the new object with
        // the same number and branch selected.
        var levelIndex = new LevelIndex(instance.SelectedLevel.number, instance.SelectedLevel.branch);

        instance = new Level();
        instance.selectedLevelIndex = levelIndex;
    }

    #endregion

    public int GetSelectedLevelNumber()
    {
        // Converts the stored Number to the one-based form that GetLevel expects.
        return selectedLevelIndex.Number + 1;
    }

    public int GetSelectedLevelBranch()
    {
        return selectedLevelIndex.Branch;
    }

    public LevelData GetLevel(int levelNumber, int branch = 0)
    {
        // The argument is one-based, so GetLevel(3, 2) looks up Number 2 on branch 2.
        levelNumber--;

        // Level 0 is a special case: the branch argument becomes a one-based number on branch 0.
        // Example: GetLevel(0, 5) looks up Number 4, Branch 0.
        if (levelNumber == -1)
        {
            levelNumber = branch - 1;
            branch = 0;
        }

        LevelData level = null;
        // Returns null when no such level was loaded.
        levelsData.TryGetValue(new LevelIndex(levelNumber, branch), out level);
        return level;
    }

    public void SaveLevelData(int stars = 0)
    {
        // Saves the selected level's maxScore as it stands, so callers update maxScore before
        // calling. Throws if the selection is not loaded.
        Singleton<SaveManager>.Instance.User.SetScore(selectedLevelIndex.CodifiedIndex, levelsData[selectedLevelIndex].maxScore);
        Singleton<SaveManager>.Instance.User.SetStar(selectedLevelIndex.CodifiedIndex, stars);
    }

    public string GetGoalDescription(LevelType type)
    {
        // Level types not listed below yield an empty string.
        var goal = string.Empty;

        switch (type)
        {
            case LevelType.COLORED:
                goal = "break_pink";
                break;
            case LevelType.TORCH:
                goal = "extingish_torches";
                break;
            case LevelType.COLORED_AND_TORCH:
                goal = "pink_and_torches";
                break;
            case LevelType.DROP_HEART:
                goal = "drop_hearts";
                break;
            case LevelType.TROLLS_CRYSTALS:
                goal = "illuminate_gems";
                break;
            case LevelType.TROLLS:
                goal = "awake_trolls";
                break;
            case LevelType.BUILD_A_SCULPTURE:
                goal = "Build the sculpture by placing the pieces in order";
                break;
            case LevelType.FIGHT_THE_FREEZING:
                goal = "clear_snow";
                break;
            case LevelType.HOLES:
                goal = "holes";
                break;
            case LevelType.SNOWGIE:
                goal = "hit_snowgies";
                break;
            case LevelType.PAINT:
                goal = "paint";
                break;
            case LevelType.SCORE:
                goal = "reach_score";
                break;
            default:
                break;
        }

        return goal;
    }

    public string GetWinDescription(int numStars)
    {
        var win = string.Empty;
        // The integer overload of Range excludes its maximum, so this picks 0, 1 or 2, one per
        // variant.
        var random = Random.Range(0, 3);

        // Star counts other than 1, 2 or 3 yield an empty string.
        if (numStars == 1)
        {
            switch (random)
            {
                case 0:
                    win = "1star_a";
                    break;
                case 1:
                    win = "1star_b";
                    break;
                case 2:
                    win = "1star_c";
                    break;
            }
        }
        else if (numStars == 2)
        {
            switch (random)
            {
                case 0:
                    win = "2star_a";
                    break;
                case 1:
                    win = "2star_b";
                    break;
                case 2:
                    win = "2star_c";
                    break;
            }
        }
        else if (numStars == 3)
        {
            switch (random)
            {
                case 0:
                    win = "3star_a";
                    break;
                case 1:
                    win = "3star_b";
                    break;
                case 2:
                    win = "3star_c";
                    break;
            }
        }

        return win;
    }

    public string GetLoseDescription(LoseType loseType)
    {
        var loseDescription = string.Empty;

        // Running out of balls is described by the selected level's goal type. Other lose types
        // are described by the lose type itself, and unlisted cases stay empty.
        if (loseType == LoseType.NO_MORE_BALLS)
        {
            // level type: goal
            switch (levelsData[selectedLevelIndex].type)
            {
                case LevelType.COLORED:
                    loseDescription = "lose_break_pink";
                    break;

                case LevelType.TORCH:
                    loseDescription = "lose_extingish_torches";
                    break;

                case LevelType.COLORED_AND_TORCH:
                    loseDescription = "lose_pink_and_torches";
                    break;

                case LevelType.DROP_HEART:
                    loseDescription = "lose_drop_hearts";
                    break;

                case LevelType.TROLLS_CRYSTALS:
                    loseDescription = "lose_illuminate_gems";
                    break;

                case LevelType.TROLLS:
                    loseDescription = "lose_awake_trolls";
                    break;

                case LevelType.BUILD_A_SCULPTURE:
                    loseDescription = "Oh no! You haven't finished the sculpture.";
                    break;

                case LevelType.FIGHT_THE_FREEZING:
                    loseDescription = "lose_clear_snow";
                    break;

                case LevelType.HOLES:
                    loseDescription = "lose_holes";
                    break;

                case LevelType.SNOWGIE:
                    loseDescription = "lose_hit_snowgies";
                    break;

                case LevelType.SCORE:
                    loseDescription = "lose_score";
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (loseType)
            {
                case LoseType.FRAGILE_OBJECT_BROKEN:
                    loseDescription = "Oh no! You broke the crystal object!";
                    break;
                case LoseType.TROLL_CRYSTAL_DESTROYED:
                    loseDescription = "Oops! You destroyed a troll gem!";
                    break;
            }
        }

        return loseDescription;
    }

    public bool PendingLastBranch()
    {
        // searching for forked level
        LevelData forkedLevel = null;
        // Looks for the highest branch whose first level exists, trying branches MaxLevel + 1 down
        // to 2. Example: with MaxLevel 5 it tries branches 6, 5, 4, 3 and 2. GetLevel(1, b) looks
        // up Number 0 on branch b.
        for (var i = Singleton<SaveManager>.Instance.User.MaxLevel; i > 0; i--)
        {
            var lvl = Instance.GetLevel(1, i + 1);
            if (lvl != null)
            {
                forkedLevel = lvl;
                break;
            }
        }

        // looking for forked score
        if (forkedLevel != null)
        {
            var user = Singleton<SaveManager>.Instance.User;
            var levelCount = 1;
            // Walks levels 1, 2, 3 and so on of that branch until the first missing one. It
            // returns true as soon as a level reports a saved score of -1, and the loop ends
            // because the level count is finite.
            while (true)
            {
                var lvl = Instance.GetLevel(levelCount, forkedLevel.branch);

                if (lvl != null && user.GetScore(lvl.codifiedIndex) == -1)
                {
                    return true;
                }
                if (lvl == null)
                {
                    return false;
                }

                levelCount++;
            }
        }

        return false;
    }

    public int GetStarsByLevelAndScore(int levelCodifiexIndex, int score)
    {
        // Defaults to one star, including for codified indexes that are not loaded.
        var numStars = 1;

        var levelIndex = new LevelIndex(levelCodifiexIndex, true);

        if (levelsData.ContainsKey(levelIndex))
        {
            // Example: with scores [100, 200, 300], a score of 250 gives 2 stars, 300 gives 3, and
            // 50 gives 1.
            if (score >= levelsData[levelIndex].scores[2])
            {
                numStars = 3;
            }
            else if (score >= levelsData[levelIndex].scores[1])
            {
                numStars = 2;
            }
        }

        return numStars;
    }
}
