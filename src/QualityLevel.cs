/// <summary>
/// Orders quality from LOWEST at zero up to HIGH at three.
/// </summary>
public enum QualityLevel { LOWEST, LOW, MEDIUM, HIGH }
