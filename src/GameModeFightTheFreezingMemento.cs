using UnityEngine;

/// <summary>
/// Memento for Fight the Freezing class
/// </summary>
public class GameModeFightTheFreezingMemento : Memento {
	/// <summary>
	/// Fields saved for the Fight the Freezing mode.
	/// </summary>
	public int numCoversDestroyed;
	public int totalCovers;
}
