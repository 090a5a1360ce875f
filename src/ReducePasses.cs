using UnityEngine;

public class ReducePasses : MonoBehaviour {

	/// <summary>
	/// Pushes goal tiles back and other tiles forward in z, so other tiles render in front of
	/// goals.
	/// </summary>
	public void Reduce()
	{
		Vector3 posGoal = Vector3.zero;
		Transform tilesTransform = null;
		MortalObject[] objects = FindObjectsOfType<MortalObject>();
		for (int i=0; i<objects.Length; i++)
		{
			tilesTransform = objects[i].transform;
			posGoal = tilesTransform.localPosition;
			if(objects[i].isGoal)
			{
				posGoal.z = 0.1f;
			}
			else
			{
				posGoal.z = -0.1f;
			}
			tilesTransform.localPosition = posGoal;
		}
	}
}
