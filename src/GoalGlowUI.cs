/*
 * Emits one particle when travelling particles arrive, at most once every 0.8 s. On branch 0
 * levels numbered below 2 it also emits on the second ball shot, and again 1.5 s later.
 */
using UnityEngine;

public class GoalGlowUI : MonoBehaviour {
    private ParticleSystem _particles;
    private float _lastTime;
    private int ballsShot;

    private void Start() {
        _particles = GetComponent<ParticleSystem>();
        Messenger.AddListener("TravellingParticlesArrived", OnTravellingParticlesArrived);
        if (Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 2) {
            Messenger.AddListener<GameObject>("BallShot", OnBallShot);
        }
    }

    private void OnDestroy() {
        Messenger.RemoveListener("TravellingParticlesArrived", OnTravellingParticlesArrived);
        // Uses the same level test as Start, so the listener is removed only if it was added.
        if (Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 2) {
            Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
        }
    }

    private void OnTravellingParticlesArrived() {
        // _lastTime starts at 0, so the first arrival emits once more than 0.8 s of game time has
        // passed.
        if (Time.time - _lastTime > 0.8f) {
            Emit();
            _lastTime = Time.time;
        }
    }

    private void OnBallShot(GameObject ball) {
        ballsShot++;
        // Only the exact second shot triggers; later shots do nothing.
        if (ballsShot == 2) {
            Emit();
            Invoke("Emit", 1.5f);
        }
    }

    private void Emit() {
        _particles.Emit(1);
    }
}
