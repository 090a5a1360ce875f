/*
 * Sets each listed particle system's start rotation from an angle given in degrees, converted to
 * radians.
 */
using UnityEngine;

public class RotableParticles : MonoBehaviour {
	
	public ParticleSystem[] particlesToRotate;

	public void Rotate (float angle) 
	{
		foreach(ParticleSystem fx in particlesToRotate)
		{
			fx.startRotation = angle * Mathf.Deg2Rad;
		}
	}
}
