/*
 * Disables scenery lists and picks a water mode once, in Awake, according to the configured
 * quality level. Each lower level turns off its own list plus the lists of every higher level, so
 * LOW disables the high, medium and low lists, while HIGH disables only the high list. At LOWEST
 * it also calls ChangeShaders on the object named "ModelsParent" to swap curved shaders for their
 * flat counterparts. Nothing here turns the objects back on, so the result holds for the life of
 * the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using StandardNamespace;

public class MapOptimization : MonoBehaviour {

	public UnityStandardAssets.Water.Water waterShader;
	
	public List<GameObject> highProfileObjects;
	public List<GameObject> mediumProfileObjects;
	public List<GameObject> lowProfileObjects;
	public List<GameObject> lowestProfileObjects;

	void Awake() {

		if(AppConfig.Instance != null)
		{
			// Only HIGH gets the reflective water mode; every other level uses Simple.
			waterShader.waterMode = (AppConfig.Instance.Quality == QualityLevel.HIGH ? UnityStandardAssets.Water.Water.WaterMode.Reflective : UnityStandardAssets.Water.Water.WaterMode.Simple);

			if (AppConfig.Instance.Quality == QualityLevel.HIGH) 
			{
				foreach(GameObject go in highProfileObjects)
				{
					go.SetActive(false);
				}
			}
		
			if (AppConfig.Instance.Quality == QualityLevel.MEDIUM) 
			{
				foreach(GameObject go in highProfileObjects)
				{
					go.SetActive(false);
				}

				foreach(GameObject go in mediumProfileObjects)
				{
					go.SetActive(false);
				}
			}
		
			if (AppConfig.Instance.Quality == QualityLevel.LOW) 
			{
				foreach(GameObject go in highProfileObjects)
				{
					go.SetActive(false);
				}

				foreach(GameObject go in mediumProfileObjects)
				{
					go.SetActive(false);
				}

				foreach(GameObject go in lowProfileObjects)
				{
					go.SetActive(false);
				}
			}
		
			if (AppConfig.Instance.Quality == QualityLevel.LOWEST) 
			{
				foreach(GameObject go in highProfileObjects)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in mediumProfileObjects)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in lowProfileObjects)
				{
					go.SetActive(false);
				}

				foreach(GameObject go in lowestProfileObjects)
				{
					go.SetActive(false);
				}

				// The swap runs after the lists are disabled. GetComponentsInChildren without
				// arguments skips inactive children, so renderers under the objects just disabled
				// keep their shaders.
				ChangeShaders(GameObject.Find("ModelsParent"));
			}
		}
		else
		{
			Debug.LogError ("MapOptimization AppConfig.Instance is null");			
		}
	}

	public void ChangeShaders(GameObject meshParent)
	{
		Renderer[] meshArray = meshParent.GetComponentsInChildren<Renderer>();
		for(int i = 0; i < meshArray.Length; i++)
		{
			// Matches on the current shader name, and each curved variant maps to its flat
			// equivalent. Names that are not listed fall to default and stay unchanged. Example: a
			// renderer on "ObleTia/Lightmapped/SnowCurved" ends up on
			// "ObleTia/Lightmapped/SingleTexture".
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
