/*
 * Appends a game subfolder to the inherited path, runs the base Start once, then removes this
 * component.
 */
using UnityEngine;

public class GameOptimization : OptimizationManager
{
    protected override void SetPath()
    {
        path += "Game/";
    }

    protected override void Start()
    {
        base.Start();
        Destroy(this);
    }
}
