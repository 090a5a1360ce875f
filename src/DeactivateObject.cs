/*
 * In Start, finds an object by name and deactivates it; when no active object has that name,
 * nothing happens.
 */
using UnityEngine;

public class DeactivateObject : MonoBehaviour
{
	
	private GameObject objectToDeactivate;
	public string objectname;

	// Use this for initialization
	void Start ()
	{

		objectToDeactivate = GameObject.Find (objectname);
		if (objectToDeactivate != null) {
			objectToDeactivate.SetActive (false);
		}
	}
	


}
