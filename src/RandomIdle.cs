/*
 * On entering the state machine, picks a random idle variation with probability
 * variationProbability, then makes the next entry return to idle 0.
 */
using UnityEngine;

public class RandomIdle : StateMachineBehaviour 
{
    public int idleStates;
    public float variationProbability;

    private bool restartIdleState;
	
	override public void OnStateMachineEnter (Animator animator, int stateMachinePathHash)
	{
		if (restartIdleState)
		{
			animator.SetInteger ("IdleIndex", 0);
			restartIdleState = false;
		}
		else
		{
			if (Random.value <= variationProbability)
			{
				if (idleStates > 2)
				{
					// The integer Random.Range excludes its maximum: idleStates 4 gives 1–3.
					animator.SetInteger ("IdleIndex", Random.Range(1, idleStates));
				}
				else
				{
					animator.SetInteger ("IdleIndex", 1);
				}

				restartIdleState = true;
			}
		}
	}
}
