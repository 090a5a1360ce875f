/*
 * Shows a sprite or mesh sprite at full white, holds it for a delay, then fades its alpha out
 * frame by frame. Afterwards it parents the object under the given pool, destroys its renderer
 * components and deactivates it.
 */
using UnityEngine;
using System.Collections;

public class RespawnSprite : MonoBehaviour {
	
	public int sortingOrder = 1;
	
	private Transform pool;
	private Renderer respawnRenderer;
	
	void Start () {
		respawnRenderer = GetComponent<Renderer>();
	}
	
	public void Respawn(float waitTime, float fadeTime, Transform pool)
	{
		this.pool = pool;
		// The renderer is fetched again here because Respawn can be called before Start has run on
		// a new object.
		respawnRenderer = GetComponent<Renderer>();
		respawnRenderer.sortingOrder = sortingOrder;
		StartCoroutine(LightOffRespawn(waitTime, fadeTime));
	}
	
	private IEnumerator LightOffRespawn(float waitTime, float time)
	{
		SpriteMeshRenderer spriteMeshRenderer = this.GetComponent<SpriteMeshRenderer>();
		float accum = 0.0f;
		Color spriteColor = Color.white;
		if (respawnRenderer != null && respawnRenderer is SpriteRenderer) {
			((SpriteRenderer)respawnRenderer).color = Color.white;
		}
		else if (respawnRenderer is MeshRenderer) {
			spriteMeshRenderer.tint = Color.white;
		}
		
		yield return new WaitForSeconds(waitTime);
		
		while (accum < time) {
			accum += Time.deltaTime;
			// Alpha is the remaining time, so it ends near zero. With a fade time of 2, alpha
			// stays above 1 for the first second and the visible fade covers only the last second.
			spriteColor.a = (time - accum);
			if (respawnRenderer != null && respawnRenderer is SpriteRenderer) {
				((SpriteRenderer)respawnRenderer).color = spriteColor;
			}
			else if (respawnRenderer is MeshRenderer) {
				spriteMeshRenderer.tint = spriteColor;
			}
			
			yield return null;
		}
		
		
		this.transform.parent = pool;
		
		// Mesh sprites also lose their SpriteMeshRenderer and MeshFilter, not just the renderer.
		if (respawnRenderer is MeshRenderer) {
			Destroy(this.gameObject.GetComponent<SpriteMeshRenderer>());
			Destroy(respawnRenderer);
			Destroy(this.gameObject.GetComponent<MeshFilter>());
		}
		
		Destroy(respawnRenderer);

		this.gameObject.SetActive(false);
	}
}
