/*
 * Holds a speed boost amount and a direction-boost flag for other code to read.
 */
using UnityEngine;

public class LauncherObject : TriggerUnbreakableObject
{
    public float speedBoost;
    public bool directionBoost;
}
