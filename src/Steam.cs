/*
 * Switches the sprite and collider off and on in an endless Invoke cycle, off for offTime and on
 * for onTime seconds; eternal objects skip it and keep their starting state.
 */
using UnityEngine;

public class Steam : UnbreakableObject
{
	public float offTime;

	public float onTime;

	public bool eternal;

	private Collider2D _collider;

	protected override void Start()
	{
		base.Start();
		if (!eternal)
		{
			_collider = GetComponent<Collider2D>();
			SteamOff();
		}
	}

	private void SteamOn()
	{
		_spriteRenderer.enabled = true;
		_collider.enabled = true;
		Invoke("SteamOff", onTime);
	}

	private void SteamOff()
	{
		_spriteRenderer.enabled = false;
		_collider.enabled = false;
		Invoke("SteamOn", offTime);
	}
}
