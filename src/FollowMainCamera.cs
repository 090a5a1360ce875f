/*
 * Copies the main camera's position onto this object every frame, and switches to the camera sent
 * with each "LevelLoaded" message.
 */
using UnityEngine;

public class FollowMainCamera : MonoBehaviour {
	
	public Camera mainCamera;

	// Use this for initialization
	void Start () {
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
		mainCamera = Camera.main;
	}
	
	void OnDestroy() {
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	// Update is called once per frame
	void Update () {
		if (mainCamera != null) {
			transform.position = mainCamera.transform.position;
		}
	}

	private void OnLevelLoaded(Camera newCamera) {
		mainCamera = newCamera;
	}
}
