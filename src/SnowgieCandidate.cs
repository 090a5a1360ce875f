using UnityEngine;

/// <summary>
/// Marks a tile where a snowgie may sit; RandomSnowgies picks among them in proportion to weight.
/// </summary>
public class SnowgieCandidate : MonoBehaviour
{
    public float weight = 1f;
}
