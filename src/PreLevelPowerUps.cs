using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The power-ups the player can take into a level, chosen on the level popover. The choice
/// (powerUpsSelected) becomes GameController.startingPowerUps when play is pressed.
/// </summary>
public class PreLevelPowerUps : MonoBehaviour
{
    [HideInInspector]
    public List<PowerUpType> powerUpsSelected = new List<PowerUpType>();

    /// <summary>
    /// Clears the choice and shows an element for each available power-up, locked until the
    /// level unlocks it (snowgies also need the snowgies feature on).
    /// </summary>
    public void Init(PowerUpType[] available, LevelData level)
    {
        powerUpsSelected.Clear();
        foreach (PreLevelPowerUpElement element in GetComponentsInChildren<PreLevelPowerUpElement>(true))
        {
            bool shown = Array.IndexOf(available, element.powerUpType) >= 0;
            element.gameObject.SetActive(shown);
            if (shown)
            {
                bool unlocked = Level.Instance.IsPowerUpUnlocked(element.powerUpType, level.codifiedIndex)
                    && (element.powerUpType != PowerUpType.SNOWGIES || AppConfig.Instance.Snowgies);
                element.Init(this, unlocked);
            }
        }
    }
}
