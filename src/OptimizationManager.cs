/*
 * Defines Resources folder paths, serializable entries for prefabs to load and objects to switch
 * off by quality, and an abstract component that picks a quality level in Awake. That level comes
 * from the forced inspector value or from AppConfig. The component then instantiates every listed
 * resource allowed at that level and deactivates objects whose minimum quality is above it.
 * Subclasses must implement SetPath, which runs before any resource is loaded.
 */
using UnityEngine;

public class OndemandConstants
{
	public const string COVER_SPRITES_PATH = "OnDemand/Sprites/Cover/";
	public const string GOAL_SPRITES_PATH = "OnDemand/Sprites/Goals/";
	public const string SUMMER_SPRITES_PATH = "OnDemand/Sprites/Summer/";
    public const string TUTORIAL_PREFABS_PATH = "OnDemand/Game/Tutorial/";
	public const string PARTICLES_PREFABS_PATH = "OnDemand/Particles/";
    public const string HOWTO_PREFABS_PATH = "OnDemand/UI/HowTo/";
	public const string TEXTURES_PATH = "OnDemand/Textures/";
	public const string MATERIAL_PATH = "OnDemand/Material/";
	public const string UI_PATH = "OnDemand/UI/";
	public const string GAME_PATH = "OnDemand/Game/";
	public const string MAP_PATH = "OnDemand/Map/";
	public const string XPROMO_SPRITES_PATH = "OnDemand/Sprites/XPromo/";
	public const string CONTROLLERS_PATH = "OnDemand/Controllers/";
}

[System.Serializable]
public class ObjectOnDemand
{
    public string name;
    public Transform parent;
    public QualityLevel quality = QualityLevel.HIGH;
}

[System.Serializable]
public class DeactivateObjectInGame
{
    public GameObject obj;
    public QualityLevel minQuality = QualityLevel.HIGH;
}

public abstract class OptimizationManager : MonoBehaviour {

    public bool forceQuality = false;
    public QualityLevel forcedQuality = QualityLevel.HIGH;
    public ObjectOnDemand[] resources;
	public DeactivateObjectInGame[] deactivateObjects;

    protected string path = "OnDemand/";
    protected QualityLevel quality;

	/// <summary>
	/// A disabled component removes itself instead of loading anything, so switching it off in the
	/// inspector skips all quality work for the scene.
	/// </summary>
	protected virtual void Awake()
	{
		if (enabled) 
		{
			SetPath();
			if (Debug.isDebugBuild)
			{
				if (!forceQuality)
				{
					Debug.Log ("<color=yellow>GameOptimization AppConfig.Instance.Quality " + Singleton<AppConfig>.Instance.Quality + "</color>");   
				}
				else
				{
					Debug.Log ("<color=yellow>GameOptimization forcedQuality " + forcedQuality + "</color>");   
				}
			}
			// Resources and deactivations below are both checked against this single value, so
			// forcing quality changes what is loaded and what is hidden together.
			quality = forceQuality ? forcedQuality : Singleton<AppConfig>.Instance.Quality;
			for (int i = 0, count = resources.Length; i < count; i++) 
			{
				// A resource loads when its required level is not above the current one; on empty
				// arrays nothing happens.
				if (resources[i].quality <= quality) 
				{
					InstanceResource(resources[i],path);
				}
			}
			foreach (DeactivateObjectInGame entry in deactivateObjects)
			{
                // Null entries are skipped; objects at or below the current quality stay as they
                // are.
                if (entry.minQuality > quality && entry.obj != null) {
					entry.obj.SetActive(false);
				}
			}
		} 
		else 
		{
			Destroy (this);
		}
	}

	protected virtual void Start()
    {
    }

    public static void InstanceResource(ObjectOnDemand resource, string path) 
    {
        // The asset path is the prefix plus the entry name, e.g. "OnDemand/" + "Foo" loads
        // "OnDemand/Foo".
        GameObject instance = Instantiate(Resources.Load(path + resource.name)) as GameObject;
        instance.transform.SetParent(resource.parent);
    }

    /// <summary>
    /// Runs first in Awake, so an override can replace the "OnDemand/" prefix before resources are
    /// loaded.
    /// </summary>
    protected abstract void SetPath();
}
