/*
 * Each physics step, copies a reference transform's position onto this object and, if
 * applyRotation is set, maps the reference's x rotation to a negated z rotation. It deactivates
 * itself on the "GameWon" message.
 */
using UnityEngine;

public class BoxSimulatedCollider : MonoBehaviour {
	public Transform reference;
	public bool applyRotation;
	
	void Start ()
	{
		Messenger.AddListener("GameWon", OnGameWon);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener("GameWon", OnGameWon);
	}
	
	void FixedUpdate () {
		transform.position = reference.position;
		
		if(applyRotation)
			transform.eulerAngles = new Vector3(0, 0, -reference.eulerAngles.x);
	}
	
	
	void OnGameWon()
	{
		gameObject.SetActive(false);
	}
}
