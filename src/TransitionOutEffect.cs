/*
 * Gives public hooks that broadcast "GenerateLevel" and play the level-to-map transition sound.
 */
using UnityEngine;
using ElmeNex.Core;

public class TransitionOutEffect : MonoBehaviour {
	public void BroadcastGenerateLevel()
	{
		Messenger.Broadcast("GenerateLevel");
	}
	
	public void PlayTransitionOutSound()
	{
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.levelToMapTransition);
	}
}
