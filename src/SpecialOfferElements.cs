/// <summary>
/// Names what a special offer can contain; Coins is the zero value.
/// </summary>
public enum SpecialOfferElements { Coins, Lives, InfiniteLives, SuperAimPowerUps, BoostersPackPowerUps, SnowgiesPowerUps, FireballPowerups }
