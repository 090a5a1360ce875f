using UnityEngine;

/// <summary>
/// The sun flare of the summer branch levels; the overlay switches it off when the landscape is
/// left.
/// </summary>
public class SummerFlare : MonoBehaviour
{
    public void LightOff()
    {
        gameObject.SetActive(false);
    }
}
