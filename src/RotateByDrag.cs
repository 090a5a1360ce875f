/*
 * Spins this object about its y axis as a finger drags. The horizontal part of each FingerMoved
 * delta is subtracted from the y angle.
 */
using UnityEngine;

public class RotateByDrag : MonoBehaviour {
	
	
	// Use this for initialization
	void Start () {
		Messenger.AddListener<Vector3>("FingerMoved", OnFingerMoved);
	}
	
	void OnDestroy() {
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
	}
	
	void OnFingerMoved(Vector3 fingerDelta)
	{	
		transform.eulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y - fingerDelta.x, transform.localEulerAngles.z);
	}
}
