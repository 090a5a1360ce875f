/*
 * Provides an empty PlayTapSound method; calling it has no effect.
 */
using UnityEngine;

public class TutorialTap : MonoBehaviour
{
	public void PlayTapSound()
	{
	}
}
