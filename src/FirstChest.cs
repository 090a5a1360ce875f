/*
 * Shows the snowgies of the first chest and hides them again once their animation has had time to
 * play.
 */
using UnityEngine;
using System.Collections;

public class FirstChest : Chest {

	public GameObject chestSnowgies1;
	public GameObject chestSnowgies2;
	public AnimationClip chestSnowgiesClip;

	public override void DoChestSnowgiesAppear()
	{
		// The second object is only shown when the first is set, and the coroutine hides them both
		// later.
		if (enableSnowgies) {
			if(chestSnowgies1 != null) 
			{
				chestSnowgies1.SetActive(true);
				if (chestSnowgies2 != null)
				{
					chestSnowgies2.SetActive(true);
				}
				StartCoroutine(DeactivateChestSnowgies());
			} 
			else 
			{
				Debug.LogError("ChestSnowgies, chestSnowgies is null");
			}
		}
	}

	/// <summary>
	/// The wait is the clip length if one is assigned, otherwise the animator's current state
	/// length read after the frame ends, and otherwise 1.4 seconds.
	/// </summary>
	private IEnumerator DeactivateChestSnowgies()
	{		
		// Skips a frame so the objects that were just activated have started animating before
		// their timing is read.
		yield return null;
		
		float wait = 0;
		if (chestSnowgiesClip != null)
			wait = chestSnowgiesClip.length;
		
		if (wait <= 0)
		{
			Animator chestSnowgiesAnimator = chestSnowgies1.GetComponent<Animator>();
			if (chestSnowgiesAnimator != null)
			{
				yield return new WaitForEndOfFrame();
				wait = chestSnowgiesAnimator.GetCurrentAnimatorStateInfo(0).length;
			}
		}

		if (wait <= 0)
		{
			wait = 1.4f;
		}
		
		yield return new WaitForSeconds(wait);
		
		chestSnowgies1.SetActive(false);
		if (chestSnowgies2 != null)
		{
			chestSnowgies2.SetActive(false);
		}
	}

}
