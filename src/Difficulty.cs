/// <summary>
/// Orders difficulty from EASY at zero up to VERY_HARD at three.
/// </summary>
public enum Difficulty { EASY, MEDIUM, HARD, VERY_HARD }
