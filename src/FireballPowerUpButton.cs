using System.Collections.Generic;

/// <summary>
/// The fireball power-up: the boosters pack's launch, with every tile a fireball, one for each of
/// the first boostersCount plain balls in the cannon pool.
/// </summary>
public class FireballPowerUpButton : BoostersPackPowerUpButton
{
	protected override void LoadBoosterTypes(out List<Booster> boosterTypes)
	{
		boosterTypes = new List<Booster>();
		for (int i = 0; i < boostersCount; i++)
			boosterTypes.Add(Booster.fireBall);
	}
}
