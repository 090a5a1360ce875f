/*
 * Exposes a Text reference; its Start, OnDestroy and login callback methods all have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBUserInInitial : MonoBehaviour {

	public Text text;

	// Use this for initialization
	void Start () {
	}
	
	void OnDestroy() {
	}
	
	private void OnLoginCallback(bool userLoggedIn)
	{
	}
}
