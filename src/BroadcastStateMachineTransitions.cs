/*
 * An Animator state behaviour that broadcasts "AnimationStarted" on state entry and
 * "AnimationEnded" on state exit through the Messenger, each only when its flag is set. It passes
 * the animator and state info but not the layer index.
 */
using UnityEngine;

public class BroadcastStateMachineTransitions : StateMachineBehaviour {

	public bool sendOnStateEnter;
	public bool sendOnStateExit;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(sendOnStateEnter)
			Messenger.Broadcast<Animator, AnimatorStateInfo>("AnimationStarted", animator, stateInfo);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(sendOnStateExit)
			Messenger.Broadcast<Animator, AnimatorStateInfo>("AnimationEnded", animator, stateInfo);
	}
}
