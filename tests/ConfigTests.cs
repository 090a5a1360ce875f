/*
 * Checks that LoadConfig reads the bundled Resources/Config.json. It also checks that a cached
 * config file for this build and segment is taken only when the configHash pref equals the MD5 of
 * its text. Load resets the host to the folder and sets segment 3 before each load.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ConfigTests
{
    static AppConfig Load(string dir)
    {
        Host.Setup(dir);
        PlayerPrefs.SetInt("ActualSegment", 3);
        AppConfig config = AppConfig.Instance;
        config.LoadConfig();
        return config;
    }

    [Fact]
    public void LoadConfigReadsTheBundledConfigAndTakesACachedOneOnlyWhenItsHashMatches()
    {
        string dir = Directory.CreateTempSubdirectory("config").FullName;
        AppConfig config = Load(dir);
        Assert.True(config.ConfigLoaded);
        Assert.Equal(500, config.DefaultCoins);
        Assert.Equal(100, config.VirtualInApps["refillLives"]);
        Assert.Equal(5, config.MaxFTUELevel);

        // The cached copy is the bundled file with coins changed to 9999, so the coins value shows
        // which copy was used.
        string cached = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Config.json")).Replace("\"coins\": 500", "\"coins\": 9999");
        string path = dir + "/ConfigUpdated_" + BuildVersion.Version + ".dat_" + config.SegmentChosen;
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            // BinaryWriter.Write(string) writes a length prefix before the UTF-8 text, so the
            // cache is stored as a .NET binary string.
            writer.Write(cached);
        }
        PlayerPrefs.SetString("configHash", "not the hash");
        Assert.Equal(500, Load(dir).DefaultCoins);

        // The MD5 of the very string written, so this time the cache is accepted.
        PlayerPrefs.SetString("configHash", Encrypter.CalculateMD5Hash(cached));
        Assert.Equal(9999, Load(dir).DefaultCoins);
    }
}
