/*
 * Each frame copies the main camera's orthographic size onto the camera on this object, keeping
 * their zoom matched.
 */
using UnityEngine;

public class CopyMainCameraSize: MonoBehaviour
{

	Camera myCamera;

	void Awake ()
	{
		myCamera = GetComponent<Camera> ();
	}

	void Update ()
	{
		myCamera.orthographicSize = Camera.main.orthographicSize;
	}
}
