using UnityEngine;

/// <summary>
/// A memento for a game state, useful for undoing. 
/// </summary>
public class Memento
{
    /// <summary>
    /// This is the only field, so a memento carries nothing beyond this Originator reference.
    /// </summary>
    public Originator originator;
}
