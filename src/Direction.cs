/// <summary>
/// Names two axes; a default Direction value is VERTICAL, at zero.
/// </summary>
public enum Direction { VERTICAL, HORIZONTAL }
