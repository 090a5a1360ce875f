/*
 * Starts the snowgie idle and forwards a jump request to it.
 */
using UnityEngine;

public class SnowgiesTutorial : MonoBehaviour 
{
	public Snowgie snowgie;

	void Start () 
	{
		snowgie.Idle();
	}

	public void SnowgieJump()
	{
		snowgie.JumpAndStop();
	}
}
