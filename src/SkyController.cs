/*
 * Blends the sky material between sky textures and horizon colors according to the main camera's
 * depth, read through the skyFade curve. The curve's integer part picks a pair of consecutive
 * skies and its fractional part is the blend between them, so a value of 2.3 uses skies 2 and 3
 * with a 0.3 fade.
 */
using UnityEngine;

public class SkyController : MonoBehaviour
{
    public float ambientCloudSpeed;
    public float overheadSpeed;
    public Texture2D[] skies;
    public Color[] horizons;
    public Material[] materialsChangingLightmaps;
    public AnimationCurve skyFade;

    private int currentIndex;
    private Material _skyMat;

    private void Start()
    {
        _skyMat = GetComponent<MeshRenderer>().material;
    }

    private void Update()
    {
        float fade = skyFade.Evaluate(Camera.main.transform.position.z);
        // Textures are reassigned only when the integer part changes.
        if ((int)fade != currentIndex)
        {
            currentIndex = Mathf.Max(0, (int)fade);
            if (skies.Length > currentIndex && skies[currentIndex] != null)
            {
                _skyMat.SetTexture("_MainTex1", skies[currentIndex]);
            }
            if (skies.Length > currentIndex + 1 && skies[currentIndex + 1] != null)
            {
                _skyMat.SetTexture("_MainTex2", skies[currentIndex + 1]);
            }
        }
        if (horizons.Length > currentIndex + 1)
        {
            _skyMat.SetColor("_HorizonColor", Color.Lerp(horizons[currentIndex], horizons[currentIndex + 1], Mathf.Repeat(fade, 1)));
        }
        _skyMat.SetFloat("_Fade", Mathf.Repeat(fade, 1));
        _skyMat.SetFloat("_Scroll", -Camera.main.transform.position.z * overheadSpeed);
        _skyMat.SetFloat("_HorizontalScroll", ambientCloudSpeed * Time.time);

        // Each listed material whose _Index matches the current sky receives the full curve value,
        // not just its fractional part.
        for (int i = 0; i < materialsChangingLightmaps.Length; i++)
        {
            Material material = materialsChangingLightmaps[i];
            int index = material.GetInt("_Index");
            if (index == currentIndex)
            {
                material.SetFloat("_Fade", fade);
            }
        }
    }
}
