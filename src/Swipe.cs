/// <summary>
/// Names swipe directions, with None at zero as the default Swipe.
/// </summary>
public enum Swipe {
    None,
    Up,
    Down,
    Left,
    Right
}
