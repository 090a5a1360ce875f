/*
 * Positions the sun blast tutorial markers in this object's local space. The aim icon follows a
 * target icon, and the click marker is placed near the object tagged "Bomb". tempVector holds the
 * last local point seen. Reposition reschedules itself every half second only while that point
 * keeps changing.
 */
using UnityEngine;

public class SunBlastTutorial : MonoBehaviour {
	public Transform aimIcon;
	public Transform lastClic;
	public Transform cursor;
	public GameObject blackTex;

	public Transform sunBlastTutorialTarget;

	Transform iconSavedPosition;
	Vector3 tempVector;

	public void SetTutorialInitialStep(Transform iconPosition)
	{
		this.iconSavedPosition = iconPosition;

		this.tempVector = this.transform.InverseTransformPoint(iconPosition.position);
		this.tempVector.z -= .1f;
		// Only x and y follow the target; the aim icon keeps its own depth.
		this.aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, this.aimIcon.localPosition.z);
		this.tempVector.z += .1f;
		Invoke("Reposition", .25f);
	}

	void Reposition()
	{
		if(this.tempVector != this.transform.InverseTransformPoint(this.iconSavedPosition.position))
		{
			this.tempVector = this.transform.InverseTransformPoint(this.iconSavedPosition.position);
			this.tempVector.z -= .1f;
			this.aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, this.aimIcon.localPosition.z);
			this.cursor.localPosition =  new Vector3(tempVector.x,tempVector.y, this.aimIcon.localPosition.z)  + Vector3.up * 0.9f;
			this.tempVector.z += .1f;
			Invoke("Reposition", .5f);
		}
	}

	public void SetTutorialFinalStep()
	{
		this.aimIcon.gameObject.SetActive(false);
		this.blackTex.SetActive(false);
		
		if(SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
	}

	public void MoveClic()
	{
		GameObject myBomb = GameObject.FindWithTag("Bomb");
		Vector3 localPointBomb = this.transform.InverseTransformPoint(myBomb.transform.position);
		tempVector = localPointBomb;
		// Because tempVector is overwritten here, a pending Reposition sees a change and moves the
		// aim icon and cursor back to the saved icon.
		localPointBomb = localPointBomb + new Vector3(-0.4f, -1f, -21f);
		lastClic.localPosition = localPointBomb;
		lastClic.gameObject.SetActive(true);
	}
	
	public void DisableClic()
	{
		lastClic.gameObject.SetActive(false);
	}
}
