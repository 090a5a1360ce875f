/*
 * Drives a two-step undo tutorial. The first step moves the undo icon onto a given icon and hides
 * the pointer. The final step hides the icon and blackTex, shows the pointer and plays a sound.
 */
using UnityEngine;

public class UndoTutorial : MonoBehaviour
{
	public Transform undoIcon;

	public Transform pointIcon;

	public GameObject blackTex;

	public void SetTutorialInitialStep(Transform iconPosition)
	{
		// Converts the world position into this object's local space, so the icon lines up under
		// any parent transform.
		this.undoIcon.localPosition = base.transform.InverseTransformPoint(iconPosition.position);
		this.pointIcon.gameObject.SetActive(false);
	}

	public void SetTutorialFinalStep()
	{
		this.undoIcon.gameObject.SetActive(false);
		this.blackTex.SetActive(false);
		this.pointIcon.gameObject.SetActive(true);
		if (SoundManager.Instance.GameSounds != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall, 1f);
		}
	}
}
