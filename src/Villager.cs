/*
 * Plays one Animator state at Start: "Listening", "Walkcycle" or "Talking" by villagerAnimation,
 * with "Idle" for any other value; with no Animator, nothing happens.
 */
using UnityEngine;

public class Villager : MonoBehaviour {
	public VillagerAnimation villagerAnimation = VillagerAnimation.Talking;
	
	private void Start() {
		Animator animator = GetComponent<Animator>();
		if(animator != null) {
			string playAnimation = string.Empty;
			switch (villagerAnimation) {
				case VillagerAnimation.Listening:
					playAnimation = "Listening";
					break;
				case VillagerAnimation.Walking:
					playAnimation = "Walkcycle";
					break;
				case VillagerAnimation.Talking:
					playAnimation = "Talking";
					break;
				default:
					playAnimation = "Idle";
					break;
			}
			animator.Play(playAnimation);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
