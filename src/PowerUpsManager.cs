/// <summary>
/// The player's stock of each power-up, kept on the saved user (SaveManager.User).
/// </summary>
public class PowerUpsManager : Singleton<PowerUpsManager>
{
    // The user's property for each PowerUpType, in the enum's order.
    private static readonly string[] properties = { "SuperAimPowerUps", "UndoPowerUps", "SnowgiesPowerUps", "BoostersPackPowerUps", "SunBlastPowerUps", "FireballPowerUps", "GrowingBallPreLevelPowerUps", "DoubleBallPreLevelPowerUps", "FireballPreLevelPowerUps" };

    /// <summary>
    /// Adds (or with a negative quantity spends) power-ups; the user announces "PowerUpsAdded".
    /// </summary>
    public void AddPowerUp(PowerUpType powerUp, int quantity)
    {
        if (powerUp != PowerUpType.NONE)
        {
            SaveManager.Instance.User.IncreaseProperty(properties[(int)powerUp], quantity);
        }
    }

    public int GetPowerUps(PowerUpType powerUp)
    {
        FrozenUser user = SaveManager.Instance.User;
        switch (powerUp)
        {
            case PowerUpType.SUPER_AIM:
                return user.SuperAimPowerUps;
            case PowerUpType.UNDO:
                return user.UndoPowerUps;
            case PowerUpType.SNOWGIES:
                return user.SnowgiesPowerUps;
            case PowerUpType.BOOSTERS_PACK:
                return user.BoostersPackPowerUps;
            case PowerUpType.SUN_BLAST:
                return user.SunBlastPowerUps;
            case PowerUpType.FIREBALL:
                return user.FireballPowerUps;
            case PowerUpType.GROWING_BALL_PRE_LEVEL:
                return user.GrowingBallPreLevelPowerUps;
            case PowerUpType.DOUBLE_BALL_PRE_LEVEL:
                return user.DoubleBallPreLevelPowerUps;
            case PowerUpType.FIREBALL_PRE_LEVEL:
                return user.FireballPreLevelPowerUps;
            default:
                return 0;
        }
    }
}
