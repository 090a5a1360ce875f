/*
 * Holds inspector-set animation curves and speed, scale and centre-time values; Reset restores the
 * three numeric defaults.
 */
using System;
using UnityEngine;

public class SpecialShotsMessageConfig : MonoBehaviour
{

	public AnimationCurve moveCurve;
	public AnimationCurve scaleCurve;
	public AnimationCurve closeMoveCurve;
	public AnimationCurve closeScaleCurve;
	public float effectSpeed = 2.5f;
	public float scaleFactor = 2f;
	public float timeInCenter = 0.5f;
	/// <summary>
	/// Kept out of serialization, so each instance rebuilds it.
	/// </summary>
	[NonSerialized]
	public Vector3 vectorAllOne = new Vector3(1f, 1f, 1f);
	
	void Reset()
	{
		effectSpeed = 2.5f;
		scaleFactor = 2f;
		timeInCenter = 0.5f;
	}
	
}
