/// <summary>
/// Lists special shot kinds; bouncyBall is the zero and default value.
/// </summary>
public enum SpecialShot { bouncyBall, scoreMultiplier, wallToWall, crackTheCeiling, colorDash, superSlide, longShot, rimshotMaster }
