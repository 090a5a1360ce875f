/*
 * Rescales each direct child once: full size at 16:9 or wider, minAspectSizeFactor at 4:3 or
 * lower, and interpolated in between.
 */
using UnityEngine;

public class CharactersResizer : MonoBehaviour 
{
	public Camera orthographicCamera;

	public float minAspectSizeFactor;
	float maxAspect = 16f / 9f;
	float minAspect = 4f / 3f;

	// Use this for initialization
	void Start () 
	{
		foreach(Transform t in transform)
			t.localScale *= Mathf.Lerp(1f, minAspectSizeFactor, Mathf.InverseLerp(maxAspect, minAspect, orthographicCamera.aspect));
	}
}
