/*
 * Shows only the power-up buttons whose type AppConfig.PowerUpsAvailable lists, and lets tutorials
 * leave a single button interactable. Buttons builds a new array of the four fields on each read,
 * so every loop skips unset fields the same way.
 */
using System;
using UnityEngine;

/// <summary>
/// The in-game power-up buttons. Only the power-ups the config lists (AppConfig.PowerUpsAvailable)
/// are shown. Tutorials leave one button usable at a time and give them all back afterwards.
/// </summary>
public class PowerUpsButtonsManager : MonoBehaviour
{
    public PowerUpButton superAimButton;
    public PowerUpButton sunBlastButton;
    public PowerUpButton fireballButton;
    public PowerUpButton boostersPackButton;

    private PowerUpButton[] Buttons
    {
        get { return new PowerUpButton[] { superAimButton, sunBlastButton, fireballButton, boostersPackButton }; }
    }

    void Start()
    {
        foreach (PowerUpButton powerUpButton in Buttons)
        {
            if (powerUpButton != null)
            {
                // Array.IndexOf gives -1 for a type the config does not list, which hides that
                // button.
                powerUpButton.gameObject.SetActive(Array.IndexOf(AppConfig.Instance.PowerUpsAvailable, powerUpButton.powerUpType) >= 0);
            }
        }
    }

    public void EnableExclusiveSuperAim()
    {
        EnableExclusive(superAimButton);
    }

    public void EnableExclusiveSunBlast()
    {
        EnableExclusive(sunBlastButton);
    }

    public void EnableExclusiveFireball()
    {
        EnableExclusive(fireballButton);
    }

    public void EnableExclusiveBoostersPack()
    {
        EnableExclusive(boostersPackButton);
    }

    private void EnableExclusive(PowerUpButton exclusive)
    {
        foreach (PowerUpButton powerUpButton in Buttons)
        {
            if (powerUpButton != null)
            {
                // Only interactable changes here. A press on the exclusive button still needs
                // IsAvailable in PowerUpSelected before it selects.
                powerUpButton.button.interactable = powerUpButton == exclusive;
            }
        }
    }

    public void EnableAllButtons()
    {
        foreach (PowerUpButton powerUpButton in Buttons)
        {
            if (powerUpButton != null)
            {
                // Refresh works interactable out again from stock, active state and GameWon, so a
                // button with no stock stays closed.
                powerUpButton.Refresh();
            }
        }
    }
}
