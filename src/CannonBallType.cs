/// <summary>
/// Lists cannon ball kinds; DEFAULT is zero and is the default value.
/// </summary>
public enum CannonBallType {DEFAULT, GROWING, FIRE, STICKY_FIRE }
