/*
 * Sets the scene's season when it starts, based on the selected level's branch. Branch 0 keeps the
 * snow and the winter shadow tint. Higher branches hide the snow and the tagged ground reflection,
 * and enable dandelions only at high quality. They also turn on the sun flare unless quality is
 * low, and apply the summer tint and shines.
 */
using UnityEngine;

public class BranchUI : MonoBehaviour 
{
    public GameObject snowParticles;
    public MeshRenderer elsaShadow;
    public Color winterShadowColor;
    public Color summerShadowColor;
    public GameObject sunFlare;
    public GameObject dandelionParticles;
    public HolesShine iceDividerShine;

    void Start () 
    {
        if (Level.Instance.SelectedLevel.branch > 0)
        {
            snowParticles.SetActive(false);
            if (Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH)
                dandelionParticles.SetActive(true);
            // Ground reflections fix
            GameObject groundReflection = GameObject.FindWithTag("GroundReflection");
            if (groundReflection != null)
                groundReflection.SetActive(false);
            // Sun light
            if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW)
                sunFlare.SetActive(true);
            // Changes sharedMaterial, so every renderer using that material gets the tint.
            elsaShadow.sharedMaterial.SetColor("_TintColor", summerShadowColor);
            iceDividerShine.SetSummerShines();
        }
        else
            elsaShadow.sharedMaterial.SetColor("_TintColor", winterShadowColor);
    }
}
