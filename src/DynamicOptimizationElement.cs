/*
 * Adapts an object to a quality level: it loads the on-demand resources whose quality is at or
 * below the level, and hides the objects whose minimum quality is above it.
 */
using UnityEngine;

public class DynamicOptimizationElement : MonoBehaviour
{
	public ObjectOnDemand[] resources;
	public DeactivateObjectInGame[] deactivateObjects;
	public string loadPath = "OnDemand/";

	public void Optimize (QualityLevel quality)
	{
		for(int i = 0, s = resources.Length; i<s; i++) {
			if (resources[i].quality <= quality){
				OptimizationManager.InstanceResource(resources[i], loadPath);
			}
		}

		foreach (DeactivateObjectInGame element in deactivateObjects) {
			if (element.minQuality > quality) {
				element.obj.SetActive(false);
			}
		}
	}
}
