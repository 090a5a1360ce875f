/*
 * Places a level node on a spline path at a stored distance while keeping its own world height. It
 * also colours its editor gizmo from its branch and number.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelNode : MonoBehaviour {
	public const float SEPARATION = 5.4f;

	//LevelButton
	public GameObject buttonPrefab;

	//General settings
	public int branch = 0; //number of skin
	public int number = 0;
	public SplineBase path;
	public float cameraExtraOffset;
	public float distance;
	[HideInInspector]public Transform instantiatedButton;

	//Indicators, stickers, etc.
	public List<FacebookUser> users;
	public bool indicatorOnSide;
	public bool indicatorLeft;
	public Vector3 indicatorOffset;

	public void UpdateNodePosition(){
		SetPositionAtDistance(distance);
	}

	public void SetPositionAtDistance(float distance){
		if(path != null){
			// The y coordinate is saved so that only x and z follow the path.
			float oldy = transform.position.y;
			// Distance is clamped to stay 0.1 inside each end of the path. For example, on a path
			// of length 10, a distance of 12 becomes 9.9.
			transform.position = path.PositionAtDistancePrecise(Mathf.Clamp(distance,0.1f,path.Length - 0.1f));
			transform.position = new Vector3(transform.position.x, oldy, transform.position.z);
		}
	}

	void OnDrawGizmos()
	{
		// Branch and number are each divided by 200, so values from 0 to 200 span the blends. For
		// example, branch 0 and number 0 give plain yellow.
		Gizmos.color = Color.Lerp(Color.Lerp(Color.yellow, Color.magenta, branch / 200f), Color.Lerp(Color.cyan, Color.green, branch / 200f), number / 200f);
		Gizmos.DrawCube(transform.position, Vector3.one);
	}
}
