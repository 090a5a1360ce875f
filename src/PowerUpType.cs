/// <summary>
/// Lists power-up kinds; NONE is last, so the default is SUPER_AIM.
/// </summary>
public enum PowerUpType { SUPER_AIM, UNDO, SNOWGIES, BOOSTERS_PACK, SUN_BLAST, FIREBALL, GROWING_BALL_PRE_LEVEL, DOUBLE_BALL_PRE_LEVEL, FIREBALL_PRE_LEVEL, NONE }
