/*
 * Copies clippingOffset into the material's clipping texture offset each frame.
 */
using UnityEngine;

public class ClippingAndSaturationHelper : MonoBehaviour {
    public Vector2 clippingOffset;
    public Material material;

    private void Update() {
        material.SetTextureOffset("_Clipping", clippingOffset);
    }
}
