/*
 * Copies clipScale into the material's clipping scale every frame.
 */
using UnityEngine;

public class CircularClipHelper : MonoBehaviour {
    public float clipScale;
    public Material material;

    private void Update() {
        material.SetFloat("_ClippingScale", clipScale);
    }
}
