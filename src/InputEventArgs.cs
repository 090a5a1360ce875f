/*
 * Event-argument types that carry input data, such as gestures, finger events, UI interactions and
 * a touch-enable flag, to event handlers. Each one is carried in public fields that its
 * constructor assigns.
 */
using UnityEngine;

public class InputEventArgs : System.EventArgs {
	public Gesture gesture;
	
	public InputEventArgs(Gesture _gesture) {
		gesture = _gesture;
	}
}

public class InputFingerEventArgs: System.EventArgs {
	public FingerEvent fingerEvent;
	
	public InputFingerEventArgs(FingerEvent _fingerEvent) {
		fingerEvent = _fingerEvent;
	}
}


public class UIInputEventArgs: System.EventArgs {
	public GameObject sender;
	public GameObject target;
	public Vector2 dragDelta;
	
	/// <summary>
	/// Callers may pass only the sender. Target then defaults to null and dragDelta to the zero
	/// vector.
	/// </summary>
	public UIInputEventArgs( GameObject _sender, GameObject _target = null, Vector2 _dragDelta = default(Vector2) ){
		sender = _sender;
		target = _target;
		dragDelta = _dragDelta;
	}
}


public class TouchesEnabledEventArgs: System.EventArgs {
	public bool enabled;
	
	public TouchesEnabledEventArgs(bool _enabled) {
		enabled = _enabled;
	}
}
