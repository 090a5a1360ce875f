/// <summary>
/// Names zoom targets, with None at zero as the default.
/// </summary>
public enum Zoom { None, OlafSummer, Snowgies, Sven }
