/*
 * Takes part in memento saving: it records an empty memento only while its GameObject is active.
 * On restore, it destroys the instantiated candidate's GameObject when one exists.
 */
using UnityEngine;

public class Candidate : Originator
{
	public TileForm tileForm;
	[HideInInspector]
	public MortalObject instantiatedCandidate;

	#region Memento

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		if(gameObject.activeSelf)
			caretaker.AddMemento(this, new Memento());
	}
	
	public override void RestoreFromMemento(Memento memento)
	{
		if(instantiatedCandidate != null)
			Destroy(instantiatedCandidate.gameObject);
	}
	
	#endregion
}
