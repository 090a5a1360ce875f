/*
 * Serializable for the Unity inspector, this pairs a ball type with two colors and an indicator
 * object.
 */
using System;
using UnityEngine;

[Serializable]
public class DrawerConfig {
	public BallType ballType;
	public Color lineColor;
	public Color tintColor;
	public GameObject indicator;
}
