/*
 * Moves its object from where it stands on its first active frame to a destination transform over
 * timeToDestination seconds, optionally easing and scaling it. On arrival it broadcasts
 * TravelParticleArrived with particleInfo, stops its particle system, and destroys itself
 * timeToDie real-time seconds later.
 */
using UnityEngine;

public class TravelParticle : MonoBehaviour {

    public Transform destination;
    public float timeToDestination = 1.0f;
    public float timeToDie = 1.0f;
    public string particleInfo;
    public bool scale = false;
    public bool paused = false;
    private float _elapsedTime = 0.0f, _deathTime = 0.0f;

    private Vector3 origin;
    private Vector3 originScale;
    public float scaleFactor = 1f;

    // If it's smooth it moves slower at the start and is faster at the end
    public bool smooth = false;

	// Use this for initialization
	void Start () {
	}

    void Update()
    {
        if (destination != null && !paused)
        {
            // Zero elapsed time marks the first moving frame, which captures the start; the end is
            // reread each frame, so it follows a moving destination.
            if (_elapsedTime == 0.0f)
            {
                origin = transform.position;
                originScale = transform.localScale;
            }

            // The clamp limits how far one long frame can advance. Lerp clamps any overshoot past
            // 1.
            _elapsedTime += Mathf.Clamp(Time.deltaTime, 0, timeToDestination);
            float percentage = _elapsedTime / timeToDestination;

			// Squaring the progress makes the object cover a quarter of the way at half time.
			transform.position = Vector3.Lerp(origin, destination.position, smooth ? percentage * percentage : percentage);

            if (scale)
            {
                transform.localScale = Vector3.Lerp(originScale, originScale * scaleFactor, smooth ? percentage * percentage : percentage);
            }

            if (percentage >= 1.0f)
            {
                transform.position = destination.position;
                if (scale)
                {
                    transform.localScale = originScale * scaleFactor;
                }
                Messenger.Broadcast<string>("TravelParticleArrived", particleInfo);

                if (GetComponent<ParticleSystem>() != null)
                {
                    GetComponent<ParticleSystem>().Stop();
                }

                // Uses real time, unaffected by timeScale, and a nonzero value marks arrival.
                // While paused, nothing is destroyed, but real time keeps running, so after Resume
                // an overdue object is destroyed at once. A timeToDie of zero or less keeps it
                // alive.
                _deathTime = Time.realtimeSinceStartup;
                destination = null;
            }
        }

        if (!paused && timeToDie > 0 && _deathTime > 0 && Time.realtimeSinceStartup >= _deathTime + timeToDie) {
            Object.Destroy(gameObject);
        }

    }
    public void Resume() {
        paused = false;
    }
}
