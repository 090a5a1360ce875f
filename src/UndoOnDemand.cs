using UnityEngine;

public class UndoOnDemand : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// Pressing U acts exactly like choosing the undo power-up, so every undo listener
		// responds.
		if(Input.GetKeyDown(KeyCode.U)) {

			Debug.Log ("Undo");
			Messenger.Broadcast<PowerUpType>("PowerUpSelected", PowerUpType.UNDO);
		}

	}
}
