/*
 * Per-character camera positions and rotation that ZoomInPopover uses for zoom transitions.
 */
using System;
using UnityEngine;

[Serializable]
public class ZoomInConfig
{
	public Character character;

	public Vector3 zoomInCameraPosition;

	public Vector3 zoomInMinAspectCameraPosition;

	public Vector3 zoomOutCameraPosition;

	public Vector3 rotation;
}
