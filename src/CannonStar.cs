/*
 * On Awake at LOW or LOWEST quality, swaps this renderer's material to the Unlit/Transparent
 * shader, moving its _Diffuse texture into _MainTex; higher qualities leave the material
 * untouched.
 */
using UnityEngine;

public class CannonStar : MonoBehaviour {
	void Awake () {
        bool useLowQuality = false;

        useLowQuality = Singleton<AppConfig>.Instance.Quality == QualityLevel.LOWEST;
        useLowQuality = useLowQuality || Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW;

        if (useLowQuality) {
            Material mat = GetComponent<Renderer>().material;
            Texture tex = mat.GetTexture("_Diffuse");
            mat.shader = Shader.Find("Unlit/Transparent");
            mat.SetTexture("_MainTex", tex);
        }
	}
}
