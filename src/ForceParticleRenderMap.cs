/*
 * Emits a single particle at (0, 0, -20) right away and again every 10 seconds.
 */
using UnityEngine;

public class ForceParticleRenderMap : MonoBehaviour {

	private ParticleSystem particles;
	private ParticleSystem.EmitParams emit;

	// Use this for initialization
	void Start () {
		particles = GetComponent<ParticleSystem>();
		emit 		   = new ParticleSystem.EmitParams();

		emit.position  = Vector3.back * 20f;
	
		InvokeRepeating("Emit", 0f, 10f);
	}

	private void Emit() {
		particles.Emit(emit, 1);
		particles.Play();
	}

}
