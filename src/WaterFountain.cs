/*
 * Sets the renderers' sorting once at start from the player's highest level: level 5 or below goes
 * to layer Default, order 2, and higher levels go to Foreground, order 0.
 */
using UnityEngine;

public class WaterFountain : MonoBehaviour
{
	public Renderer[]	renderers;

	void Start ()
	{
		if (renderers.Length > 0)
		{
			if (Singleton<SaveManager>.Instance.User.MaxLevel <= 5)
			{
				for (int i = 0; i < renderers.Length; i++)
				{
					renderers[i].sortingOrder = 2;
					renderers[i].sortingLayerName = "Default";

				}
			}
			else
			{
				for (int i = 0; i < renderers.Length; i++)
				{
					renderers[i].sortingOrder = 0;
					renderers[i].sortingLayerName = "Foreground";
				}
			}
		}
	}
}
