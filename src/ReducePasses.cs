/*
 * Moves every MortalObject in the scene along its local z axis. Goal objects go to 0.1 and all
 * others to -0.1, while x and y stay unchanged.
 */
using UnityEngine;

public class ReducePasses : MonoBehaviour {

	public void Reduce()
	{
		Vector3 tilePosition = Vector3.zero;
		Transform tilesTransform = null;
		MortalObject[] objects = FindObjectsOfType<MortalObject>();
		for (int i=0; i<objects.Length; i++)
		{
			tilesTransform = objects[i].transform;
			tilePosition = tilesTransform.localPosition;
			if(objects[i].isGoal)
			{
				tilePosition.z = 0.1f;
			}
			else
			{
				tilePosition.z = -0.1f;
			}
			tilesTransform.localPosition = tilePosition;
		}
	}
}
