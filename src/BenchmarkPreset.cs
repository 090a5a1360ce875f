/*
 * Groups two frame-rate values and a duration into one serializable value.
 */
using UnityEngine;

[System.Serializable]
public struct BenchmarkPreset {
    public float zeroFramerate;
    public float oneFramerate;
    public float duration;
}
