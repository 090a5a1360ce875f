/*
 * Checks that the system language picks a column of a translations table written into a fresh data
 * folder, and that Localize and MultiKeysLocalize components write text from the bundled
 * translations. Fresh gives each case a new folder and language; Label builds the object so its
 * components are all present when it becomes active.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    static void Fresh(SystemLanguage language, string translations)
    {
        // Engine.Reset comes first so Localization.Instance is built again and reads this folder
        // and language.
        Engine.Reset();
        string dir = Directory.CreateTempSubdirectory("loc").FullName;
        Application.SetPersistentDataPath(dir);
        Application.systemLanguage = language;
        if (translations != null)
        {
            // Written under the versioned file name in the persistent data folder; null writes
            // nothing, leaving only the bundled translations.
            File.WriteAllText(dir + "/TranslationsUpdated_" + BuildVersion.Version + ".csv", translations);
        }
    }

    static Text Label(params System.Action<GameObject>[] add)
    {
        GameObject go = new GameObject("label");
        // The object stays inactive until every component is added, so none of them wakes before
        // the others exist.
        go.SetActive(false);
        Text text = go.AddComponent<Text>();
        foreach (System.Action<GameObject> a in add)
        {
            a(go);
        }
        go.SetActive(true);
        return text;
    }

    /// <summary>
    /// The empty Spanish cell for "bonus" makes that key fall back to the English text.
    /// </summary>
    const string Table = "KEY,English,SPANISHLATINAMERICA,German,\"\"\nlevel,Level,Nivel,Stufe,\"\"\nbonus,Bonus,,Extra,\"\"\n";

    [Fact]
    public void TheSystemLanguagePicksItsColumnAndAnUnknownOneFallsBackToEnglish()
    {
        try
        {
            // Spanish is read from the SPANISHLATINAMERICA column.
            Fresh(SystemLanguage.Spanish, Table);
            Assert.Equal("Nivel", Localization.Instance.Get("level"));
            Assert.Equal("Bonus", Localization.Instance.Get("bonus"));
            Assert.Equal("SPANISHLATINAMERICA", Localization.Instance.language);

            Fresh(SystemLanguage.German, Table);
            Assert.Equal("Stufe", Localization.Instance.Get("level"));

            // Japanese has no column, so the English one is used.
            Fresh(SystemLanguage.Japanese, Table);
            Assert.Equal("Level", Localization.Instance.Get("level"));
            Assert.Equal("English", Localization.Instance.language);
        }
        finally
        {
            // systemLanguage is shared by every test, so it is restored even when an assert fails.
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void LocalizeComponentsShowTheBundledTranslationsAndAMissingKeyShowsAsError()
    {
        Fresh(SystemLanguage.English, null);
        Text single = Label(go => go.AddComponent<Localize>().key = "Build_Version");
        Assert.Equal("Version", single.text);

        Text multi = Label(go =>
        {
            MultiKeysLocalize m = go.AddComponent<MultiKeysLocalize>();
            m.keys = new[] { "level", "bonus" };
            m.delimiter = " / ";
        });
        Assert.Equal("Level / Bonus", multi.text);

        Text missing = Label(go => go.AddComponent<Localize>().key = "no_such_key");
        // A key missing from the table shows as "ERROR" followed by the key.
        Assert.Equal("ERRORno_such_key", missing.text);
        Assert.False(Localization.Instance.ExistsKey("no_such_key"));
    }
}
