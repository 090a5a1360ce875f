/// <summary>
/// Codified indices (see Level.LevelIndex.CodifiedIndex) of the two first-play tutorial levels:
/// level zero, played once before the map (branch -2, number 0), and the first level of the main
/// branch.
/// </summary>
public static class LevelIndex
{
    public const int ShooterTutorial = (-2 << 16) | 1;
    public const int Tutorial = 1;
}
