/*
 * Loads a translation CSV through AppConfig the first time a language is chosen and stores each
 * row as a key mapped to per-language strings. The header row is stored under "KEY" and lists the
 * language names, so choosing a language means finding its index there, with English as the
 * fallback. Get picks a default from the system language on first use. Unresolved lookups return
 * "ERROR" followed by the key.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

public class Localization : Singleton<Localization>
{
    public string[] knownLanguages;
    
    private Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    /// <summary>
    /// Index into each row's translations; -1 means no language is selected.
    /// </summary>
    private int mLanguageIndex = -1;
    private bool localizationHasBeenSet = false;
    private string mLanguage;

    void OnDisable()
    {
        if (Debug.isDebugBuild)
        {
            // In debug builds only, disabling drops the selection and the loaded rows; mLanguage
            // is kept.
            localizationHasBeenSet = false;
            mLanguageIndex = -1;
            mDictionary.Clear();
        }
    }

    public string language
    {
        get
        {
            return mLanguage;
        }
        set
        {
            if (mLanguage != value)
            {
                // Translations load lazily on a language change. A null CSV leaves the table
                // empty, so selection fails and loading is retried on the next change.
                if(mDictionary.Count == 0)
                {
                    string csvText = Singleton<AppConfig>.Instance.LoadTranslations();
                    if(csvText != null) LoadCSV(csvText);
                }

                bool languageFound = SelectLanguage(value);
                if(!languageFound) Debug.LogError("Algo gordo ha fallado en la selección del lenguaje.");

                // Set even when selection failed, so Get stops choosing a default and returns
                // error strings from then on.
                localizationHasBeenSet = true;
            }
        }
    }

    private void LoadCSV(string csvText)
    {
        // Load the file immediately
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(csvText);
        ByteReader reader = new ByteReader(bytes);

        // First line should contain the list of languages
        BetterList<string> languages = reader.ReadCSV();
        // Needs a key column and at least one more.
        if (languages.size < 2)
        {
            Debug.LogError("El archivo de traducciones no es válido.");
            return;
        }

        // The first column should always be the KEY
        languages[0] = "KEY";

        // Copy non-empty languages over, ignoring first word ("KEY")
        knownLanguages = new string[languages.size - 2];
        // Copies header columns 1 through size-2, so the last header column is not listed.
        for (int i = 0; i < knownLanguages.Length; ++i)
            knownLanguages[i] = languages[i + 1];

        while (languages != null)
        {
            // The header row also goes through AddCSV, which stores it under "KEY" for
            // SelectLanguage when it has three or more columns.
            AddCSV(languages);
            languages = reader.ReadCSV();
        }
    }

    private void AddCSV (BetterList<string> csvLine)
    {
        // There must be more than just a key present on the line
        if (csvLine.size < 3) return;

        // Create a new key entry
        string[] translations = new string[knownLanguages.Length];

        for (int i = 0; i < knownLanguages.Length; ++i)
        {
            // Missing or empty cells fall back to column 1, and doubled quotes become single ones.
            // With three known languages, the row key,Hello,,Hola,x gives Hello, Hello, Hola.
            if (i < csvLine.size - 2)
            {
                if (!string.IsNullOrEmpty(csvLine[i + 1]))
                {
                    translations[i] = csvLine[i + 1].Replace("\"\"", "\"");
                }
                else
                {
                    translations[i] = csvLine[1].Replace("\"\"", "\"");
                }
            }
            else
            {
                translations[i] = csvLine[1].Replace("\"\"", "\"");
            }
        }

        // On a duplicate key the first row is kept and the later one is only logged.
        if (!mDictionary.ContainsKey(csvLine[0]))
        {
            mDictionary.Add(csvLine[0], translations);
        }
        else
        {
            Debug.LogWarning("Hay una clave repetida en el CSV, key: " + csvLine[0]);
        }
            
    }

    private bool SelectLanguage(string language)
    {
        mLanguageIndex = -1;

        if (mDictionary.Count == 0)
            return false;

        string[] keys;
        if (mDictionary.TryGetValue("KEY", out keys))
        {
            for (int i = 0; i < keys.Length; ++i)
            {
                // Exact, case-sensitive match against the header names.
                if (keys[i] == language)
                {
                    mLanguageIndex = i;
                    mLanguage = language;
                    return true;
                }
            }

            for (int i = 0; i < keys.Length; ++i)
            {
                if (keys[i] == "English")
                {
                    mLanguageIndex = i;
                    mLanguage = "English";
                    return true;
                }
            }
        }

        return false;
    }

    public string Get(string key)
    {
        if (!localizationHasBeenSet)
        {
            string loc = string.Empty;
            // Maps these languages to specific column names; other languages use the enum name,
            // e.g. German becomes "German".
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Spanish:
                    loc = "SPANISHLATINAMERICA";
                    break;
                case SystemLanguage.French:
                    loc = "FRENCHPARISIAN";
                    break;
                case SystemLanguage.Portuguese:
                    loc = "BrazilianPortuguese";
                    break;
                case SystemLanguage.ChineseSimplified:
                    loc = "CHINESEsimple";
                    break;
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseTraditional:
                    loc = "CHINESEtraditional";
                    break;
                default:
                    loc = Application.systemLanguage.ToString();
                    break;
            }
          
            if (string.IsNullOrEmpty(loc) || loc == SystemLanguage.Unknown.ToString()) language = "English";
            else language = loc;
        }

        string[] entry;
        if (mLanguageIndex != -1 && mDictionary.TryGetValue(key, out entry) && mLanguageIndex < entry.Length)
        {
            return entry[mLanguageIndex];
        }
        else
        {
            // Returned when no column is selected, the key is missing or its row is shorter than
            // the index.
            return "ERROR" + key;
        }
    }

    public bool ExistsKey(string key)
    {
        bool result = false;

        // Unlike Get, this never triggers the default language choice, so it reports false until a
        // language is set.
        if (localizationHasBeenSet)
        {
            result = mDictionary.ContainsKey(key);
        }

        return result;
    }


}
