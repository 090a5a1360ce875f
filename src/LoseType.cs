/// <summary>
/// Names three ways of losing; NO_MORE_BALLS is zero and the default.
/// </summary>
public enum LoseType { NO_MORE_BALLS, FRAGILE_OBJECT_BROKEN, TROLL_CRYSTAL_DESTROYED }
