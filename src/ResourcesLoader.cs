/*
 * Wraps Unity's Resources API for loading and unloading assets. Load and LoadAsync look the path
 * up in AppConfig.Instance.ResourcesInAssetBundles, then call the matching Resources method on
 * either branch, so AppConfig must exist before any load.
 */
using UnityEngine;

/*
 * Abstracted wrapper for Resources Loading
 * */

public static class ResourcesLoader {

	public static Object Load(string path)
	{
		if (AppConfig.Instance.ResourcesInAssetBundles.ContainsKey(path)) {
			return Resources.Load(path);
		}
		
		return Resources.Load(path);
	} 
	
	public static ResourceRequest LoadAsync(string path)
	{
		if (AppConfig.Instance.ResourcesInAssetBundles.ContainsKey(path)) {
			return Resources.LoadAsync(path);
		}
		
		return Resources.LoadAsync(path);
	} 
	
	public static void UnloadUnusedAssets()
	{
		// unload all resources here:
		Resources.UnloadUnusedAssets();	
	}

	public static void UnloadAsset(Object assetToUnload)
	{
		Resources.UnloadAsset(assetToUnload);
	}
}
