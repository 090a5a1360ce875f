/*
 * Drives a roaring character that exists only in FIGHT_THE_FREEZING levels. Roar starts the "Roar"
 * trigger and sets isRoaring, which the global "AnimationEnded" message clears when the "Roar"
 * state finishes. ThrowSnow switches the snow particles.
 */
using UnityEngine;

public class MarshmallowAnimationController : MonoBehaviour {

    public GameObject particles;
    public bool isRoaring;
    private Animator _animator;

    private void Start() {
        // Deactivates itself in any other level type; the listener below is still added.
        gameObject.SetActive(Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING);
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    private void OnDestroy() {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    public void Roar() {
        // Caches the Animator on the first roar.
        if (_animator == null) {
            _animator = GetComponent<Animator>();
        }

        if (_animator != null) {
            _animator.SetTrigger("Roar");
            isRoaring = true;
        }
        else {
            Debug.LogError("_animator is null");
        }
    }

    public void ThrowSnow(int throwSnow) {
        // 1 turns the particles on; any other value turns them off.
        if (throwSnow == 1) {
            particles.SetActive(true);
        }
        else {
            particles.SetActive(false);
        }
    }

    private void OnAnimationEnded(Animator animator, AnimatorStateInfo info) {
        // _animator stays null until the first Roar, so no end message matches before then.
        if (animator == _animator && info.IsName("Roar")) {
            isRoaring = false;
        }
    }

    private void PlayRoarSound() {
        // Plays the blow sound only when the game sound set is loaded.
        if (SoundManager.Instance.GameSounds != null) {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.marshmallowBlows, 1f, 0f, null);
        }
    }
}
