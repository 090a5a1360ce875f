/*
 * At LOW quality, replaces material slots 0, 1, 2 and 4 of this renderer with low-quality variants
 * loaded from Resources and leaves slot 3 unchanged, so the renderer needs at least five
 * materials.
 */
using UnityEngine;

public class ElsaOptimization : MonoBehaviour
{
	private Renderer _renderer;

	// Use this for initialization
	void Awake ()
	{
		if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
		{
			_renderer = GetComponent<Renderer>();
			if (_renderer != null)
			{
				// Renderer.materials hands back an array, so the edits only take effect when the
				// array is assigned back below.
				Material[] materials = _renderer.materials; 
				materials[0] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_dress_Low");
				materials[1] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_hair_Low");
				materials[2] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_body_Low");
				materials[4] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_dress_Shiny_Low");
				_renderer.materials = materials;
			}
		}
	}
}
