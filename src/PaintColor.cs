/// <summary>
/// Names four paint colors; a default PaintColor value is GREEN.
/// </summary>
public enum PaintColor { GREEN, RED, PURPLE, YELLOW }
