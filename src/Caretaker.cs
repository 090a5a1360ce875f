/*
 * Keeps a stack of snapshots, each mapping an Originator to its Memento. SaveMementos pushes an
 * empty snapshot before broadcasting, so AddMemento calls made during the broadcast land in it.
 * RestoreMementos pops the top snapshot and restores each entry. AddMemento on an empty stack
 * makes Peek throw, and adding the same originator twice to one snapshot makes Dictionary.Add
 * throw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Caretaker : MonoBehaviour {

	private Stack<Dictionary<Originator, Memento>> _mementosStack;

	private void Start() {
		_mementosStack = new Stack<Dictionary<Originator, Memento>>();
	}

	public void AddMemento(Originator originator, Memento memento)
	{
		_mementosStack.Peek().Add(originator, memento);
	}
	public void SaveMementos()
	{
        _mementosStack.Push(new Dictionary<Originator, Memento>());
		Messenger.Broadcast("SaveToMemento",this);
	}
	public void RestoreMementos()
	{
		Dictionary<Originator, Memento> memories = _mementosStack.Pop();
		foreach(KeyValuePair<Originator, Memento> memory in memories)
		{
			memory.Key.RestoreFromMemento(memory.Value);
		}
	}

    /// <summary>
    /// Pops rather than peeks, so the returned snapshot leaves the stack.
    /// </summary>
    public Dictionary<Originator, Memento> GetLastMemento() {
        return _mementosStack.Pop();
    }

    public bool IsThereSomethingToUndo() {
        // Null before Start runs, which reports nothing to undo.
        if (_mementosStack != null) {
            return _mementosStack.Count > 0;
        }
        return false;
    }
}
