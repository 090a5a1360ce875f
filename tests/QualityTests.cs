using UnityEngine;
using Xunit;

public class QualityTests
{
    // A device that runs the boot and the map at the given frame rate, then opens a level: the buffer scene between
    // the map and the game reads the map's benchmark. Returns the level's cannon.
    static Cannon MeasureOnTheMapAndPlay(string dir, float fps)
    {
        Engine.frameDelta = 1f / fps;
        try
        {
            Run.Map(dir);
            Engine.RunSeconds(2f);
        }
        finally
        {
            Engine.frameDelta = 1f / 30f;
        }
        return Run.Play(1).cannon;
    }

    [Fact]
    public void TheMapsFrameRateSetsTheQualityKeptForTheNextRunsAndTheGameFollowsIt()
    {
        // The "Map" preset of the settings the build ships in Resources scores the map's frame rate.
        string dir = Run.Install();
        Assert.Equal(QualityLevel.LOW, AppConfig.Instance.Quality);
        Cannon cannon = MeasureOnTheMapAndPlay(dir, 60f);
        Assert.Equal(QualityLevel.HIGH, AppConfig.Instance.Quality);
        Assert.Equal(1f / 30f, cannon.lineRefreshPeriod, 5);
        Run.Map(dir);
        Assert.Equal(QualityLevel.HIGH, AppConfig.Instance.Quality);

        cannon = MeasureOnTheMapAndPlay(dir, 12f);
        Assert.Equal(QualityLevel.LOW, AppConfig.Instance.Quality);
        Assert.Equal((int)QualityLevel.LOW, PlayerPrefs.GetInt("LastQualityBenchmark"));
        Assert.Equal(1.5f / 30f, cannon.lineRefreshPeriod, 5);
    }
}
