/*
 * Evaluates a text condition to a boolean. It rewrites || and && as "or" and "and", then replaces
 * each {key op number} placeholder with True or False by comparing a player value: lifetime
 * minutes, boots, max level, spent coins or caller-supplied ints. It also substitutes {payer},
 * then tokenizes and parses the result. Any exception along the way makes the answer false.
 */
using System;
using System.Text.RegularExpressions;
using BooleanLogicParser;
using System.Collections.Generic;


public class BusinessRules : Singleton<BusinessRules>
{
    public bool CheckCondition(string condition, Dictionary<string, int> intParams = null)
    {
        try
        {
            condition = condition.Trim();
            condition = Regex.Replace(condition, @"\|\|", "or");
            condition = Regex.Replace(condition, @"&&", "and");

            int lifeTime = UnityEngine.PlayerPrefs.GetInt("lifetime", 0);
            // Minutes since the stored "lifetime" second count, truncated by integer division. For
            // example, 7200 total and 3600 stored gives 60.
            int currentLifeTime = (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - lifeTime) / 60;

            condition = ReplaceIntConditions(condition, "lifetime",   currentLifeTime);

            int minsSincePlayedLastTime = UnityEngine.PlayerPrefs.GetInt("boots", 1);
            condition = ReplaceIntConditions(condition, "boots",       minsSincePlayedLastTime);

            int maxLevel = Singleton<SaveManager>.Instance.User.MaxLevel;
            condition = ReplaceIntConditions(condition, "currentLevel", maxLevel);

            // bool.ToString yields "True" or "False", the same literals that the int comparisons
            // leave behind.
            condition = Regex.Replace(condition, @"{payer}", Singleton<SaveManager>.Instance.User.IsPayer.ToString());
            int spentCoins = Singleton<SaveManager>.Instance.User.GetIntUserPref("spentCoins", 0);
            condition = ReplaceIntConditions(condition, "spentCoins", spentCoins);

            if (intParams != null)
            {
                // Caller keys are applied after the built-in ones. A placeholder already replaced
                // above cannot be reached by a caller key of the same name.
                foreach (string key in intParams.Keys)
                {
                    int value                   = intParams[key];
                    condition                   = ReplaceIntConditions(condition, key , value);
                }
            }

            var tokens = new Tokenizer(condition).Tokenize();
            var parser = new Parser(tokens);
            return parser.Parse();
        }
        catch
        {
            return false;
        }	
    }

    /// <summary>
    /// Finds "{key", takes text up to the next "}", and replaces every identical copy with the
    /// comparison result, repeating until none is left. Matching is by prefix, so "{boots" also
    /// matches a longer name that starts with it. For example, "{currentLevel&gt;=10} and {payer}"
    /// with level 12 becomes "True and {payer}". A missing "}" makes Substring throw, so
    /// CheckCondition returns false.
    /// </summary>
    private string ReplaceIntConditions(string condition, string key,int value)
    {
        key         = "{" + key;
        int startIndex  = condition.IndexOf(key);
        int endIndex    = 0;
        string subcond  = string.Empty;
        while (startIndex != -1)
        {
            endIndex = condition.IndexOf("}", startIndex);
            subcond = condition.Substring(startIndex , endIndex - startIndex + 1);
            condition = condition.Replace(subcond, CompareIntElement(subcond,value).ToString());
            startIndex = condition.IndexOf(key);
        }
        return condition;
    }

    /// <summary>
    /// Two-character operators are tested before "&gt;" and "&lt;" so that "&gt;=" is not read as
    /// "&gt;". The number is the text between the operator and the final character. For
    /// "{boots&gt;5}", the index is 6 and the length is 9, so Substring(7, 1) gives "5". With no
    /// operator the result is false, and a non-numeric operand throws.
    /// </summary>
    private bool CompareIntElement(string subCondition, int element)
    {
        int index = 0;
        int comparissonElement = 0;
        bool result = false;
        if ((index = subCondition.IndexOf("==")) != -1)
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 2, subCondition.Length - index - 3 ));
            result                          = (element == comparissonElement);
        }
        else if ((index = subCondition.IndexOf("!=")) != -1)
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 2, subCondition.Length - index - 3 ));
            result                          = (element != comparissonElement);
        }
        else if ((index = subCondition.IndexOf(">=")) != -1)         
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 2, subCondition.Length - index - 3 ));
            result                          = (element >= comparissonElement);
        }
        else if ((index = subCondition.IndexOf("<=")) != -1)
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 2, subCondition.Length - index - 3 ));
            result                          = (element <= comparissonElement);
        }
        else if ((index = subCondition.IndexOf(">")) != -1)
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 1, subCondition.Length - index - 2 ));
            result                          = (element > comparissonElement);
        }
        else if ((index = subCondition.IndexOf("<")) != -1)
        {
            comparissonElement              = int.Parse(subCondition.Substring(index + 1, subCondition.Length - index - 2 ));
            result                          = (element < comparissonElement);
        }
        return result;
    }
}
