/*
 * Refreshes the wheel button once a second, for as long as the object is active. It shows a
 * localized "free" text or the countdown to the next spin and toggles the free and locked signs.
 * The menu hooks turn the free sign's particle objects off and on.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class WheelButton : MonoBehaviour 
{
	public Text		numSpinsText;
	public GameObject SignFree;
	public GameObject SignLocked;

	void Start ()
	{
		StartCoroutine(CheckSpin());
	}

	IEnumerator CheckSpin()
	{
		while(true)
		{
			bool spin = Singleton<WheelManager>.Instance.SpinAvailable;
			numSpinsText.text = (spin) ? Singleton<Localization>.Instance.Get("free_mayus") : Singleton<WheelManager>.Instance.SecondsForNextSpinFormatted();
			// The free sign also needs max level 7, while the locked sign depends only on the
			// spin. So below level 7 with a spin ready, neither sign shows.
			SignFree.SetActive(spin && Singleton<SaveManager>.Instance.User.MaxLevel >= 7);
			SignLocked.SetActive(spin == false);
			yield return new WaitForSeconds(1f);
		}
	}

	public void ShowOakenPopover()
	{
		(UIController.Instance as MapUIController).ShowOakenPopover();
	}

	public void OnHideMenu()
	{
		foreach (ParticleSystem ps in SignFree.GetComponentsInChildren<ParticleSystem>(true))
				ps.gameObject.SetActive (false);
	}

	public void OnShowMenu()
	{
		foreach (ParticleSystem ps in SignFree.GetComponentsInChildren<ParticleSystem>(true))
				ps.gameObject.SetActive (true);
	}
}
