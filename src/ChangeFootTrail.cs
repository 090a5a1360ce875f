/*
 * Shows one foot trail: foot 1 activates the left one, foot 0 the right one, and any other value
 * hides both.
 */
using UnityEngine;

public class ChangeFootTrail : MonoBehaviour
{
	public GameObject leftFoot;
	public GameObject rightFoot;

	public void ChangeFoot(int foot)
	{
		leftFoot.SetActive(foot == 1);
		rightFoot.SetActive(foot == 0);
	}
}
