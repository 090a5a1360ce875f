/// <summary>
/// Lists ball kinds, some combining two effects such as GROWING_FIRE.
/// </summary>
public enum BallType { NORMAL, FIRE, GROWING, GROWING_FIRE, SCORE_MULTIPLIER, DOUBLE_BALL, SHOCKWAVE, GROWING_SCORE, GUMMY }
