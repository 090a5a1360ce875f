using UnityEngine;

public class DestroyOnStateExit : StateMachineBehaviour {

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Destroys the whole animated object, not just the animator, once the state has finished.
		Destroy(animator.gameObject);
	}
}
