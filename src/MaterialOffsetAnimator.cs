using UnityEngine;

public class MaterialOffsetAnimator : MonoBehaviour {
	public Vector2 offset;
	public float period;
	public Vector2 currentOffset;
	private float _elapsedTime;
	private Renderer _renderer;
	private Vector2 _extraOffset;

	void Awake()
	{
		_renderer = GetComponent<Renderer>();
	}

	void LateUpdate () {
		_elapsedTime += Time.deltaTime;
		// The Lerp factor runs from 0 to 1 over each period. Example:
		// with period 2 the offset reaches its target after 2 s, then wraps to
		// zero.
		currentOffset = Vector2.Lerp(Vector2.zero, offset, (_elapsedTime % period) / period) + _extraOffset;
		_renderer.material.mainTextureOffset = currentOffset;
	}

	/// <summary>
	/// Extra offsets add up and are never reset, so they shift the whole animation for good.
	/// </summary>
	public void AddOffset(Vector2 offset)
	{
		_extraOffset += offset;
	}
}
