using UnityEngine;

public class RecordingIndicator : MonoBehaviour {

	// Use this for initialization
	// Usado para antiguo indicador de grabación sin tracking
	void Start () {
		// Requires an Animator on the same object.
		Animator anim = this.GetComponent<Animator>();
		anim.SetTrigger("Start");
	}
}
