using UnityEngine;
using ElmeNex.Core;

/// <summary>
/// Each frame, moves this object to the world point under its parent's screen position, flattened
/// to z = 0.
/// </summary>
public class ParentUIToMainCamera : MonoBehaviour {
	Transform myTransform;
	Transform parent;
	Camera mainCamera;
	Vector3 temp;

	// Use this for initialization
	void Start () {
		myTransform = this.transform;
		parent = myTransform.parent;
	}

	// Update is called once per frame
	void Update () {
		// Read every frame because the main camera can change between scenes.
		mainCamera = Camera.main;
		temp = mainCamera.ScreenToWorldPoint(parent.position);
		temp.z = 0f;
		myTransform.position = temp;
	}
}
