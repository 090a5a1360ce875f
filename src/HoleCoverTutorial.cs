/*
 * Scripted snowgie cover for the tutorial: HitAnim cracks the ice and briefly plays the soft
 * break, and DieAnim frees the snowgie.
 */
using System.Collections;
using UnityEngine;

public class HoleCoverTutorial : MonoBehaviour
{
	private void Awake()
	{
		this._animator = base.GetComponent<Animator>();
	}

	public void HitAnim()
	{
		float delay = 1.2f;
		this.iceCube.SetActive(false);
		this.iceCubeBroken.SetActive(true);
		this.snowgie.IceIdleAndStop(delay);
		// Lowers the child by 0.264 from where it is, so each call moves it further down.
		this.child.localPosition = new Vector3(this.child.localPosition.x, this.child.localPosition.y - 0.264f, this.child.localPosition.z);
		this._animator.enabled = true;
		this._animator.Play("HoleCoverBreakSoft");
		// The animator is disabled after 1.2 s, freezing the break pose.
		base.StartCoroutine(this.StopAnimator(delay));
	}

	private IEnumerator StopAnimator(float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		this._animator.enabled = false;
		yield break;
	}

	public void DieAnim()
	{
		base.transform.localPosition = new Vector3(base.transform.localPosition.x, 0.2f, base.transform.localPosition.z);
		this.snowgie.JumpAndStop();
		this.iceCubeBroken.SetActive(false);
		base.transform.GetChild(0).localPosition = Vector3.zero;
	}

	public Transform child;

	public GameObject iceCube;

	public GameObject iceCubeBroken;

	public SnowgieHole snowgie;

	private Animator _animator;
}
