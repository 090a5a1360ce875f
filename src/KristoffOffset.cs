/*
 * Reacts to global animation start and end messages, acting only on ones from this object's own
 * Animator.
 */
using UnityEngine;

public class KristoffOffset : MonoBehaviour {

    public float x = 13.6f;

    private void Start() {
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationStarted", OnAnimationStarted);
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    private void OnDestroy() {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationStarted", OnAnimationStarted);
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    private void OnAnimationStarted(Animator animator, AnimatorStateInfo info) {
        if (animator == GetComponent<Animator>()) {
            // Moves to the fixed x, keeping the current y and z.
            transform.position = new Vector3(x, transform.position.y, transform.position.z);
        }
    }

    private void OnAnimationEnded(Animator animator, AnimatorStateInfo info) {
        if (animator == GetComponent<Animator>()) {
            // Destroys this GameObject once its animation ends.
            Destroy(animator.gameObject);
        }
    }
}
