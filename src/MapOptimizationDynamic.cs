/*
 * Streams map sections in and out as the map camera moves along Z. On each "CameraDrag" message,
 * Refresh compares the camera Z with every section's range and the travel direction, then
 * activates, preloads, hides or destroys that section. Models load from Resources under path plus
 * the section name, either at once or in a coroutine, and are then adapted to the quality level.
 * Each section's loading flag and instantiatedObject keep it from being loaded twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StandardNamespace;

public class MapOptimizationDynamic : OptimizationManager {
	
	
	/// <summary>
	/// Per-section data: the Z range in which the section is shown, and the live instance with its
	/// creation time for Unload's lifetime check.
	/// </summary>
	[System.Serializable] public class MapObjectOnDemand : ObjectOnDemand {
		public const float MIN_LIFETIME = 2f;
		public float minZ;
		public float maxZ;
		public bool waitAtLoad;
		public GameObject instantiatedObject;
		[HideInInspector] public float timeCreated;
		[System.NonSerialized] public bool loading = false;
		[System.NonSerialized] public MonoBehaviour coroutineContainer;
	}
	
	/// <summary>
	/// Empty component that runs one section's load coroutine, so Unload can stop that load without
	/// touching other sections.
	/// </summary>
	private class CoroutineHost : MonoBehaviour {}
	
	public MapDragLinear mapDragLinear;
	/// <summary>
	/// Within instantiateOffset ahead of the direction of travel a section is preloaded; within
	/// destroyOffset behind it, it is only hidden. stopScrollOffset is taken off the farthest maxZ
	/// to give the drag limit.
	/// </summary>
	public float instantiateOffset = 120f;
	public float destroyOffset = 60f;
	public float stopScrollOffset = 160f;
	public UnityStandardAssets.Water.Water waterShader;
	
	public bool debugZ = false;
	
	protected float posZ = -200f;
	protected bool forward = true;
	protected bool lastForward = true;
	protected bool newForward = true;
	
	
	public MapObjectOnDemand[] dynamicResources;
	protected List<MapObjectOnDemand> sortedDynamicResources;

	protected override void SetPath() {
		path += "Map/";
	}
	
	protected override void Awake() {
		base.Awake();
		if(enabled) {
			sortedDynamicResources = new List<MapObjectOnDemand>(dynamicResources);
			// Sorted ascending by maxZ, so the last element holds the farthest extent, which sets
			// the scroll limit and the cloud position below.
			sortedDynamicResources.Sort((x, y) => x.maxZ.CompareTo(y.maxZ));
			
			foreach(MapObjectOnDemand mo in sortedDynamicResources) {
				mo.coroutineContainer = new GameObject(mo.name + "CouroutineCointainer").AddComponent<CoroutineHost>();
			}
			
			// The first pass forces synchronous loading for the sections around the starting
			// camera position.
			Refresh(true);
			Messenger.AddListener("CameraDrag", Refresh);
			
			mapDragLinear.maxPos = sortedDynamicResources[sortedDynamicResources.Count - 1].maxZ - stopScrollOffset;
			mapDragLinear.RecalculateDragValues();
			GameObject cloudsGameObject = Instantiate(ResourcesLoader.Load("OnDemand/Map/Clouds")) as GameObject;
			Vector3 newPosition = cloudsGameObject.transform.position;
			newPosition.z = sortedDynamicResources[sortedDynamicResources.Count - 1].maxZ;
			cloudsGameObject.transform.position = newPosition;
			waterShader.waterMode = (quality == QualityLevel.HIGH ? UnityStandardAssets.Water.Water.WaterMode.Reflective : UnityStandardAssets.Water.Water.WaterMode.Simple);
			if(quality == QualityLevel.LOWEST) {
				ChangeShaders(GameObject.Find("ModelsParent"));
			}
		}
	}
	
	private void OnDestroy() {
		Messenger.RemoveListener("CameraDrag", Refresh);
	}
	
	private void Refresh() {
		Refresh(false);
	}
	
	private void Refresh(bool forceSync) {
		// A new direction is adopted only when two consecutive refreshes agree. Example: after
		// forward steps, one step back sets lastForward false but leaves forward true; forward
		// turns false only if the next step is also backward.
		newForward = posZ <= MapController.instance.mapCamera.transform.position.z;
		if(lastForward == newForward) {
			forward = lastForward;
		}
		lastForward = newForward;
		posZ = MapController.instance.mapCamera.transform.position.z;
		if(debugZ) {
			Debug.Log("Camera Z = " + posZ);
		}
		// Example with minZ 200, maxZ 400, offsets 120 and 60, moving forward: a camera at 100
		// preloads, 300 activates, 450 hides, and 500 or 530 unloads. Moving backward swaps the
		// roles of the two edges.
		foreach(MapObjectOnDemand mo in sortedDynamicResources) {
			if(posZ >= mo.minZ && posZ <= mo.maxZ) {
				Activate(mo, forceSync);
			} else if(posZ < (mo.minZ - instantiateOffset) || posZ > (mo.maxZ + instantiateOffset)) {
				Unload(mo);
			} else if((forward && posZ < mo.minZ && posZ >= (mo.minZ - instantiateOffset)) || (!forward && posZ > mo.maxZ && posZ <= (mo.maxZ + instantiateOffset))) {
				Load(mo, forceSync);
			} else if((forward && posZ > mo.maxZ && posZ <= (mo.maxZ + destroyOffset)) || (!forward && posZ < mo.minZ && posZ >= (mo.minZ - destroyOffset))) {
				Deactivate(mo);
			} else if((forward && posZ > (mo.maxZ + destroyOffset)) || (!forward && posZ < (mo.minZ - destroyOffset))) {
				Unload(mo);
			}
		}
	}
	
	private bool GetActivationState(MapObjectOnDemand resource, float posZ) {
		return posZ >= resource.minZ && posZ <= resource.maxZ;
	}
	
	
	private void Activate(MapObjectOnDemand resource, bool forceSync) {
		// A section that is still loading is left alone here, because the loader sets its active
		// state from posZ when it finishes.
		if(resource.instantiatedObject == null && !resource.loading) {
			Load(resource, forceSync);
		} else if(resource.instantiatedObject != null && !resource.instantiatedObject.activeSelf) {
			resource.instantiatedObject.SetActive(true);
		}
	}
	private void Deactivate(MapObjectOnDemand resource) {
		if(resource.instantiatedObject != null && resource.instantiatedObject.activeSelf) {
			resource.instantiatedObject.SetActive(false);
		}
	}
	private void Load(MapObjectOnDemand resource, bool forceSync) {
		// A section that already exists or is loading counts as preloaded. Its age is reset, so
		// Unload's minimum lifetime starts over, and it is kept hidden.
		if(resource.instantiatedObject != null || resource.loading) {
			resource.timeCreated = Time.time;
			Deactivate(resource);
		} else if(resource.instantiatedObject == null && resource.quality <= quality && !resource.loading) {
			// Loads synchronously when the section demands it, on the forced first pass, or at
			// LOWEST quality; otherwise it loads on the section's own host.
			if(resource.waitAtLoad || forceSync || AppConfig.Instance.Quality == QualityLevel.LOWEST) {
				LoadMapModel(resource);
			} else {
				resource.coroutineContainer.StartCoroutine(LoadMapModelAsync(resource));
			}
			
		}
	}
	private void Unload(MapObjectOnDemand resource) {
		if(resource.instantiatedObject != null) {
			// Example: a section created at 10 s is only hidden by an unload at 11 s, but is
			// destroyed by one at 12.5 s.
			if(Time.time > (resource.timeCreated + MapObjectOnDemand.MIN_LIFETIME)) {		// Needs a minimum lifetime to ensure an stable framerate and destroy the model in a coherent moment
				Destroy(resource.instantiatedObject);
				ResourcesLoader.UnloadUnusedAssets();
			} else if(resource.instantiatedObject.activeSelf == true) {
				resource.instantiatedObject.SetActive(false);
			}
		} else if(resource.loading) {
			// Cancels the pending async load and clears the flag, so a later Load can start it
			// again.
			resource.coroutineContainer.StopAllCoroutines();
			resource.loading = false;
		}
	}
	
	
	
	/// <summary>
	/// Instantiates and optimizes the model, either swaps its shaders at LOWEST or curves its mesh
	/// bounds, then replaces any earlier instance.
	/// </summary>
	private void LoadMapModel(MapObjectOnDemand resource) {
		resource.loading = true;
		GameObject mapModel = Instantiate(ResourcesLoader.Load(path + resource.name)) as GameObject;
		mapModel.transform.SetParent(resource.parent, true);
		DynamicOptimizationElement optimizationElement = mapModel.GetComponent<DynamicOptimizationElement>();
		if(optimizationElement != null) {
			optimizationElement.Optimize(quality);
		}

		if(quality == QualityLevel.LOWEST) {
			ChangeShaders(mapModel);
		} else {
			MapController.instance.CurveMeshBounds(mapModel);
		}
		
		Destroy(resource.instantiatedObject);
		resource.instantiatedObject = mapModel;
		resource.timeCreated = Time.time;
		resource.instantiatedObject.SetActive(GetActivationState(resource, posZ));
		resource.loading = false;
	}
	
	private IEnumerator LoadMapModelAsync(MapObjectOnDemand resource) {
		resource.loading = true;
		ResourceRequest mapModelLoad = ResourcesLoader.LoadAsync(path + resource.name);
		// posZ may change while this waits; the active state set at the end uses the value from
		// when the load completes.
		yield return mapModelLoad;
		GameObject mapModel = Instantiate(mapModelLoad.asset) as GameObject;
		mapModel.transform.SetParent(resource.parent, true);
		DynamicOptimizationElement optimizationElement = mapModel.GetComponent<DynamicOptimizationElement>();
		if(optimizationElement != null) {
			optimizationElement.Optimize(quality);
		}

		if(quality == QualityLevel.LOWEST) {
			ChangeShaders(mapModel);
		} else {
			MapController.instance.CurveMeshBounds(mapModel);
		}
		
		Destroy(resource.instantiatedObject);
		resource.instantiatedObject = mapModel;
		resource.timeCreated = Time.time;
		resource.instantiatedObject.SetActive(GetActivationState(resource, posZ));
		resource.loading = false;
	}
	
	/// <summary>
	/// Same curved-to-flat mapping as MapOptimization.ChangeShaders.
	/// </summary>
	public void ChangeShaders(GameObject meshParent)
	{
		Renderer[] meshArray = meshParent.GetComponentsInChildren<Renderer>();
		for(int i = 0; i < meshArray.Length; i++)
		{
			switch(meshArray[i].material.shader.name){
			case "ObleTia/Lightmapped/SingleTextureCurved":
			case "ObleTia/Lightmapped/SnowCurved":
				meshArray[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTexture");
				break;
				
			case "ObleTia/Lightmapped/SingleTextureTransparentCurved":
				meshArray[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparent");
				break;
				
			case "ObleTia/Lightmapped/SingleTextureTransparentFalloffCurved":
			case "ObleTia/Lightmapped/SnowCurvedFalloff":
				meshArray[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparentFalloff");
				break;
				
			case "FX/CurvedWater":
				meshArray[i].sharedMaterial.shader = Shader.Find("FX/Water");
				break;
				
			case "ObleTia/Unlit/TextureColoredCurved":
				meshArray[i].sharedMaterial.shader = Shader.Find("Unlit/Texture");
				break;
				
			default:
				break;
			}
		}
	}
}
