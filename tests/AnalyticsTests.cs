/*
 * Checks that booting to the map and then entering level 1 leaves the expected events in the
 * analytics wrapper's recorded list, and reads each event's parameters by name.
 */
using System.Collections.Generic;
using Xunit;

public class AnalyticsTests
{
    /// <summary>
    /// Collects the given parameter of every recorded event with that name, as strings and in
    /// recording order, so the asserts can compare whole sequences.
    /// </summary>
    static List<string> Sent(string name, string key)
    {
        List<string> values = new List<string>();
        foreach (var e in BootScene.Analytics.Events)
        {
            if (e.Name == name)
            {
                values.Add(e.Parameters[key].ToString());
            }
        }
        return values;
    }

    [Fact]
    public void TheStartInitialisesAnalyticsAndTheCoverMapAndLevelHandTheirEventsToTheWrapper()
    {
        Run.Map();
        Assert.True(AnalyticsManager.Instance.initialized);
        // This is Equal rather than Contains, so the cover must be the first page view and the map
        // the second, with no other page view before the level.
        Assert.Equal(new[] { "cover", "main_map" }, Sent("PageView", "location"));
        Assert.Contains("play_cover", Sent("NavigationAction", "button_pressed"));
        Assert.Equal(new[] { "main_loading" }, Sent("Timing", "location"));
        Assert.Equal("0", Sent("PlayerInfo", "max_level")[0]);

        Run.Play(1);
        Assert.Contains("play_level", Sent("NavigationAction", "button_pressed"));
        Assert.Contains("level_1", Sent("PageView", "location"));
        var start = BootScene.Analytics.Events.Find(e => e.Name == "GameAction" && (string)e.Parameters["action"] == "game_start");
        Assert.Equal(1, start.Parameters["level"]);
        Assert.Equal("no_snowgies", start.Parameters["context"]);
    }
}
