/*
 * Tests BusinessRules.CheckCondition on a fresh user. A condition is made of braced comparisons on
 * lifetime, boots, current level, payer, spent coins or caller-given values. These are joined by
 * and/or/not, in words or symbols, and grouped with parentheses. Malformed input gives false.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class BusinessRulesTests
{
    static FrozenUser FreshUser()
    {
        Engine.Reset();
        // Points saves at a new temporary folder and clears the user, then returns whatever user
        // Init sets up there.
        Application.SetPersistentDataPath(Directory.CreateTempSubdirectory("rules").FullName);
        SaveManager.Instance.User = null;
        SaveManager.Instance.Init();
        return SaveManager.Instance.User;
    }

    [Fact]
    public void ConditionsOnLifetimeBootsLevelPayerAndSpentCoinsCombineWithAndOrNotAndParentheses()
    {
        FrozenUser user = FreshUser();
        // Going back 3600 seconds reads as a lifetime of exactly 60, since the asserts need
        // {lifetime>=60} true and {lifetime>60} false.
        PlayerPrefs.SetInt("lifetime", AppConfig.Instance.TotalSecondsFromBaseDate - 3600);
        PlayerPrefs.SetInt("boots", 4);
        // A score on level index (2, 0) makes currentLevel 3, since the asserts need >2 true, !=3
        // false and <=2 false.
        user.SetScore(new Level.LevelIndex(2, 0).CodifiedIndex, 100);
        user.Coins -= 40;
        BusinessRules rules = BusinessRules.Instance;

        Assert.True(rules.CheckCondition("{lifetime>=60} && {boots==4} and {currentLevel>2} and not {payer} and {spentCoins>=40}"));
        Assert.False(rules.CheckCondition("{lifetime>60} || ({boots<4} or {currentLevel!=3})"));
        user.IsPayer = true;
        Assert.True(rules.CheckCondition("{payer} and ({spentCoins<40} or !({currentLevel<=2}))"));
        // payer is true and boots is 4, so the not part is false. numLoses 2 makes {numLoses>2}
        // false as well.
        Assert.False(rules.CheckCondition("not ({payer} or {boots<=1}) or {numLoses>2}", new Dictionary<string, int> { { "numLoses", 2 } }));
        Assert.True(rules.CheckCondition("{numLoses>2}", new Dictionary<string, int> { { "numLoses", 3 } }));
    }

    [Fact]
    public void AMalformedConditionIsFalseInsteadOfAnError()
    {
        FreshUser();
        BusinessRules rules = BusinessRules.Instance;
        Assert.True(rules.CheckCondition("{boots>=1}"));
        // In order: null, empty, an unclosed brace, a missing value, a bare name, an unknown name,
        // a dangling and, an unclosed parenthesis, and two conditions with no join.
        foreach (string bad in new[] { null, "", "{boots>=1", "{boots>=}", "{boots}", "{level>1}", "{boots>=1} and", "({boots>=1}", "{boots>=1} {boots>=1}" })
        {
            Assert.False(rules.CheckCondition(bad), bad);
        }
    }
}
