/*
 * Spawns its particle and destroys itself on any 2D collision.
 */
using UnityEngine;

public class DummyBall : MonoBehaviour {

	public GameObject dieParticle;

	void OnCollisionEnter2D(Collision2D collision) {
		Instantiate (dieParticle, transform.position, Quaternion.identity);
		Destroy (gameObject);
	}
}
