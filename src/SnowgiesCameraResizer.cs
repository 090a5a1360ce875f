/*
 * Moves a camera's height and depth linearly with the screen aspect ratio, between presets for 4:3
 * and 16:9, and keeps its x.
 */
using UnityEngine;

public class SnowgiesCameraResizer : MonoBehaviour 
{
	public Camera snowgiesCamera;
	private float maxAspect = 16f/9f;
	private float minAspect = 4f/3f;
	public float maxAspectPosition = 9.98f;
	public float maxAspectDepth = -21.08f;
	public float minAspectPosition = 9.43f;
	public float minAspectDepth = -22.71f;

	public void ChangeSnowgiesCamera(float aspect)
	{
		if (snowgiesCamera != null)
		{
			snowgiesCamera.transform.position = new Vector3(snowgiesCamera.transform.position.x, GetParamValue(aspect, maxAspectPosition, minAspectPosition), GetParamValue(aspect, maxAspectDepth, minAspectDepth));
		}
	}
	
	private float GetParamValue(float actualAspectRatio, float maxAspectParam, float minAspectParam)
	{
		// This is the line through (16/9, maxParam) and (4/3, minParam). For height, aspect 1.5556
		// gives about 9.705, and aspects outside that range extrapolate.
		float m = (maxAspectParam - minAspectParam)/(maxAspect - minAspect);
		float b = maxAspectParam - m * maxAspect;
		return actualAspectRatio * m + b;
	}
}
