/// <summary>
/// SNOW is the only value, so every default CoverType is SNOW.
/// </summary>
public enum CoverType { SNOW }
