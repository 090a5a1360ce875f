using UnityEngine;

public class DeactivateObject : MonoBehaviour
{
	
	private GameObject objectodeactivate;
	public string objectname;

	// Use this for initialization
	void Start ()
	{

		// GameObject.Find returns only active objects. If nothing matches, nothing happens.
		objectodeactivate = GameObject.Find (objectname);
		if (objectodeactivate != null) {
			objectodeactivate.SetActive (false);
		}
	}
	


}
