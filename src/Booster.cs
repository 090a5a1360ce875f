/// <summary>
/// Lists booster kinds; none is last, so the default Booster is growingBall.
/// </summary>
public enum Booster {growingBall, fireBall, doubleBall, scoreMultBall, shockWaveBall, gummyBall, none }
